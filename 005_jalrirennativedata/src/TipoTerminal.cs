/*
 * Supplies terminal types. GetAll returns a fixed list of three types produced by a constant SQL
 * union. GetAllByTerminal reads the types assigned to a terminal from the store access tables.
 * Both run through Manager and then ConvertData, which reads ID, NOME and COD columns from either
 * result.
 */
namespace jalriren.nativedata
{
    using jalriren.data;
    using jalriren.data.Data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    public class TipoTerminal : ITipoTerminal
    {
        private Manager _manager;

        public TipoTerminal()
        {
            this._manager = new Manager(HttpContext.Current);
        }

        public TipoTerminal(Manager pManager)
        {
            this._manager = pManager;
        }

        private static string EscapeSql(string value) => value?.Replace("'", "''");

        /// <summary>
        /// ID is parsed into a Guid and stored in Codigo, while COD keeps the short code that
        /// Terminal.Save compares against its type names.
        /// </summary>
        private static List<jalriren.entities.TipoTerminal> ConvertData(TableControl data) => 
            data.DataTable.Select().ToList<DataRow>().Select<DataRow, jalriren.entities.TipoTerminal>(delegate (DataRow item) {
                return new jalriren.entities.TipoTerminal { 
                    Codigo = item["ID"].ToString().TrimEnd(new char[0]).ToGuid(), 
                    Nome = item["NOME"]?.ToString()?.TrimEnd(new char[0]), 
                    Cod = item["COD"]?.ToString()?.TrimEnd(new char[0]) 
                };
            }).ToList<jalriren.entities.TipoTerminal>();

        public List<jalriren.entities.TipoTerminal> GetAll() => 
            ConvertData(this._manager.SqlQuery(this.Query, null, 0, 0, null, 0, 0, null));

        public List<jalriren.entities.TipoTerminal> GetAllByTerminal(string terminal, string filial)
        {
            // The terminal condition is always added, so no WHERE is needed in QueryTerminal; the
            // branch condition follows only for a non-blank filial.
            string str = this.QueryTerminal;
            string str2 = string.Empty;
            object[] args = new object[] { EscapeSql(terminal) };
            str2 = str2 + string.Format(" WHERE lt.TERMINAL = '{0}'", args);
            if (!string.IsNullOrWhiteSpace(filial))
            {
                object[] objArray2 = new object[] { EscapeSql(filial) };
                str2 = str2 + string.Format(" and lt.CODIGO_FILIAL = '{0}'", objArray2);
            }
            str = str + str2;
            return ConvertData(this._manager.SqlQuery(str, null, 0, 0, null, 0, 0, null));
        }

        /// <summary>
        /// Constant rows that read no table. Their COD values CadCliente, PreVenda and Consulta are
        /// the codes Terminal.Save turns into its three type flags.
        /// </summary>
        public string Query =>
            "\r\n                    select ID = '42b58f7e-51f8-4496-b31e-6d670021d1db', COD = 'CadCliente', NOME = 'Terminal de Cadastro/Consulta de Clientes' union all\r\n                    select ID = '4d19d6f4-e8d1-44e3-8a74-4abc75eb69ee', COD = 'PreVenda', NOME = 'Terminal de Pré-Venda' union all\r\n                    select ID = '9e1a4f4e-4bb1-4793-9e64-eb00b7e3edd8', COD = 'Consulta', NOME = 'Terminal de Consulta' \r\n                    ";

        /// <summary>
        /// Joins access definitions to store access and store terminals; string.Format with no
        /// arguments returns the text unchanged.
        /// </summary>
        public string QueryTerminal =>
            string.Format("SELECT * FROM ACESSO_TERMINAL at\r\n                        INNER JOIN LOJA_ACESSO_TERMINAL lat ON\r\n                            lat.ID_ACESSO_TERMINAL = at.ID\r\n                        INNER JOIN LOJA_TERMINAIS lt ON\r\n                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL", new object[0]);
    }
}
