using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
namespace jalriren.libvloja
{
    public partial class Config : IConfig
    {
        private List<TipoTerminal> GetTiposTerminal()
        {
            string sql = String.Format(@"SELECT * FROM ACESSO_TERMINAL at
                        INNER JOIN LOJA_ACESSO_TERMINAL lat ON
                            lat.ID_ACESSO_TERMINAL = at.ID
                        INNER JOIN LOJA_TERMINAIS lt ON
                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL
                        WHERE   lt.TERMINAL = '{0}'
                                AND lt.CODIGO_FILIAL = '{1}'", this.Terminal?.Replace("'", "''"), this.CodLoja?.Replace("'", "''"));
            TableControl tcQuery = _manager.SqlQuery(sql);
            TiposTerminal = new List<TipoTerminal>();
            return tcQuery.DataTable.Select().ToList().Select(item => new TipoTerminal
            {
                Codigo = item["ID"].ToString().TrimEnd().ToGuid(),
                Nome = item["NOME"]?.ToString()?.TrimEnd(),
                Cod = item["COD"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        private void ValidProcedures()
        {
        }
    }
}
