/*
 * Reads access types from ACESSO_TERMINAL, either all of them or only those linked to one
 * terminal, and makes no writes. A terminal's TIPO_ACESSO_TERMINAL group key matches
 * ID_LOJA_ACESSO_TERMINAL on its LOJA_ACESSO_TERMINAL rows, and each such row points to one access
 * type. ConvertData maps the rows to entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using jalriren.entities;
using jalriren.data;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{

    public class TipoTerminal : ITipoTerminal
    {
        /// <summary>
        /// Runs every query of this class.
        /// </summary>
        Manager _manager;
        public TipoTerminal()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public TipoTerminal(Manager pManager)
        {
            _manager = pManager;
        }

        public string Query
        {
            get
            {
                return string.Format(@"SELECT * FROM ACESSO_TERMINAL"); 
            }
        }

        /// <summary>
        /// Has no WHERE clause, so callers append one that starts with " WHERE". Unlike
        /// Terminal.QueryTerminal, it uses no nolock hints.
        /// </summary>
        public string QueryTerminal
        {
            get
            {
                return string.Format(@"SELECT * FROM ACESSO_TERMINAL at
                        INNER JOIN LOJA_ACESSO_TERMINAL lat ON
                            lat.ID_ACESSO_TERMINAL = at.ID
                        INNER JOIN LOJA_TERMINAIS lt ON
                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL");
            }
        }

        public List<jalriren.entities.TipoTerminal> GetAll()
        {
            return ConvertData(_manager.SqlQuery(Query));
        }

        /// <summary>
        /// Always filters on the terminal code. With a blank filial, the same code is matched in
        /// every store.
        /// </summary>
        public List<jalriren.entities.TipoTerminal> GetAllByTerminal(string terminal, string filial)
        {
            string Qry = QueryTerminal;
            string Where = string.Empty;

            Where += string.Format(" WHERE lt.TERMINAL = '{0}'", EscapeSql(terminal));
             
            if (!String.IsNullOrWhiteSpace(filial))
                    Where += string.Format(" and lt.CODIGO_FILIAL = '{0}'", EscapeSql(filial));
            Qry += Where;
            return ConvertData(_manager.SqlQuery(Qry));

        }        

        /// <summary>
        /// ID is parsed to a Guid; NOME and COD are trimmed.
        /// </summary>
        private static List<jalriren.entities.TipoTerminal> ConvertData(Data.TableControl data)
        {
            List<jalriren.entities.TipoTerminal> ret = data.DataTable.Select().ToList().Select(item => new jalriren.entities.TipoTerminal()
            {
                Codigo = item["ID"].ToString().TrimEnd().ToGuid(),
                Nome = item["NOME"]?.ToString()?.TrimEnd(),
                Cod = item["COD"]?.ToString()?.TrimEnd()
            }).ToList();
            return ret;
        }

        /// <summary>
        /// Doubles each single quote; null stays null.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
    }
}
