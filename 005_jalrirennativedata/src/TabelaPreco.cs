/*
 * Reads price tables from CTabelaPreco, keeping only active ones whose validity period contains
 * the server's current time; a missing start or end counts as open. Get and GetAll run that filter
 * through the Manager and map the rows with ConvertData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;
using System.Data;
using jalriren.data;

namespace  jalriren.nativedata {

    public class TabelaPreco : jalriren.data.ITabelaPreco
    {
        private Manager _manager;

        public TabelaPreco()
            : this(new Manager())
        {
        }
        
        public TabelaPreco(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Maps ID, Codigo and Nome; a NULL text column becomes "" because DBNull.ToString is
        /// empty.
        /// </summary>
        List<jalriren.entities.TabelaPreco> ConvertData(TableControl source)
        {
            var aux = source.DataTable.Select().ToList().Select(item => new jalriren.entities.TabelaPreco
            {
                ID = item["ID"].ToGuid(),
                Codigo = item["Codigo"]?.ToString().TrimEnd(),
                Nome = item["Nome"]?.ToString().TrimEnd()                              
            }).ToList();
            return aux;
        }

        public string Query
        {
            get
            {
                // nolock reads without waiting on locks, so uncommitted rows can appear in the
                // result.
                var query = @"
                    select 
                        a.*
                        from [CTabelaPreco] a (nolock)
                        where a.Ativo = 1
                            and getdate() between coalesce(a.[Periodo.Inicio], '1900-1-1') 
                                and coalesce(a.[Periodo.Termino], '2900-1-1')
                    ";
                return query;
            }
        }

        public jalriren.entities.TabelaPreco Get(string codigo)
        {
            // Escapes single quotes inline and returns null when the code isn't among the active
            // tables.
            var sql = "select * from (" + Query + ") as sw where [Codigo] = '" + (codigo == null ? null : codigo.Replace("'", "''")) + "'";
            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();          
            return result;
        }

        public List<jalriren.entities.TabelaPreco> GetAll()
        {
            string sql = Query;
            var aux = ConvertData(_manager.SqlQuery(sql));
            return aux;
        }
    }

}
