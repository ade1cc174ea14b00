/*
 * Reads the price tables available to the retail store and maps their code, name and currency to
 * entities.TabelaPreco. The Query property is the base filter. Get wraps it to select one code and
 * returns the first match or null; GetAll returns every row it yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    /// <summary>
    /// A concrete implementation of a data provider for TabelaPreco objects
    /// </summary>
    public class TabelaPreco : ITabelaPreco
    {
        private Manager _manager;

        public TabelaPreco() : this(new Manager()) { }
        public TabelaPreco(Manager pManager) { _manager = pManager; }

        #region Convert functions

        /// <summary>
        /// The base query selects *, so the CODIGO_TAB_PRECO, TABELA and MOEDA columns read here
        /// must exist in TABELAS_PRECO.
        /// </summary>
        private List<jalriren.entities.TabelaPreco> ConvertData(Data.TableControl source)
        {
            var result = source.DataTable.Select().ToList().Select(item => new jalriren.entities.TabelaPreco()
            {
                Codigo = item["CODIGO_TAB_PRECO"]?.ToString().TrimEnd(),
                Nome = item["TABELA"]?.ToString().TrimEnd(),
                Moeda = item["MOEDA"]?.ToString().TrimEnd(),
            }).ToList();
            return result;
        }

        #endregion

        #region Query
        /// <summary>
        /// A table is listed only when it is flagged for retail stores, has no deactivation date or
        /// one still in the future, and has INATIVO = 0.
        /// </summary>
        public string Query => $@"SELECT *
                        FROM TABELAS_PRECO TP 
                        WHERE ENVIA_LOJA_VAREJO = 1 
                            AND (DATA_DESATIVACAO IS NULL OR DATA_DESATIVACAO > GETDATE())
                            AND INATIVO = 0";
        #endregion

        #region CRUD
        public jalriren.entities.TabelaPreco Get(string codigo)
        {
            // Quotes in the code are doubled inline, and a null code produces an empty literal.
            // The result is the first match, or null when the code is unknown or filtered out by
            // Query.
            var query = $"select * from ({Query}) as sw where CODIGO_TAB_PRECO = '{codigo?.Replace("'", "''")}'";
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return result;
        }

        public List<jalriren.entities.TabelaPreco> GetAll()
        {
            var query = Query;
            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }
        #endregion
    }
}
