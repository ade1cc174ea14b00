/*
 * Reads cash-entry types from LOJA_CAIXA_TIPOS and maps them to entities, with no writes. Query
 * limits rows to entry ('E') and exit ('S') types that are not marked inactive. GetQueryAll adds
 * optional search filters in a wrapping subselect, and GetAll sorts that result by description.
 * Get looks up one code inside the same base query.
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

    public class TipoLancamentoCaixa : ITipoLancamentoCaixa
    {
        /// <summary>
        /// Runs every query of this class.
        /// </summary>
        Manager _manager;
        public TipoLancamentoCaixa()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public TipoLancamentoCaixa(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Builds a new dictionary on each access. The keys are the trimmed indicator letters; a
        /// letter not in the map yields the enum's default through SingleOrDefault.
        /// </summary>
        Dictionary<string, jalriren.entities.IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get 
            {
                return new Dictionary<string, IndicaTipoMovimentacao>()
                {
                    {"E", IndicaTipoMovimentacao.Entrada},
                    {"S", IndicaTipoMovimentacao.Saida},
                };
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when source is null. Ativo is the negation of INATIVO.
        /// </summary>
        private List<jalriren.entities.TipoLancamentoCaixa> ConvertData(Data.TableControl source)
        {
            List<jalriren.entities.TipoLancamentoCaixa> ret = null;
            if (source != null)
                ret = source.DataTable.Select().ToList().Select(item => new jalriren.entities.TipoLancamentoCaixa()
                {
                    Codigo = item["TIPO_LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                    Nome = item["DESC_LANC_CAIXA"].ToString()?.TrimEnd(),
                    TipoMovimentacao = TipoMovimentacaoConverter.Where(a => a.Key == item["INDICADOR_MOV_CAIXA"]?.ToString()?.TrimEnd()).Select(a => a.Value).SingleOrDefault(),
                    Ativo = !item["INATIVO"].ToBoolean()
                }).ToList();
            return ret;
        }

        /// <summary>
        /// Rows with a null INATIVO are excluded as well, since NULL != 1 is not true in SQL.
        /// </summary>
        public string Query
        {
            get
            {
                return string.Format(@"SELECT * FROM LOJA_CAIXA_TIPOS where INDICADOR_MOV_CAIXA in ('E', 'S') and INATIVO != 1");
            }
        }

        /// <summary>
        /// chaves is matched against the code joined to the description (null description treated
        /// as empty). permitidos true drops codes 00, 99, RT and any code starting with F; false or
        /// null adds nothing. Substring(5) removes the first leading " and ". Example: only codigo
        /// "A" gives "where TIPO_LANCAMENTO_CAIXA like ...".
        /// </summary>
        public string GetQueryAll(string chaves, string codigo, string nome, IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos)
        {
            string ret = Query;
            string additionalWheres = string.Empty;

            if (!String.IsNullOrWhiteSpace(chaves))
                additionalWheres += string.Format(" and TIPO_LANCAMENTO_CAIXA + coalesce(DESC_LANC_CAIXA, '') like '{0}'", chaves.ToSqlSearchKey());
            if (!String.IsNullOrWhiteSpace(codigo))
                additionalWheres += string.Format(" and TIPO_LANCAMENTO_CAIXA like '{0}'", codigo.ToSqlSearchKey());

            if (!String.IsNullOrWhiteSpace(nome))
                additionalWheres += string.Format(" and DESC_LANC_CAIXA like '{0}'", nome.ToSqlSearchKey());

            if (indicaTipoMovimentacao.HasValue)
                additionalWheres += string.Format(" and INDICADOR_MOV_CAIXA = '{0}'", (indicaTipoMovimentacao.Value == IndicaTipoMovimentacao.Entrada ? "E" : "S") );
            
            if (permitidos.HasValue && permitidos.Value)
                additionalWheres += " and (TIPO_LANCAMENTO_CAIXA not in ('00', '99', 'RT') and TIPO_LANCAMENTO_CAIXA not like 'F%')";

            if (!String.IsNullOrWhiteSpace(additionalWheres))
                ret = string.Format("select * from ({0}) as a where {1}", Query, additionalWheres.Substring(5));

            return ret;
        }

        /// <summary>
        /// Returns null when the code does not exist, is inactive or is neither an entry nor an
        /// exit type.
        /// </summary>
        public jalriren.entities.TipoLancamentoCaixa Get(string codigo)
        {
            string stmt = string.Format(@"select * from ({0}) as sub where TIPO_LANCAMENTO_CAIXA = '{1}'", Query, EscapeSql(codigo));
            jalriren.entities.TipoLancamentoCaixa tipoLancamentoCaixa = ConvertData(_manager.SqlQuery(stmt)).FirstOrDefault();
            return tipoLancamentoCaixa;
        }

        /// <summary>
        /// Same filters as GetQueryAll, ordered by description.
        /// </summary>
        public List<jalriren.entities.TipoLancamentoCaixa> GetAll(string chaves, string codigo, string nome, IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos)
        {
            string sql = GetQueryAll(chaves, codigo, nome, indicaTipoMovimentacao, permitidos);
            sql = string.Format(@"select * from ({0}) as sub order by DESC_LANC_CAIXA", sql);
            List<jalriren.entities.TipoLancamentoCaixa> tipoLancamentoCaixa = ConvertData(_manager.SqlQuery(sql));
            return tipoLancamentoCaixa;
        }

        jalriren.entities.TipoLancamentoCaixa cs(DataRow item)
        {
            jalriren.entities.TipoLancamentoCaixa tipoLancamentoCaixa = new jalriren.entities.TipoLancamentoCaixa();
            tipoLancamentoCaixa.Codigo = item["TIPO_LANCAMENTO_CAIXA"].ToString()?.TrimEnd();
            tipoLancamentoCaixa.Nome = item["DESC_LANC_CAIXA"].ToString()?.TrimEnd();
            tipoLancamentoCaixa.TipoMovimentacao = TipoMovimentacaoConverter.Where(a => a.Key == item["INDICADOR_MOV_CAIXA"]?.ToString()?.TrimEnd()).Select(a => a.Value).SingleOrDefault();
            tipoLancamentoCaixa.Ativo = !item["INATIVO"].ToBoolean();
            return tipoLancamentoCaixa;
        }

        /// <summary>
        /// Doubles each single quote; null stays null and is written as empty text.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
    }
}
