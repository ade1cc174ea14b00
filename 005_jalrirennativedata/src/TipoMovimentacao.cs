/*
 * Reads movement types from the database and maps each row to a movement-type entity. One SQL text
 * joins MovementType to Object for code and name, and left-joins the state and interstate tax
 * operations to their Object rows. Get filters that text by code, and GetAll returns it
 * unfiltered. Both pass through ConvertData, whose column keys must match the aliases in Query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using TipoMovimentacaoEntity = jalriren.entities.TipoMovimentacao;

namespace jalriren.nativedata
{
    public class TipoMovimentacao : ITipoMovimentacao
    {
        private readonly Manager _manager;

        /// <summary>
        /// Builds a Manager from the current HTTP context, so this constructor needs a request in
        /// progress.
        /// </summary>
        public TipoMovimentacao() : this(new Manager(System.Web.HttpContext.Current))
        {
        }

        public TipoMovimentacao(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Builds a new dictionary on each access. Indicator "0" maps to Entrada and "1" maps to
        /// Saida.
        /// </summary>
        private Dictionary<string, IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get
            {
                var d = new Dictionary<string, IndicaTipoMovimentacao>
                {
                    {"0", IndicaTipoMovimentacao.Entrada},
                    {"1", IndicaTipoMovimentacao.Saida}
                };

                return d;
            }
        }

        public List<TipoMovimentacaoEntity> ConvertData(TableControl data)
        {
            // Text values are right-trimmed. A null cell gives a null string.
            var l = data.DataTable.Select().ToList().Select(item =>
            {
                var p = new TipoMovimentacaoEntity();
                p.Codigo = item["codigo"]?.ToString()?.TrimEnd();
                p.Nome = item["nome"]?.ToString()?.TrimEnd();
                // An indicator that matches neither key falls back to the enum's default value
                // through SingleOrDefault.
                p.Indicador = TipoMovimentacaoConverter
                    .Where(a => a.Key == item["indicador"]?.ToString()?.TrimEnd())
                    .Select(a => a.Value).SingleOrDefault();

                // The Nome of each natureza is filled from the tax operation's code column
                // (b1.code / c1.code), not a name. It stays null when the left join finds no tax
                // operation.
                p.NaturezaOperacaoEstadual = new NaturezaOperacao
                {
                    Nome = item["NATUREZAOPERACAOESTADUAL.Nome"]?.ToString()?.TrimEnd()
                };

                p.NaturezaOperacaoInterestadual = new NaturezaOperacao
                {
                    Nome = item["NATUREZAOPERACAOINTERESTADUAL.nome"]?.ToString()?.TrimEnd()
                };
 
                return p;
            }).ToList();

            return l;
        }

        private string Query
        {
            get
            {
                var s = $@"select 
	                                                a1.code as codigo,
	                                                a1.name as nome, 
	                                                a.Indicator as indicador, 
	                                                b1.code as [NATUREZAOPERACAOESTADUAL.Nome], 
	                                                c1.code as [NATUREZAOPERACAOINTERESTADUAL.nome]
                                                from MovementType a
                                                join Object a1 on a1.ID = a.ID
                                                left join TaxOperation b on b.ID = a.StateTaxOperationID
                                                left join object b1 on b.id = b1.id
                                                left join TaxOperation c on c.ID = a.InterstateTaxOperationID
                                                left join object c1 on c.id = c1.id";
                return s;
            }
        }

        public TipoMovimentacaoEntity Get(string codigo)
        {
            // The shared query is wrapped as a subquery so that it can filter on the Codigo alias.
            // Quotes in the code are doubled. Returns null when no row matches.
            var sql = $"select * from ({Query}) as sw where Codigo = '{codigo?.Replace("'", "''")}'";
            var t = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return t;
        }

        public List<TipoMovimentacaoEntity> GetAll()
        {
            var sql = Query;
            var l = ConvertData(_manager.SqlQuery(sql));

            return l;
        }
    }
}
