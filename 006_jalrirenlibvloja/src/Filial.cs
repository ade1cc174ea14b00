/*
 * Reads store branches by joining LOJAS_VAREJO, FILIAIS and active CADASTRO_CLI_FOR rows, and maps
 * them into entities.Filial objects with nested phone, address, city and state. Most lookups wrap
 * the shared Query in an outer select, run it through the Manager and hand the table to
 * ConvertData. Filtering values come either from arguments or from the Manager's Config.
 * GetFilialCorrente opens its own DataConnection instead of using the Manager. GetGerentes reads a
 * different table and maps its rows directly.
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
    public class Filial : IFilial
    {
        private readonly Manager _manager;

        public Filial()
            : this(new Manager())
        {
        }

        public Filial(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Null columns arrive as DBNull and map to empty strings, and a column missing from the
        /// result throws. The address carries two Estado instances, one under Cidade and one
        /// directly on Endereco, both filled from the same UF and COD_UF_IBGE columns.
        /// </summary>
        private List<entities.Filial> ConvertData(TableControl source)
        {
            var result = source.DataTable.Select().ToList().Select(item => new entities.Filial
            {
                Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                NomeCompleto = item["RAZAO_SOCIAL"]?.ToString()?.TrimEnd(),
                CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                InscricaoEstadual = item["RG_IE"]?.ToString()?.TrimEnd(),
                
                Telefone = new Telefone
                {
                    DDD = item["DDD1"]?.ToString()?.TrimEnd(),
                    Numero = item["TELEFONE1"]?.ToString()?.TrimEnd()
                },

                Endereco = new Endereco
                {
                    Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd(),
                    Linha2 = item["NUMERO"]?.ToString()?.TrimEnd(),
                    Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd(),
                    Bairro = item["BAIRRO"]?.ToString()?.TrimEnd(),
                    
                    Cidade = new Cidade
                    {
                        Nome = item["CIDADE"]?.ToString()?.TrimEnd(),
                        CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd(),

                        Estado = new Estado
                        {
                            Sigla = item["UF"]?.ToString()?.TrimEnd(),
                            Nome = item["UF"]?.ToString()?.TrimEnd(),
                            CodigoIBGE = item["COD_UF_IBGE"]?.ToString()?.TrimEnd(),
                        }
                    },

                    Estado = new Estado
                    {
                        Sigla = item["UF"]?.ToString()?.TrimEnd(),
                        Nome = item["UF"]?.ToString()?.TrimEnd(),
                        CodigoIBGE = item["COD_UF_IBGE"]?.ToString()?.TrimEnd(),
                    },

                    CEP = item["CEP"]?.ToString()?.TrimEnd()
                }
            }).ToList();

            return result;
        }

        private string Query
        {
            get
            {
                // The inner join requires C.INATIVO = 0, so a branch without an active
                // registration row is left out. A branch with several active rows appears once per
                // row, which is why the single-item lookups take only the first.
                return @"SELECT 
	                    A.CODIGO_FILIAL,
	                    A.FILIAL,
	                    C.RAZAO_SOCIAL,
	                    B.CGC_CPF,
	                    C.RG_IE,
	                    C.DDD1,
	                    C.TELEFONE1,
	                    C.ENDERECO,
	                    C.NUMERO,
	                    C.COMPLEMENTO,
	                    C.BAIRRO,
	                    C.CIDADE,
	                    C.COD_MUNICIPIO_IBGE,
	                    C.UF,
	                    COD_UF_IBGE = SUBSTRING(C.COD_MUNICIPIO_IBGE, 0, 2),
	                    C.CEP
	                    FROM LOJAS_VAREJO A
		                    JOIN FILIAIS B ON A.FILIAL = B.FILIAL
		                    JOIN CADASTRO_CLI_FOR C ON A.FILIAL = C.NOME_CLIFOR AND C.INATIVO = 0";
            }
        }

        /// <summary>
        /// Returns the unfiltered base SQL so a caller can embed it in its own statement.
        /// </summary>
        public string GetQueryAll()
        {
            return Query;
        }

        public entities.Filial Get(string codigoFilial)
        {
            // Quotes in codigoFilial are doubled, a null code becomes an empty literal, and the
            // method returns null when no branch matches.
            var query = string.Format("select * from ({0}) as sub where codigo_filial = '{1}'", Query, codigoFilial?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        public entities.Filial GetFilialCorrente()
        {


            // The branch code comes from the parametros row named pkt_loja_venda. If that row is
            // absent, the subquery yields NULL, no branch matches, and the method returns null.
            var query = string.Format("select * from ({0}) as sub where codigo_filial = (select valor_atual from parametros where parametro = 'pkt_loja_venda')", Query);

	    // This connection is separate from _manager, so the Manager's settings play no part in
	    // this query.
	    var d = new DataConnection();

            var filialCorrente = ConvertData(new TableControl(d.SqlQuery(query))).FirstOrDefault();

            return filialCorrente;
        }

        public entities.Filial Get()
        {
            // Uses the configured CodLoja as the branch code. Quoting and the null case work the
            // same as in Get(string).
            var query = string.Format("select * from ({0}) as sub where codigo_filial = '{1}'", Query, _manager.Config.CodLoja?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        public List<entities.Filial> GetAll()
        {
            var query = string.Format("select * from ({0}) as sub", Query);
            var filial = ConvertData(_manager.SqlQuery(query));

            return filial;
        }

        public List<entities.Filial> GetAllTransferencia()
        {
            // When TransferenciaPorRedeLoja is set, a WHERE clause is placed inside the
            // parentheses after the joins. It keeps only branches whose matriz equals that of the
            // store named NomeLoja. Otherwise every branch is returned.
            var onlyMatriz = _manager.Config.TransferenciaPorRedeLoja
                ? " where matriz = (select matriz from filiais where filial = '" + _manager.Config.NomeLoja?.Replace("'", "''") + "') "
                : "";
            var query = string.Format("select * from ({0} {1}) as sub", Query, onlyMatriz);
            var filial = ConvertData(_manager.SqlQuery(query));

            return filial;
        }

        public List<entities.Filial> GetTopFilial(string chave)
        {
            // Matches any branch whose name contains chave. A null chave becomes '%%', which
            // matches every non-null name. The query has no ORDER BY, so which ten rows are kept
            // depends on the database.
            var query = string.Format("select * from ({0}) as sub where filial like '%{1}%'", Query, chave?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query))?.Take(10).ToList();
        }

        public List<entities.Vendedor> GetGerentes(string codigoFilial)
        {
            // Lists the managers of one branch, taken from loja_vendedores rows with gerente = 1.
            // The apelido fills Nome and the full name fills NomeCompleto.
            var query = string.Format("select * from loja_vendedores where codigo_filial = '{0}' and gerente = 1",
                codigoFilial?.Replace("'", "''"));
            var tc = _manager.SqlQuery(query);
            var result =
                tc.DataTable.Select()
                    .ToList()
                    .Select(item => new entities.Vendedor
                    {
                        Codigo = item["vendedor"]?.ToString()?.TrimEnd(),
                        Nome = item["vendedor_apelido"]?.ToString()?.TrimEnd(),
                        NomeCompleto = item["nome_vendedor"]?.ToString()?.TrimEnd()
                    })
                    .ToList();

            return result;
        }
    }
}
