/*
 * Reads entry and exit movement types from LOJA_TIPOS_ENTRADA_SAIDA, together with the state and
 * interstate nature-of-operation descriptions. ConvertData maps each row to an
 * entities.TipoMovimentacao. The indicator letter is converted to IndicaTipoMovimentacao, and the
 * two natures are built as separate NaturezaOperacao objects. Get filters the base Query by code,
 * while GetAll returns it unfiltered.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class TipoMovimentacao : ITipoMovimentacao
    {
        private readonly Manager _manager;

        public TipoMovimentacao()
            : this(new Manager(HttpContext.Current))
        {
        }

        public TipoMovimentacao(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// A new dictionary is built on every access, which happens once per row during conversion.
        /// Only "E" and "S" are mapped.
        /// </summary>
        private Dictionary<string, IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get
            {
                return new Dictionary<string, IndicaTipoMovimentacao>
                {
                    {
                        "E", IndicaTipoMovimentacao.Entrada
                    },
                    {
                        "S", IndicaTipoMovimentacao.Saida
                    }
                };
            }
        }

        private List<entities.TipoMovimentacao> ConvertData(TableControl data)
        {
            // An indicator other than "E" or "S", including an empty value, matches no key, so
            // SingleOrDefault gives the enum's default value. Each CFOP comes from the code stored
            // in table A, and each Nome comes from the joined description.
            var result = data.DataTable.Select().ToList().Select(item => new entities.TipoMovimentacao
            {
                Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                Indicador = TipoMovimentacaoConverter.Where(a => a.Key == item["INDICADOR_ENTRADA_SAIDA"]?.ToString()?.TrimEnd()).Select(a => a.Value).SingleOrDefault(),

                NaturezaOperacaoEstadual = new NaturezaOperacao
                {
                    Nome = item["OPERACAO_ESTADUAL"]?.ToString()?.TrimEnd(),
                    CFOP = item["NATUREZA_OPERACAO_ESTADUAL"]?.ToString()?.TrimEnd()
                },

                NaturezaOperacaoInterestadual = new NaturezaOperacao
                {
                    Nome = item["OPERACAO_INTERESTADUAL"]?.ToString()?.TrimEnd(),
                    CFOP = item["NATUREZA_OPERACAO_INTERESTADUAL"]?.ToString()?.TrimEnd()
                }

            }).ToList();

            return result;
        }

        private string Query
        {
            get
            {
                // Both joins are left joins, so a movement type without a matching nature still
                // appears, with empty operation names after conversion.
                return string.Format(@"select 
	                    OPERACAO_ESTADUAL = B.NATUREZA_OPERACAO,
	                    OPERACAO_INTERESTADUAL = C.NATUREZA_OPERACAO,
	                    A.*
                    from LOJA_TIPOS_ENTRADA_SAIDA A
                    left join LOJAS_NATUREZA_OPERACAO B on A.NATUREZA_OPERACAO_ESTADUAL = B.NATUREZA_OPERACAO_CODIGO
                    left join LOJAS_NATUREZA_OPERACAO C on A.NATUREZA_OPERACAO_INTERESTADUAL = C.NATUREZA_OPERACAO_CODIGO");
            }
        }

        public entities.TipoMovimentacao Get(string codigo)
        {
            // Quotes in codigo are doubled, and the method returns null when no movement type has
            // that code.
            var query = string.Format("select * from ({0}) as sw where TIPO_ENTRADA_SAIDA = '{1}'", Query, codigo?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        public List<entities.TipoMovimentacao> GetAll()
        {
            var query = Query;
            return ConvertData(_manager.SqlQuery(query));
        }
    }
}
