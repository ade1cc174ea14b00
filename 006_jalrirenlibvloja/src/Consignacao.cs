/*
 * Lists, loads, edits and saves store consignments kept as LOJA_RESERVA rows whose type has
 * INDICA_TIPO_RESERVA = 2, with their product lines in LOJA_RESERVA_PRODUTO. Every statement is
 * built as SQL text and run through the shared _manager, which also supplies the store codes and
 * the logged-in user. Searches wrap QueryAll in a filtering subquery and map rows with
 * ConvertDataList. Get loads one header through ConvertData and then its lines through GetItens,
 * whose per-size quantities sit in columns EN1 to EN48, indexed by size position. AddItem and
 * TrocarTabelaPreco change the item list in memory, and SaveConsignacao recomputes totals, takes a
 * number from SEQUENCIAIS when it is blank, upserts the header and rewrites every line.
 * ConverterConsignacao turns a consignment into a suspended order and then closes it through
 * EncerrarConsignacao, while the print methods queue rows in FILA_IMPRESSAO_RESERVA that
 * GetImpressaoPendente lists and UpdateImpresso marks as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System.Globalization;
using System.Data;
using Newtonsoft.Json;

namespace jalriren.libvloja
{
    /// <summary>
    /// Every query is scoped to the store held in _manager.Config: CodLoja is matched through the
    /// LOJAS_VAREJO join, and NomeLoja is matched directly against the FILIAL column. One instance
    /// therefore works for one store only.
    /// </summary>
    public class Consignacao : IConsignacao
    {
        /// <summary>
        /// Shared by every method. It runs the SQL (SqlQuery, SqlExecute, SqlQueryUniq), provides
        /// the store codes and terminal in Config, and provides the user name in Context, which is
        /// stamped into saves and event texts.
        /// </summary>
        private data.Data.Manager _manager;
        public Consignacao()
        {
            // Builds the manager from System.Web.HttpContext.Current, which is only set while an
            // ASP.NET request is being served.
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Uses the given manager as it is. Configuration, SQL execution and the user name for
        /// every later call all come from it.
        /// </summary>
        public Consignacao(data.Data.Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Base search for the list screen. It joins each header to its store, retail client, store
        /// and reservation type, and keeps only this store's records whose type has
        /// INDICA_TIPO_RESERVA = 2. Because every join is inner, a record without a matching client
        /// or type never appears. The aliases here (CNPJ_FILIAL, CPF_CLIENTE, EMAIL,
        /// CLIENTE_VAREJO) are the names that GetConsignacao filters on and that ConvertDataList
        /// reads, so renaming one breaks both.
        /// </summary>
        public string QueryAll
        {
            get
            {
                return string.Format(@"
                        SELECT 
                            A.NUMERO_RESERVA, 
                            D.CODIGO_FILIAL AS CODIGO_LOJA, D.FILIAL, B.CGC_CPF AS CNPJ_FILIAL,
                            C.CODIGO_CLIENTE, C.CLIENTE_VAREJO, C.CPF_CGC AS CPF_CLIENTE, C.EMAIL,
                            A.EMISSAO, A.PREVISAO_RETORNO, A.ENCERRAMENTO, 
                            A.QTDE_TOTAL, A.VALOR_TOTAL, A.OBS, A.GERENCIAL, A.NUMERO_NF, A.SERIE_NF,
                            A.RESPONSAVEL, A.NUMERO_NF_RETORNO, A.SERIE_NF_RETORNO, A.VENDEDOR
                        FROM LOJA_RESERVA A
                        JOIN FILIAIS B ON B.FILIAL = A.FILIAL
                        JOIN CLIENTES_VAREJO C ON C.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                        JOIN LOJAS_VAREJO D ON D.FILIAL = A.FILIAL
                        JOIN LOJA_RESERVA_TIPO T ON T.CODIGO_RESERVA = A.CODIGO_RESERVA
                        WHERE D.CODIGO_FILIAL = '{0}' AND INDICA_TIPO_RESERVA = 2
                        ", _manager.Config.CodLoja);
            }
        }
        /// <summary>
        /// Each non-empty argument adds one AND clause to an outer select over QueryAll, so the
        /// filters can use its aliased column names. Null or blank text, null bounds and a status
        /// of zero or less add nothing. A call with every argument empty therefore returns all of
        /// the store's consignments, newest number first.
        /// </summary>
        public List<jalriren.entities.Consignacao> GetConsignacao(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status)
        {

            var sql = QueryAll;
            string where = string.Empty;
            // The free-text key is matched against the concatenation of number, store CNPJ, client
            // CPF and e-mail. coalesce keeps one null column from turning the whole concatenation
            // into NULL, which would match nothing. The LIKE pattern itself comes from
            // ToSqlSearchKey.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and numero_reserva + coalesce(cnpj_filial, '') + coalesce(cpf_cliente, '') + coalesce(email, '') like '{0}'", chaves.ToSqlSearchKey());
            // Prefix match on the number: with "0004" the clause becomes like '0004%'. Single
            // quotes are doubled so that the value cannot close the literal early.
            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and numero_reserva like '{0}%'", codigo.Replace("'", "''"));
            // Same concatenation technique as the key filter, but over CPF, client name and
            // e-mail.
            if (!string.IsNullOrWhiteSpace(cliente))
                where += string.Format(" and coalesce(cpf_cliente, '') + coalesce(cliente_varejo, '') + coalesce(email, '') like '{0}'", cliente.ToSqlSearchKey());
            // Both date bounds are written as eight digits, year then month then day, and are
            // inclusive comparisons against EMISSAO.
            if (emissaoDe.HasValue)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToString("yyyyMMdd"));
            if (emissaoAte.HasValue)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToString("yyyyMMdd"));
            // F2 with the invariant culture always gives two decimals with a dot: 1234.5 becomes
            // '1234.50' whatever the server's culture. Both value bounds are inclusive.
            if (valorTotalDe.HasValue)
                where += string.Format(" and valor_total >= '{0}'", valorTotalDe.Value.ToString("F2", CultureInfo.InvariantCulture));
            if (valorTotalAte.HasValue)
                where += string.Format(" and valor_total <= '{0}'", valorTotalAte.Value.ToString("F2", CultureInfo.InvariantCulture));
            // Status buckets open records (ENCERRAMENTO null) by the days left until
            // PREVISAO_RETORNO: 1 is 7 or more days, 2 is 3 to 6, 3 is 0 to 2, and 4 is already
            // past. Status 5 selects closed records. For example, a return date four days ahead
            // gives a difference of 4, which falls under status 2. Any other positive value adds
            // no clause.
            if (status > 0)
            {
                if (status == 1)
                {
                    where += " and (encerramento is null and previsao_retorno - cast(getdate() as date) >= 7)";
                }
                if (status == 2)
                {
                    where += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 3 and 6)";
                }
                if (status == 3)
                {
                    where += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 0 and 2)";
                }
                if (status == 4)
                {
                    where += " and (encerramento is null and previsao_retorno - cast(getdate() as date) < 0)";
                }
                if (status == 5)
                {
                    where += " and (encerramento is not null)";
                }
            }
            // The base query becomes a derived table "sw", and "where 1 = 1" lets every collected
            // clause start with " and" without a special case for the first one.
            sql = string.Format("select * from ({0}) as sw where 1 = 1 {1}", sql, where);
           
            // Descending text order. Numbers produced by SaveConsignacao are zero-padded to a
            // fixed width, so for those the text order matches numeric order.
            sql += " ORDER BY NUMERO_RESERVA DESC";

            // The finished SQL runs once, and every row is mapped in memory afterwards.
            var result = _manager.SqlQuery(sql);
            return ConvertDataList(result);
        }

        /// <summary>
        /// Lighter mapping for lists. Filial and Cliente carry only their names, not codes. The
        /// seller, however, is fetched with Vendedor().Get for each row, so a long list costs one
        /// extra lookup per row.
        /// </summary>
        private List<jalriren.entities.Consignacao> ConvertDataList(TableControl data)
        {
            // TrimEnd strips the padding of fixed-width columns. Quantity and value fall back to 0
            // when the text does not convert.
            List<jalriren.entities.Consignacao> result = data.DataTable.Select().ToList().Select(item => new entities.Consignacao()
            {
                Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                Filial = new entities.Filial()
                {
                    NomeCompleto = item["FILIAL"].ToString().TrimEnd()
                },
                Cliente = new entities.Cliente()
                {
                    NomeCompleto = item["CLIENTE_VAREJO"].ToString().TrimEnd()
                },                
                Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(0),
                ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(0),               
                Observacao = item["OBS"].ToString().Trim(),
                Gerencial = item["GERENCIAL"].ToBoolean(),
                NumeroNotaFiscal = item["NUMERO_NF"].ToString().Trim(),
                SerieNotaFiscal = item["SERIE_NF"].ToString().Trim(),
                Responsavel = item["RESPONSAVEL"].ToString().Trim(),
                NumeroNotaFiscalRetorno = item["NUMERO_NF_RETORNO"].ToString().Trim(),
                SerieNotaFiscalRetorno = item["SERIE_NF_RETORNO"].ToString().Trim(),
                Vendedor = new Vendedor().Get(item["VENDEDOR"].ToString().Trim())
            }).ToList();
            return result;
        }

        /// <summary>
        /// Adiciona um item na consignacao
        /// </summary>
        /// <param name="consignacao"></param>
        /// <param name="codigoProduto"></param>
        public List<jalriren.entities.ConsignacaoItem> AddItem(entities.Consignacao consignacao, string codigoProduto)
        {
            // Adds one unit of the product behind a barcode. The barcode gives product, colour and
            // size. The item for that product and colour is reused, or created and priced, and
            // then the size slot at the barcode's position is incremented. The returned list is
            // the one to keep: when consignacao.Itens is null, a new list is created and returned
            // but not stored on consignacao.
            var PrecoData = new Preco();
            var tamanhosData = new Grade();

            // The input is trimmed and its quotes are doubled before the lookup, and the same
            // escaped text is what appears in the error messages below.
            codigoProduto = codigoProduto.Trim().Replace("'", "''");
            var itens = consignacao.Itens;

            var produtoData = new Produto();
            var codbar = produtoData.GetCodigoBarra(codigoProduto);
            // An unknown barcode stops the call before anything is changed.
            if (codbar == null)
            {
                throw new Exception(string.Format("Código de barras {0} não encontrado.", codigoProduto));
            }

            // Inactive barcodes are rejected as well, again before the list is touched.
            if (!codbar.Ativo)
            {
                throw new Exception(string.Format("Código de barras {0} está inativo. Não poderá ser utilizado para adicionar o item.", codigoProduto));
            }

            if (itens == null)
            {
                itens = new List<ConsignacaoItem>();
            }

            // A price table is required before any item is created, because the price of a new
            // item is read from it.
            if (string.IsNullOrWhiteSpace(consignacao.TabelaPreco?.Codigo))
            {
                throw new Exception("Tabela de preço não foi definida. Selecione a tabela de preço e tente novamente.");
            }

            // An item is identified by product code plus colour code only. Scanning the same
            // product and colour in another size updates the same item's size grid instead of
            // adding a new line.
            var item = itens.FirstOrDefault(a => a.Produto.Codigo == codbar.Produto.Codigo && a.CorProduto.Codigo == codbar.CorProduto.Codigo);
            if (item == null)
            {
                item = new ConsignacaoItem();
                item.Produto = codbar.Produto;
                item.CorProduto = codbar.CorProduto;

                // The price is looked up by table, product and colour. A missing row, or a Preco1
                // of zero, rejects the barcode.
                var preco = PrecoData.Get(consignacao.TabelaPreco.Codigo, codbar.Produto.Codigo, codbar.CorProduto.Codigo);
                if (preco == null || preco.Preco1 == 0)
                    throw new Exception("Produto sem preço definido na tabela de preço selecionada. Selecione uma outra tabela de preço e tente novamente.");

                // The promotional percentage lowers all four prices on the fetched object. For
                // example, Preco1 of 100 with PromocaoDesconto of 15 becomes 100 * (1 - 15/100) =
                // 85.
                if (preco.PromocaoDesconto != 0)
                {
                    preco.Preco1 = preco.Preco1 * (1 - preco.PromocaoDesconto.ToDecimal(0) / 100);
                    preco.Preco2 = preco.Preco2 * (1 - preco.PromocaoDesconto.ToDecimal(0) / 100);
                    preco.Preco3 = preco.Preco3 * (1 - preco.PromocaoDesconto.ToDecimal(0) / 100);
                    preco.Preco4 = preco.Preco4 * (1 - preco.PromocaoDesconto.ToDecimal(0) / 100);
                }

                decimal qpreco = preco.Preco1;
                // Ponteiro holds one digit per size position, and the digit at the barcode's
                // 1-based position picks the price column. For example, with Ponteiro "1122" and
                // size position 3, Substring(2, 1) is "2", so Preco2 applies. Any other digit, or
                // text that does not convert (0), keeps Preco1. A Ponteiro shorter than the
                // position makes Substring throw ArgumentOutOfRangeException.
                var npreco = preco.Ponteiro.Substring(codbar.Tamanho.Posicao - 1, 1).ToInt32(0);

                if (npreco == 2) qpreco = preco.Preco2;
                else if (npreco == 3) qpreco = preco.Preco3;
                else if (npreco == 4) qpreco = preco.Preco4;

                // The price is fixed only when the item is first created. Later scans of other
                // sizes reuse this price even when their Ponteiro digit differs.
                item.Preco = qpreco;
                item.Quantidade = 0;
                item.Valor = 0;

                itens.Add(item);
            }

            // The size grid is built once per item from the product's grade, with every size
            // starting at zero. Later scans then only need to find a slot by position.
            if (item.Tamanhos == null)
            {
                item.Tamanhos = new List<TamanhoConsignacao>();

                var grade = produtoData.Get(codbar.Produto?.Codigo).Grade?.Codigo;
                var tamanhos = tamanhosData.Get(grade);

                foreach (var tamanho in tamanhos)
                    item.Tamanhos.Add(new entities.TamanhoConsignacao { Tamanho = tamanho, Quantidade = 0 });
            }

            // The scanned size is found by position. If the grade has no size at that position,
            // nothing is counted, and a newly created item stays in the list with quantity 0.
            var qtd = item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == codbar.Tamanho.Posicao);
            if (qtd != null)
            {
                qtd.Quantidade = qtd.Quantidade + 1;

                // Quantity is re-summed over all sizes, and value is price times quantity. For
                // example, 2 units in size 1 and 1 unit in size 3 at 85 give quantity 3 and value
                // 255.
                item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);
                item.Valor = item.Preco * item.Quantidade;
            }

            return itens;
        }
        
        /// <summary>
        /// Recomputes each item's Valor from Preco1 of a new price lookup. codigoProduto is passed
        /// where AddItem passes the price-table code, and each item's product code follows, without
        /// colour. Item.Preco is left unchanged, and neither the promotion nor Ponteiro is applied.
        /// A null Itens or a missing price row throws. SaveConsignacao recomputes Valor from Preco
        /// and quantity, so values set here last until the next save.
        /// </summary>
        public List<jalriren.entities.ConsignacaoItem> TrocarTabelaPreco(entities.Consignacao consignacao, string codigoProduto)
        {
            var PrecoData = new Preco();
            var prodData = new Produto();

            var itens = consignacao.Itens;

            foreach (var item in itens)
            {
                var preco = PrecoData.Get(codigoProduto, item.Produto.Codigo);
                // With quantity 3 and Preco1 of 50, Valor becomes 150. With quantity 1 or 0, Valor
                // is Preco1 itself, so an item with no units still carries one unit's price.
                if (item.Quantidade > 1)
                {
                    item.Valor = preco.Preco1 * item.Quantidade;
                }
                else
                {
                    item.Valor = preco.Preco1;
                }
            }

            return itens;
        }

        /// <summary>
        /// Lists only the reservation types with INDICA_TIPO_RESERVA = 2, the same filter QueryAll
        /// applies to records.
        /// </summary>
        public List<jalriren.entities.TipoConsignacao> GetAllTiposConsignacao()
        {
            var sql = "SELECT CODIGO_RESERVA, TIPO_RESERVA FROM LOJA_RESERVA_TIPO WHERE INDICA_TIPO_RESERVA = 2";
            var data = _manager.SqlQuery(sql);

            return ConvertDataTipoConsignacao(data);
        }

        /// <summary>
        /// One type per row, with code and name trimmed of their padding.
        /// </summary>
        private List<jalriren.entities.TipoConsignacao> ConvertDataTipoConsignacao(TableControl data)
        {
            List<jalriren.entities.TipoConsignacao> result = data.DataTable.Select().ToList().Select(item => new jalriren.entities.TipoConsignacao()
            {
                Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(),
                Nome = item["TIPO_RESERVA"].ToString().TrimEnd()
            }).ToList();

            return result;
        }

        /// <summary>
        /// Persists a consignment in a fixed order. It assigns a number if the record has none,
        /// recomputes totals from the size grids, upserts the header, then deletes and rewrites all
        /// product lines, and finally updates the fiscal-note status if one is set. The same
        /// instance is returned with Codigo and the totals filled in.
        /// </summary>
        public entities.Consignacao SaveConsignacao(entities.Consignacao consignacao)
        {
            var data = new DataQuery("LOJA_RESERVA");
            int i = 0;

            #region SEQUENCIAL (SE EM BRANCO)
            // Draws numbers until it finds one not yet used in this store. Each pass reads
            // SEQUENCIA + 1 left-padded with zeros to TAMANHO (for example SEQUENCIA 41 and
            // TAMANHO 8 give '00000042'), writes that back to SEQUENCIAIS, and then checks
            // LOJA_RESERVA. A number already taken still advances the sequence. Codigo stays
            // assigned on the entity even if a later step fails.
            if (string.IsNullOrWhiteSpace(consignacao.Codigo))
            {
                while (true)
                {
                    var sql = @"SELECT 
                                        RIGHT(REPLICATE('0', TAMANHO) + 
                                        CONVERT(VARCHAR(20), CONVERT(INT, SEQUENCIA) + 1), TAMANHO) 
                                        AS SEQUENCIAL 
                                    FROM SEQUENCIAIS 
                                    WHERE TABELA_COLUNA = 'LOJA_RESERVA.NUMERO_RESERVA'";
                    // SqlQueryUniq yields null when SEQUENCIAIS has no row for this column, and
                    // the check below turns that into an exception before anything is written.
                    consignacao.Codigo = _manager.SqlQueryUniq(sql);

                    if (consignacao.Codigo == null)
                        throw new DataAccessLayerException("Erro ao Selecionar número de consignacao. Verificar se existe sequencial para consignacao");

                    var sqlSequencial = "UPDATE SEQUENCIAIS SET SEQUENCIA = '" + consignacao.Codigo.Trim() + "' WHERE TABELA_COLUNA = 'LOJA_RESERVA.NUMERO_RESERVA'";
                    _manager.SqlExecute(sqlSequencial);

                    // The existence check is per store (FILIAL plus number), so the same number
                    // may exist in other stores.
                    var checkCodeSql = "SELECT 1 FROM LOJA_RESERVA WHERE FILIAL = '" + _manager.Config.NomeLoja + "' AND NUMERO_RESERVA = '" + consignacao.Codigo + "'";
                    var checkCode = _manager.SqlQuery(checkCodeSql);
                    if (checkCode.RecCount == 0)
                    {
                        break;
                    }
                }
            }
            #endregion

            #region CALCULO DOS VALORES TOTAIS (SE NECESSARIO)
            // Totals are always rebuilt from the size grids, so quantities typed directly on an
            // item are overwritten. An item without Tamanhos gets 0. Itens must not be null here,
            // because this loop dereferences it.
            foreach (var item in consignacao.Itens)
            {
                item.Quantidade = item.Tamanhos?.Sum(a => a.Quantidade) ?? 0;
                item.Valor = item.Preco * item.Quantidade;
            }
            consignacao.QuantidadeTotal = consignacao.Itens?.Sum(a => a.Quantidade) ?? 0;
            consignacao.ValorTotal = consignacao.Itens?.Sum(a => a.Valor) ?? 0;
            #endregion

            // The seller code comes from the logged-in user's name, not from consignacao.Vendedor.
            // Each save therefore writes the saving user's seller into VENDEDOR, or null when no
            // seller matches.
            var vendedor = new Vendedor().Get(_manager.Context.User.Identity.Name)?.Codigo;

            #region SQL
            //UPDATE
            data.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja));
            // One DataQuery holds both the column list and the WHERE on number and store, so
            // UpdateString and InsertString below are built from the same values.
            data.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo));
            // A missing type or client writes a null code into its column.
            data.AddColumnItem(new PairColumnValue("CODIGO_RESERVA", consignacao.TipoConsignacao?.Codigo));
            data.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", consignacao.Cliente?.Codigo));
            data.AddColumnItem(new PairColumnValue("VENDEDOR", vendedor));
            data.AddColumnItem(new PairColumnValue("EMISSAO", consignacao.Emissao.ToString("yyyyMMdd")));
            data.AddColumnItem(new PairColumnValue("TERMINAL", _manager.Config.Terminal));
            // A null return date is written as an explicit null, so clearing the date on the
            // entity clears it in the table too. ENCERRAMENTO is handled the same way.
            if (consignacao.Retorno.HasValue)
                data.AddColumnItem(new PairColumnValue("PREVISAO_RETORNO", consignacao.Retorno.Value.ToString("yyyyMMdd")));
            else
                data.AddColumnItem(new PairColumnValue("PREVISAO_RETORNO", null));
            if (consignacao.Encerramento.HasValue)
                data.AddColumnItem(new PairColumnValue("ENCERRAMENTO", consignacao.Encerramento.Value.ToString("yyyyMMdd")));
            else
                data.AddColumnItem(new PairColumnValue("ENCERRAMENTO", null));
            data.AddColumnItem(new PairColumnValue("QTDE_TOTAL", consignacao.QuantidadeTotal));
            data.AddColumnItem(new PairColumnValue("VALOR_TOTAL", consignacao.ValorTotal));            
            data.AddColumnItem(new PairColumnValue("OBS", consignacao.Observacao ?? ""));                                           
            data.AddColumnItem(new PairColumnValue("FATOR_PRECO", 0));
            // TabelaPreco is dereferenced without a null check, so a consignment without a price
            // table throws here, after numbering has already run.
            data.AddColumnItem(new PairColumnValue("CODIGO_TAB_PRECO", consignacao.TabelaPreco.Codigo));
            // The flag is stored as the text "1" or "0".
            data.AddColumnItem(new PairColumnValue("GERENCIAL", (consignacao.Gerencial ? "1" : "0")));
            data.AddColumnItem(new PairColumnValue("NUMERO_NF", consignacao.NumeroNotaFiscal));
            data.AddColumnItem(new PairColumnValue("SERIE_NF", consignacao.SerieNotaFiscal));
            data.AddColumnItem(new PairColumnValue("RESPONSAVEL", consignacao.Responsavel));
            data.AddColumnItem(new PairColumnValue("NUMERO_NF_RETORNO", consignacao.NumeroNotaFiscalRetorno));
            data.AddColumnItem(new PairColumnValue("SERIE_NF_RETORNO", consignacao.SerieNotaFiscalRetorno));
            data.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo.ToString()), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            // Upsert: try the update first, and if SqlExecute reports zero or fewer rows, insert
            // with the same columns.
            i = _manager.SqlExecute(data.UpdateString());
            if (i <= 0)
            {
                //INSERT
                _manager.SqlExecute(data.InsertString());
            }

            //DELETE ITENS
            var itensql = string.Format("delete from LOJA_RESERVA_PRODUTO where NUMERO_RESERVA = '{0}'", EscapeSql(consignacao.Codigo.ToString()));
            // Every existing line for this number is removed first, so items dropped from the list
            // disappear from the table.
            _manager.SqlExecute(itensql);

            foreach (var item in consignacao.Itens)
            {
                // A fresh DataQuery is built per item. After the delete, the update normally hits
                // nothing and the insert runs. The update only matters when the same product and
                // colour appear twice in the list; the second occurrence then overwrites the first
                // one's row.
                data = new DataQuery("LOJA_RESERVA_PRODUTO");
                data.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo));
                data.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja));
                data.AddColumnItem(new PairColumnValue("PRODUTO", item.Produto?.Codigo));
                data.AddColumnItem(new PairColumnValue("COR_PRODUTO", item.CorProduto?.Codigo));
                data.AddColumnItem(new PairColumnValue("PRECO1", item.Preco));
                data.AddColumnItem(new PairColumnValue("QTDE_SAIDA", item.Quantidade));
                data.AddColumnItem(new PairColumnValue("VALOR", item.Valor));
                // Each size quantity goes to the column "EN" plus its position, for example
                // position 5 goes to EN5. GetItens reads back only EN1 to EN48.
                if (item.Tamanhos != null)
                {
                    foreach (var tamanho in item.Tamanhos)
                        data.AddColumnItem(new PairColumnValue("EN" + tamanho.Tamanho.Posicao.ToString().Trim(), tamanho.Quantidade));
                }
                data.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo.ToString()), Conditional.Equal, Logical.And);
                data.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal, Logical.And);
                data.AddWhereItem(new PairColumnValue("PRODUTO", item.Produto?.Codigo), Conditional.Equal, Logical.And);
                data.AddWhereItem(new PairColumnValue("COR_PRODUTO", item.CorProduto?.Codigo), Conditional.Equal);
                i = _manager.SqlExecute(data.UpdateString());
                if (i <= 0)
                {
                    _manager.SqlExecute(data.InsertString());
                }
            }
            #endregion

            // When a status is set, it is copied onto the LOJA_NOTA_FISCAL row with the same note
            // number and series as this consignment.
            if (!string.IsNullOrEmpty(consignacao.StatusNFE))
            {
                var x = string.Format("Update loja_nota_fiscal set status_nfe = '{0}' where NF_NUMERO = '{1}' and SERIE_NF = '{2}'", EscapeSql(consignacao.StatusNFE), EscapeSql(consignacao.NumeroNotaFiscal), EscapeSql(consignacao.SerieNotaFiscal));
                var t = _manager.SqlQuery(x);
            }

            return consignacao;
        }

        /// <summary>
        /// Loads one consignment of this store by number, with every related object fully looked
        /// up, and then its lines. It returns null when the number is not found.
        /// </summary>
        public entities.Consignacao Get(string codigo)
        {
            // The number is trimmed and its quotes are doubled before it is placed in the literal.
            codigo = codigo.Trim().Replace("'", "''");
            // The LEFT JOINs bring the note status, fiscal model and PDF when an output note
            // exists, and leave them empty otherwise. The two subqueries do the same for the
            // return note. The inner join on LOJA_RESERVA_TIPO hides records whose type row is
            // missing. A return number and series matching more than one LOJA_NOTA_FISCAL row
            // makes the subquery fail.
            var sql = string.Format(@"
                            SELECT A.NUMERO_RESERVA, 
                                D.CODIGO_FILIAL AS CODIGO_LOJA, D.FILIAL, B.CGC_CPF AS CNPJ_FILIAL,
                                C.CODIGO_CLIENTE, C.CLIENTE_VAREJO, C.CPF_CGC AS CPF_CLIENTE, C.EMAIL,
                                A.EMISSAO, A.PREVISAO_RETORNO, A.ENCERRAMENTO, A.QTDE_TOTAL, A.VALOR_TOTAL,
                                A.CODIGO_TAB_PRECO, A.CODIGO_RESERVA, E.TIPO_RESERVA, A.OBS, A.GERENCIAL, 
                                A.NUMERO_NF, A.SERIE_NF, A.RESPONSAVEL, A.NUMERO_NF_RETORNO, A.SERIE_NF_RETORNO,
                                A.VENDEDOR,LNF.STATUS_NFE,M.NUMERO_MODELO_FISCAL,LNF.PDF_FILE, A.CODIGO_PEDIDO,
                                STATUS_NFE_RETORNO = (select STATUS_NFE from LOJA_NOTA_FISCAL where nf_numero = A.NUMERO_NF_RETORNO and SERIE_NF = A.SERIE_NF_RETORNO),
								PDF_FILE_RETORNO = (select PDF_FILE from LOJA_NOTA_FISCAL where nf_numero = A.NUMERO_NF_RETORNO and SERIE_NF = A.SERIE_NF_RETORNO)
                            FROM LOJA_RESERVA A
                            JOIN FILIAIS B ON B.FILIAL = A.FILIAL
                            JOIN CLIENTES_VAREJO C ON C.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                            JOIN LOJAS_VAREJO D ON D.FILIAL = A.FILIAL
                            JOIN LOJA_RESERVA_TIPO E ON E.CODIGO_RESERVA = A.CODIGO_RESERVA
							LEFT JOIN LOJA_NOTA_FISCAL LNF ON A.NUMERO_NF = LNF.NF_NUMERO AND A.SERIE_NF = LNF.SERIE_NF
                            LEFT JOIN SERIES_NF L (nolock) ON LNF.SERIE_NF = L.SERIE_NF
	                        LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                            WHERE D.CODIGO_FILIAL = '{0}' AND A.NUMERO_RESERVA = '{1}'
                        ", _manager.Config.CodLoja, codigo);
            var data = _manager.SqlQuery(sql);
            var consignacao = ConvertData(data);

            // Lines are loaded only when the header was found, so a null result stays null instead
            // of failing.
            if (consignacao != null)
            {
                consignacao.Itens = GetItens(codigo);
            }

            return consignacao;
        }

        /// <summary>
        /// Only the first row is mapped, and an empty table yields null. Filial, Cliente,
        /// TabelaPreco and Vendedor are each fetched with a separate lookup. A database NULL
        /// arrives as DBNull, whose ToString is empty, so the ?.ToString fields become empty
        /// strings rather than null.
        /// </summary>
        private entities.Consignacao ConvertData(TableControl data)
        {
            var result = data.DataTable.Select().ToList().Select(item => new entities.Consignacao()
            {
                Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                Filial = new Filial().Get(item["CODIGO_LOJA"].ToString().TrimEnd()),
                Cliente = new Cliente().Get(item["CODIGO_CLIENTE"].ToString().TrimEnd()),
                Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(0),
                ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(0),
                TabelaPreco = new TabelaPreco().Get(item["CODIGO_TAB_PRECO"].ToString().TrimEnd()),
                TipoConsignacao = new entities.TipoConsignacao() { Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(), Nome = item["TIPO_RESERVA"].ToString().TrimEnd() },
                Observacao = item["OBS"].ToString().Trim(),
                Gerencial = item["GERENCIAL"].ToBoolean(),
                NumeroNotaFiscal = item["NUMERO_NF"].ToString().Trim(),
                SerieNotaFiscal = item["SERIE_NF"].ToString().Trim(),
                Responsavel = item["RESPONSAVEL"].ToString().Trim(),
                NumeroNotaFiscalRetorno = item["NUMERO_NF_RETORNO"].ToString().Trim(),
                SerieNotaFiscalRetorno = item["SERIE_NF_RETORNO"].ToString().Trim(),
                Vendedor = new Vendedor().Get(item["VENDEDOR"].ToString().Trim()),
                StatusNFE = item["STATUS_NFE"].ToString().Trim(),
                NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"].ToString().Trim(),
                PDFFile = item["PDF_FILE"]?.ToString(),
                CodigoPedido = item["CODIGO_PEDIDO"]?.ToString(),
                StatusNFERetorno = item["STATUS_NFE_RETORNO"]?.ToString(),
                PDFFileRetorno = item["PDF_FILE_RETORNO"]?.ToString()
            }).FirstOrDefault(); 
            return result;
        }

        /// <summary>
        /// Loads all product lines of a consignment in this store (matched on FILIAL = NomeLoja).
        /// Each line is joined through its product's grade to PRODUTOS_TAMANHOS, so the row carries
        /// the 48 size names next to the 48 quantities EN1 to EN48. A product without a grade row
        /// drops out of the inner join.
        /// </summary>
        public List<jalriren.entities.ConsignacaoItem> GetItens(string codigo)
        {
            codigo = codigo.Trim().Replace("'", "''");
            var sql = string.Format(@"
                            SELECT 
	                            B.PRODUTO,
	                            B.COR_PRODUTO,
                                C.DESC_COR_PRODUTO,
	                            B.PRECO1,
	                            B.PRECO2, 
	                            B.PRECO3,
	                            B.PRECO4,
	                            B.QTDE_SAIDA,
	                            B.VALOR,
	                            EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, EN13, EN14, EN15, EN16, 
	                            EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, 
	                            EN33, EN34, EN35, EN36, EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
                                PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
                                PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
                                PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
                                PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
                                PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48 
                            FROM LOJA_RESERVA A
                            JOIN LOJA_RESERVA_PRODUTO B ON B.NUMERO_RESERVA = A.NUMERO_RESERVA AND B.FILIAL = A.FILIAL
                            JOIN PRODUTO_CORES C ON C.PRODUTO = B.PRODUTO AND C.COR_PRODUTO = B.COR_PRODUTO
		                    JOIN PRODUTOS P ON B.PRODUTO = P.PRODUTO
		                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                            WHERE A.FILIAL = '{0}' AND A.NUMERO_RESERVA = '{1}'
                        ", _manager.Config.NomeLoja, codigo);
            var data = _manager.SqlQuery(sql);
            var itens = ConvertDataItens(data).ToList();

            return itens;
        }

        /// <summary>
        /// Rebuilds each line with a full product lookup and the stored price, quantity and value,
        /// then rebuilds its size grid from the 48 slots. A slot whose name is blank or contains a
        /// dot is left out. The others keep their slot number as Posicao, which is the number
        /// SaveConsignacao uses to name the EN column.
        /// </summary>
        private List<jalriren.entities.ConsignacaoItem> ConvertDataItens(TableControl data)
        {
            List<entities.ConsignacaoItem> itens = new List<ConsignacaoItem>();

            foreach (var row in data.DataTable.Select().ToList())
            {
                var item = new entities.ConsignacaoItem();
                item.Produto = new Produto().Get(row["PRODUTO"].ToString().Trim());
                item.CorProduto = new entities.CorProduto() { Codigo = row["COR_PRODUTO"].ToString().TrimEnd(), Nome = row["DESC_COR_PRODUTO"].ToString().TrimEnd() };
                item.Preco = row["PRECO1"].ToDecimal(0);
                item.Quantidade = row["QTDE_SAIDA"].ToInt32(0);
                item.Valor = row["VALOR"].ToDecimal(0);
                item.Tamanhos = new List<entities.TamanhoConsignacao>();

                //carrega grade
                for (int i = 1; i <= 48; i++)
                {
                    // For example, TAMANHO_1 "P", TAMANHO_2 "M" and an empty TAMANHO_3 give two
                    // sizes at positions 1 and 2, with quantities from EN1 and EN2. A NULL name
                    // converts to an empty string and is skipped.
                    var nometamanho = row["TAMANHO_" + i.ToString().Trim()].ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(nometamanho) && !nometamanho.Contains("."))
                    {
                        item.Tamanhos.Add(new entities.TamanhoConsignacao()
                        {
                            Quantidade = row["EN" + i.ToString().Trim()].ToInt32(0),
                            Tamanho = new entities.Tamanho() { Nome = nometamanho, Posicao = i }
                        });
                    }
                }

                itens.Add(item);
            }

            return itens;
        }

        /// <summary>
        /// Appends a stamped event to the record's OBS text and returns the whole new text. Both
        /// arguments are required, and blank input throws before any SQL runs.
        /// </summary>
        public string SaveEvent(string codigo, string textoEvento)
        {
            if (string.IsNullOrWhiteSpace(codigo))
            {
                throw new Exception("Não foi informado o código da Consignacao");
            }

            if (string.IsNullOrWhiteSpace(textoEvento))
            {
                throw new Exception("Não foi informado o texto do Evento da Consignacao");
            }

            // The current text is read first. Null becomes empty, and a non-empty text gets a line
            // of 40 dashes before the new entry, so entries are separated in the order they were
            // added.
            var sql = string.Format("SELECT OBS FROM LOJA_RESERVA WHERE FILIAL = '{0}' AND NUMERO_RESERVA = '{1}'", _manager.Config.NomeLoja, codigo.Replace("'", "''"));
            var textoAnterior = _manager.SqlQueryUniq(sql) ?? "";

            if (!string.IsNullOrWhiteSpace(textoAnterior))
            {
                textoAnterior += Environment.NewLine + new string('-', 40) + Environment.NewLine;
            }

            var textoEventoCompleto = textoAnterior;
            // Each entry has three lines: the day as dd/MM/yyyy, the user name from the request,
            // and the event text.
            textoEventoCompleto += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            textoEventoCompleto += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            textoEventoCompleto += "Evento: " + textoEvento + Environment.NewLine;

            // Only OBS is updated. If no record matches the number and store, nothing changes, but
            // the composed text is still returned.
            var data = new DataQuery("LOJA_RESERVA");
            data.AddColumnItem(new PairColumnValue("OBS", textoEventoCompleto));
            data.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", codigo), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            _manager.SqlExecute(data.UpdateString());

            return textoEventoCompleto;
        }
        
        /// <summary>
        /// Closes a consignment. It appends a fixed "closed" entry to OBS the same way SaveEvent
        /// does, and sets ENCERRAMENTO to today, which moves the record into status 5 and out of
        /// every open bucket in GetConsignacao. A null Codigo yields an empty literal, so no row is
        /// updated.
        /// </summary>
        public entities.Consignacao EncerrarConsignacao(entities.Consignacao consignacao)
        {
            //CARREGA OBSERVACAO
            var codigo = consignacao.Codigo;
            var sql = string.Format("SELECT OBS FROM LOJA_RESERVA WHERE FILIAL = '{0}' AND NUMERO_RESERVA = '{1}'", _manager.Config.NomeLoja, codigo?.Replace("'", "''"));
            var textoAnterior = _manager.SqlQueryUniq(sql) ?? "";

            if (!string.IsNullOrWhiteSpace(textoAnterior))
            {
                textoAnterior += Environment.NewLine + new string('-', 40) + Environment.NewLine;
            }

            var texto = textoAnterior;
            texto += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            texto += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            texto += "Evento: Consignacao Encerrada" + Environment.NewLine;

            var data = new DataQuery("LOJA_RESERVA");
            data.AddColumnItem(new PairColumnValue("OBS", texto));
            // Today is stored as eight digits, year, month, day.
            data.AddColumnItem(new PairColumnValue("ENCERRAMENTO", DateTime.Now.ToString("yyyyMMdd")));
            data.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", codigo), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            _manager.SqlExecute(data.UpdateString());

            // The entity is updated to mirror what was written, so callers can show the result
            // without reloading.
            consignacao.Observacao = texto;
            consignacao.Encerramento = DateTime.Today;

            return consignacao;
        }

        /// <summary>
        /// Turns a consignment into a suspended order in one SQL batch and returns the new order
        /// number. The terminal and the consignment number are required. Totals come from
        /// listaprevenda, not from the stored record, so only the lines passed in are sold. After
        /// the batch, the consignment is closed.
        /// </summary>
        public string ConverterConsignacao(entities.Consignacao consignacao, List<jalriren.entities.ConsignacaoItem> listaprevenda)
        {
            if (string.IsNullOrWhiteSpace(_manager.Config.Terminal))
            {
                throw new Exception("Código do Terminal não configurado.");
            }
            if (string.IsNullOrWhiteSpace(consignacao.Codigo))
            {
                throw new Exception("Não foi informado o código da Consignacao");
            }
            
            // For example, lines of 2 units at 85 and 1 unit at 40 give quantity 3 and value 210,
            // which are written into the order header.
            var qtdeTotal = listaprevenda.Sum(x => x.Quantidade);
            var valorTotal = listaprevenda.Sum(x => x.Valor);

            // The batch reads the sale operation from PARAMETROS and the header data from
            // LOJA_RESERVA. It then draws order numbers from SEQUENCIAIS, stored negated
            // (SEQUENCIA 41 with TAMANHO 4 gives '0042' and @PEDIDO -42), until one is free for
            // the store. Next it inserts the order and its seller, and links the consignment
            // through CODIGO_PEDIDO. A missing sequence raises an error and stops the batch.
            var sql = string.Format(@"
                SET NOCOUNT ON

                -- TRANSFORMAR RESERVA EM PEDIDO SUSPENSO
                DECLARE @NUMERO_RESERVA VARCHAR(8), @TERMINAL VARCHAR(3), @OPERACAO_VENDA VARCHAR(3),
						@CODIGO_LOJA VARCHAR(6), @CODIGO_CLIENTE VARCHAR(14), @VENDEDOR VARCHAR(4),
						@CODIGO_TAB_PRECO VARCHAR(2), @QTDE_TOTAL INT, @VALOR_TOTAL DECIMAL(18, 9), @I INT,
		                @SEQUENCIAL VARCHAR(100), @PEDIDO INT, @CODIGO_BARRA VARCHAR(25)

                -- numero da consignacao que sera transformada
                SET @NUMERO_RESERVA = '{0}'
	
                SET @TERMINAL = '{1}'				

                -- operacao de venda utilizada na venda
                SELECT @OPERACAO_VENDA = VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'PKT_LOJA_OPERACAO'

                SELECT 
	                @CODIGO_LOJA = B.CODIGO_FILIAL, @CODIGO_CLIENTE = A.CODIGO_CLIENTE, 
	                @VENDEDOR = A.VENDEDOR, @CODIGO_TAB_PRECO = A.CODIGO_TAB_PRECO,
	                @QTDE_TOTAL = '{2}', @VALOR_TOTAL = '{3}'
                FROM LOJA_RESERVA A
                JOIN LOJAS_VAREJO B ON B.FILIAL = A.FILIAL
                WHERE NUMERO_RESERVA = @NUMERO_RESERVA

                SET @I = 0
                WHILE (@I = 0)
                BEGIN
	                SELECT @SEQUENCIAL = RIGHT(REPLICATE('0', TAMANHO) + CONVERT(VARCHAR(20), CONVERT(INT, SEQUENCIA) + 1), TAMANHO)
		                FROM SEQUENCIAIS WHERE TABELA_COLUNA = 'LOJA_PEDIDO.PEDIDOPOCKET'

	                IF(@SEQUENCIAL IS NULL)
	                BEGIN
	                RAISERROR('Não foi possível calcular o número do novo pedido de venda. Sequencial não existe.', 16, 1)
		                RETURN
	                END

	                UPDATE SEQUENCIAIS SET SEQUENCIA = @SEQUENCIAL WHERE TABELA_COLUNA = 'LOJA_PEDIDO.PEDIDOPOCKET'

	                SET @PEDIDO = CONVERT(INT, @SEQUENCIAL) * -1

	                IF(NOT EXISTS(SELECT 1 FROM LOJA_PEDIDO WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_LOJA AND PEDIDO = @PEDIDO))
		                SET @I = 1
                END

                IF(@PEDIDO IS NULL)
                BEGIN
	                RAISERROR('Não foi possível calcular o número do novo pedido de venda. Sequencial inválido.', 16, 1)
	                RETURN
                END

                -- INCLUIR PEDIDO PARA A RESERVA
                INSERT INTO LOJA_PEDIDO 
	                (PEDIDO, CODIGO_CLIENTE, CODIGO_FILIAL_ORIGEM, CODIGO_FILIAL_RETIRADA, DATA, TIPO_PEDIDO, LX_STATUS_PEDIDO, TERMINAL, 
	                VENDEDOR, OPERADOR, OPERACAO_VENDA, CODIGO_TAB_PRECO, COD_FORMA_PGTO, USUARIO, DIGITACAO_ENCERRADA, SUSPENSO,
	                QTDE_TOTAL, VALOR_TOTAL, OBS)
                SELECT 
	                PEDIDO					= @PEDIDO,
	                CODIGO_CLIENTE			= @CODIGO_CLIENTE,
	                CODIGO_FILIAL_ORIGEM	= @CODIGO_LOJA,
	                CODIGO_FILIAL_RETIRADA	= @CODIGO_LOJA,
	                DATA					= GETDATE(),
	                TIPO_PEDIDO				= 1,
	                LX_STATUS_PEDIDO		= 4,		
	                TERMINAL				= @TERMINAL,
	                VENDEDOR				= @VENDEDOR,
	                OPERADOR				= @VENDEDOR,
	                OPERACAO_VENDA			= @OPERACAO_VENDA,
	                CODIGO_TAB_PRECO		= @CODIGO_TAB_PRECO,
	                COD_FORMA_PGTO			= '##',
	                USUARIO					= SYSTEM_USER,
	                DIGITACAO_ENCERRADA		= 1,
	                SUSPENSO				= 1,
	                QTDE_TOTAL				= @QTDE_TOTAL,
	                VALOR_TOTAL				= @VALOR_TOTAL,
	                OBS						= 'ORIGEM EM CONSIGNACAO #' + @NUMERO_RESERVA

                -- INCLUIR VENDEDOR DA RESERVA
                IF(NOT EXISTS(SELECT 1 FROM LOJA_PEDIDO_VENDEDOR WHERE PEDIDO = @PEDIDO AND CODIGO_FILIAL_ORIGEM = @CODIGO_LOJA AND VENDEDOR = @VENDEDOR))
                BEGIN
	                INSERT INTO LOJA_PEDIDO_VENDEDOR (CODIGO_FILIAL_ORIGEM, PEDIDO, ID_VENDEDOR, VENDEDOR)
	                SELECT @CODIGO_LOJA, @PEDIDO, 1, @VENDEDOR
                END

                -- ATUALIZA A RESERVA ASSOCIANDO O PEDIDO CRIADO
                UPDATE LR
	                SET LR.CODIGO_PEDIDO = @PEDIDO
                FROM LOJA_RESERVA LR
                WHERE NUMERO_RESERVA = @NUMERO_RESERVA"
                , EscapeSql(consignacao.Codigo), EscapeSql(_manager.Config.Terminal), qtdeTotal, valorTotal.ToSqlString());
            // The per-size insert statements are appended to the same batch so that they share
            // @PEDIDO and @CODIGO_LOJA.
            sql += Environment.NewLine;
            // Numbers order lines consecutively across all items and sizes. For example, item A
            // with sizes 1 and 3 and item B with size 2 give ITEM 1, 2 and 3.
            int i = 0;
            foreach (var item in listaprevenda)
            {
                // Items and sizes with no units produce no order line. An item with units must
                // have Tamanhos, which is iterated without a null check.
                if (item.Quantidade <= 0) continue;
                foreach (var tam in item.Tamanhos)
                {
                    if (tam.Quantidade <= 0) continue;
                    i++;

                    // The barcode is looked up by product, colour and the size position used as
                    // TAMANHO. If no row matches, the SELECT assigns nothing, so @CODIGO_BARRA
                    // keeps the previous line's value, or NULL on the first line. The line price
                    // is item.Preco with two decimals and a dot.
                    sql += Environment.NewLine + string.Format(@"-- PRODUTO = '{0}' COR_PRODUTO = '{1}' TAMANHO = '{2}'
                            SELECT TOP 1 @CODIGO_BARRA = CODIGO_BARRA 
                            FROM PRODUTOS_BARRA 
                            WHERE PRODUTO = '{3}' 
                                AND COR_PRODUTO = '{4}' 
                                AND TAMANHO = '{5}'
                                               
                            INSERT INTO LOJA_PEDIDO_PRODUTO
				                (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, ID_VENDEDOR, CODIGO_BARRA, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO)
				                SELECT 
					                PEDIDO			= @PEDIDO, 
					                CODIGO_FILIAL_ORIGEM	= @CODIGO_LOJA,
					                ITEM			= '{6}',
					                ID_VENDEDOR		= 1,
					                CODIGO_BARRA	= @CODIGO_BARRA,
					                PRODUTO			= '{7}', 
					                COR_PRODUTO		= '{8}', 
					                TAMANHO			= '{9}', 
					                QTDE			= '{10}', 
					                PRECO_LIQUIDO	= '{11}'"
                    , EscapeSql(item.Produto.Codigo), EscapeSql(item.CorProduto.Codigo), tam.Tamanho.Posicao
                    , EscapeSql(item.Produto.Codigo), EscapeSql(item.CorProduto.Codigo), tam.Tamanho.Posicao, i
                    , EscapeSql(item.Produto.Codigo), EscapeSql(item.CorProduto.Codigo), tam.Tamanho.Posicao, tam.Quantidade, item.Preco.ToString("F2", CultureInfo.InvariantCulture))
                    + Environment.NewLine;
                }
            }
            // The last SELECT is the batch's only result, because SET NOCOUNT ON suppresses
            // row-count messages, so SqlQueryUniq reads the new order number.
            sql += Environment.NewLine + "SELECT @PEDIDO";

            var pedidonovo = _manager.SqlQueryUniq(sql);
            
            // Runs only after the batch returns. An error in the batch leaves the consignment
            // open, and this call also updates consignacao itself.
            EncerrarConsignacao(consignacao);            

            return pedidonovo;
        }
      
        /// <summary>
        /// Delegates output-note generation to a stored procedure and returns its single result.
        /// Text arguments are quoted and their quotes doubled. A null carrier becomes an empty
        /// string, a null weight becomes 0 through ToDecimal(0), and an empty freight type is sent
        /// as an unquoted NULL. Filial and serie must be non-null.
        /// </summary>
        public string GerarNotaFiscalSaida(entities.Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete)
        {
            var sql = string.Format(@"
                EXEC LX_GERAR_NFE_CONSIGNACAO 
                        @NUMERO_RESERVA = '{0}',  
                        @FILIAL = '{1}', 
                        @SERIE_NF = '{2}', 
                        @NATUREZA_OPERACAO = '{3}', 
                        @VOLUMES = '{4}',
                        @TRANSPORTADORA = '{5}',
                        @PESO = {6},
                        @TIPO_FRETE = {7}
                ", EscapeSql(consignacao.Codigo), EscapeSql(consignacao.Filial.Nome), EscapeSql(serie.Codigo), EscapeSql(naturezaoperacao.CFOP?.ToString()), volumes, EscapeSql(transportadora?.Nome), peso.ToDecimal(0).ToSqlString(), !string.IsNullOrEmpty(tipofrete) ? "'" + EscapeSql(tipofrete) + "'" : "NULL");
            var nfgerada = _manager.SqlQueryUniq(sql);

            return nfgerada;
        }

        /// <summary>
        /// Same argument handling as GerarNotaFiscalSaida, but calls the procedure for the return
        /// note. It also returns the procedure's single result.
        /// </summary>
        public string GerarNotaFiscalRetorno(entities.Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete)
        {
            var sql = string.Format(@"
                EXEC LX_GERAR_NFE_CONSIGNACAO_RETORNO
                        @NUMERO_RESERVA = '{0}',  
                        @FILIAL = '{1}', 
                        @SERIE_NF = '{2}', 
                        @NATUREZA_OPERACAO = '{3}', 
                        @VOLUMES = '{4}',
                        @TRANSPORTADORA = '{5}',
                        @PESO = {6},
                        @TIPO_FRETE = {7}
                ", EscapeSql(consignacao.Codigo), EscapeSql(consignacao.Filial.Nome), EscapeSql(serie.Codigo), EscapeSql(naturezaoperacao.CFOP?.ToString()), volumes, EscapeSql(transportadora?.Nome), peso.ToDecimal(0).ToSqlString(), !string.IsNullOrEmpty(frete) ? "'" + EscapeSql(frete) + "'" : "NULL");
            var nfgerada = _manager.SqlQueryUniq(sql);

            return nfgerada;
        }

        /// <summary>
        /// Doubles every single quote, so d'agua becomes d''agua inside a SQL literal. A null stays
        /// null, and string.Format renders that as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
        
        /// <summary>
        /// Queues a printout rather than printing. It inserts an unprinted job with a new GUID,
        /// store name, number, current time and the Remessa type code, which GetImpressaoPendente
        /// later picks up. Filial must be set, because its Nome is read without a null check.
        /// </summary>
        public void ImprimirComprovanteRemessa(entities.Consignacao consignacao)
        {
            if(consignacao == null || string.IsNullOrWhiteSpace(consignacao.Codigo))
            {
                throw new Exception("Consignação não informada");
            }

            var data = new DataQuery("FILA_IMPRESSAO_RESERVA");
            data.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid().ToString()));
            data.AddColumnItem(new PairColumnValue("FILIAL", consignacao.Filial.Nome));
            data.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo));
            data.AddColumnItem(new PairColumnValue("DATA", DateTime.Now));
            // The enum's integer value is stored as text, and ConvertDataImpressao turns it back
            // with ToEnum.
            data.AddColumnItem(new PairColumnValue("TIPO", ((int)TipoImpressaoConsignacao.Remessa).ToString()));
            data.AddColumnItem(new PairColumnValue("IMPRESSO", "0"));
            _manager.SqlExecute(data.InsertString());
        }

        /// <summary>
        /// Same as ImprimirComprovanteRemessa, but queues the job with the Retorno type.
        /// </summary>
        public void ImprimirComprovanteRetorno(entities.Consignacao consignacao)
        {
            if (consignacao == null || string.IsNullOrWhiteSpace(consignacao.Codigo))
            {
                throw new Exception("Consignação não informada");
            }

            var data = new DataQuery("FILA_IMPRESSAO_RESERVA");
            data.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid().ToString()));
            data.AddColumnItem(new PairColumnValue("FILIAL", consignacao.Filial.Nome));
            data.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo));
            data.AddColumnItem(new PairColumnValue("DATA", DateTime.Now));
            data.AddColumnItem(new PairColumnValue("TIPO", ((int)TipoImpressaoConsignacao.Retorno).ToString()));
            data.AddColumnItem(new PairColumnValue("IMPRESSO", "0"));
            _manager.SqlExecute(data.InsertString());
        }

        /// <summary>
        /// Lists unprinted jobs of this store, oldest first, optionally limited to terminals. Text
        /// without any quote is wrapped whole: "001" becomes '001', but "001,002" becomes the
        /// single value '001,002'. Several terminals must therefore be passed already quoted, as
        /// '001','002'. Blank input adds no terminal filter.
        /// </summary>
        public List<jalriren.entities.ImpressaoConsignacao> GetImpressaoPendente(string terminais)
        {
            if (!string.IsNullOrWhiteSpace(terminais) && !terminais.Contains("'"))
                terminais = "'" + terminais + "'";

            // The inner join on LOJA_VENDEDORES means a job whose consignment has no matching
            // seller never appears, and so is never marked as printed.
            var sql = @"
                        SELECT 
	                        A.ID, B.NUMERO_RESERVA,
	                        B.CODIGO_CLIENTE, C.CLIENTE_VAREJO,
	                        B.VENDEDOR, D.NOME_VENDEDOR,
	                        B.RESPONSAVEL,
                            B.TERMINAL,
	                        B.EMISSAO,
	                        B.PREVISAO_RETORNO,
	                        A.TIPO,
	                        A.DATA
                        FROM FILA_IMPRESSAO_RESERVA A (NOLOCK)
                        JOIN LOJA_RESERVA B (NOLOCK) ON B.NUMERO_RESERVA = A.NUMERO_RESERVA AND B.FILIAL = A.FILIAL
                        JOIN CLIENTES_VAREJO C (NOLOCK) ON C.CODIGO_CLIENTE = B.CODIGO_CLIENTE
                        JOIN LOJA_VENDEDORES D (NOLOCK) ON D.VENDEDOR = B.VENDEDOR
                        WHERE B.FILIAL = '" + _manager.Config.NomeLoja + @"'
                        AND IMPRESSO = 0
                        " + (string.IsNullOrWhiteSpace(terminais) ? "" : " and B.TERMINAL IN (" + terminais + ") ") + @"
                        ORDER BY A.DATA
                        ";

            var data = _manager.SqlQuery(sql);
            var lista = ConvertDataImpressao(data);

            return lista;
        }

        /// <summary>
        /// Builds one print job per row. The header takes client and store from lookups, with the
        /// store always being the current one rather than a value from the row. The seller comes
        /// straight from the row. Each job then costs one more query for its lines.
        /// </summary>
        private List<jalriren.entities.ImpressaoConsignacao> ConvertDataImpressao(TableControl data)
        {
            List<jalriren.entities.ImpressaoConsignacao> lista = new List<jalriren.entities.ImpressaoConsignacao>();
            foreach (var row in data.DataTable.Select().ToList())
            {
                var item = new jalriren.entities.ImpressaoConsignacao();
                item.ID = row["ID"].ToString().TrimEnd().ToGuid();
                item.TipoImpressao = row["TIPO"].ToEnum<TipoImpressaoConsignacao>();
                item.Consignacao = new jalriren.entities.Consignacao()
                {
                    Codigo = row["NUMERO_RESERVA"].ToString().TrimEnd(),
                    Cliente = new Cliente().Get(row["CODIGO_CLIENTE"].ToString().TrimEnd()),
                    Filial = new Filial().Get(_manager.Config.CodLoja),
                    Responsavel = row["RESPONSAVEL"].ToString().TrimEnd(),
                    Emissao = row["EMISSAO"].ToDateTime(),
                    Retorno = row["PREVISAO_RETORNO"].ToDateTime(),
                    Terminal = row["TERMINAL"].ToString(),
                    Vendedor = new entities.Vendedor()
                    {
                        Codigo = row["VENDEDOR"].ToString().TrimEnd(),
                        Nome = row["NOME_VENDEDOR"].ToString().TrimEnd()
                    }
                };
                // The lines are loaded by the consignment number held in this row.
                item.Itens = GetItensImpressao(item.Consignacao.Codigo);
                lista.Add(item);
            }
            return lista;
        }

        /// <summary>
        /// Turns the 48 size columns into one row per size. The UNION ALL lists each grade's slots
        /// up to NUMERO_TAMANHOS, shows a blank size name as '---', and the CASE picks EN{ORDEM}
        /// for the slot. For example, a grade with 3 sizes and EN2 = 2 yields a single row for slot
        /// 2 with QUANTIDADE 2. The outer filter drops sizes with no units, and the rows are
        /// ordered by product.
        /// </summary>
        private List<jalriren.entities.ItensImpressaoConsignacao> GetItensImpressao(string codigo)
        {
            var sql = string.Format(@"
                        SELECT * FROM
                        (
	                        SELECT 
		                        B.PRODUTO, C.DESC_PRODUTO, B.COR_PRODUTO, D.DESC_COR_PRODUTO, E.TAMANHO, 
		                        QUANTIDADE = CASE WHEN E.ORDEM = 1 THEN B.EN1 WHEN E.ORDEM = 2 THEN B.EN2 WHEN E.ORDEM = 3 THEN B.EN3 WHEN E.ORDEM = 4 THEN B.EN4 WHEN E.ORDEM = 5 THEN B.EN5 WHEN E.ORDEM = 6 THEN B.EN6 WHEN E.ORDEM = 7 THEN B.EN7 WHEN E.ORDEM = 8 THEN B.EN8 WHEN E.ORDEM = 9 THEN B.EN9 WHEN E.ORDEM = 10 THEN B.EN10 WHEN E.ORDEM = 11 THEN B.EN11 WHEN E.ORDEM = 12 THEN B.EN12 WHEN E.ORDEM = 13 THEN B.EN13 WHEN E.ORDEM = 14 THEN B.EN14 WHEN E.ORDEM = 15 THEN B.EN15 WHEN E.ORDEM = 16 THEN B.EN16 WHEN E.ORDEM = 17 THEN B.EN17 WHEN E.ORDEM = 18 THEN B.EN18 WHEN E.ORDEM = 19 THEN B.EN19 WHEN E.ORDEM = 20 THEN B.EN20 WHEN E.ORDEM = 21 THEN B.EN21 WHEN E.ORDEM = 22 THEN B.EN22 WHEN E.ORDEM = 23 THEN B.EN23 WHEN E.ORDEM = 24 THEN B.EN24 WHEN E.ORDEM = 25 THEN B.EN25 WHEN E.ORDEM = 26 THEN B.EN26 WHEN E.ORDEM = 27 THEN B.EN27 WHEN E.ORDEM = 28 THEN B.EN28 WHEN E.ORDEM = 29 THEN B.EN29 WHEN E.ORDEM = 30 THEN B.EN30 WHEN E.ORDEM = 31 THEN B.EN31 WHEN E.ORDEM = 32 THEN B.EN32 WHEN E.ORDEM = 33 THEN B.EN33 WHEN E.ORDEM = 34 THEN B.EN34 WHEN E.ORDEM = 35 THEN B.EN35 WHEN E.ORDEM = 36 THEN B.EN36 WHEN E.ORDEM = 37 THEN B.EN37 WHEN E.ORDEM = 38 THEN B.EN38 WHEN E.ORDEM = 39 THEN B.EN39 WHEN E.ORDEM = 40 THEN B.EN40 WHEN E.ORDEM = 41 THEN B.EN41 WHEN E.ORDEM = 42 THEN B.EN42 WHEN E.ORDEM = 43 THEN B.EN43 WHEN E.ORDEM = 44 THEN B.EN44 WHEN E.ORDEM = 45 THEN B.EN45 WHEN E.ORDEM = 46 THEN B.EN46 WHEN E.ORDEM = 47 THEN B.EN47 WHEN E.ORDEM = 48 THEN B.EN48 END
	                        FROM LOJA_RESERVA_PRODUTO B  (NOLOCK)
	                        JOIN PRODUTOS C (NOLOCK) ON C.PRODUTO = B.PRODUTO
	                        JOIN PRODUTO_CORES D (NOLOCK) ON D.PRODUTO = B.PRODUTO AND D.COR_PRODUTO = B.COR_PRODUTO
	                        JOIN (SELECT GRADE, CASE ISNULL(TAMANHO_1, '') WHEN '' THEN '---' ELSE TAMANHO_1 END AS TAMANHO, 1 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 1 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_2, '') WHEN '' THEN '---' ELSE TAMANHO_2 END AS TAMANHO, 2 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 2 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_3, '') WHEN '' THEN '---' ELSE TAMANHO_3 END AS TAMANHO, 3 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 3 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_4, '') WHEN '' THEN '---' ELSE TAMANHO_4 END AS TAMANHO, 4 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 4 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_5, '') WHEN '' THEN '---' ELSE TAMANHO_5 END AS TAMANHO, 5 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 5 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_6, '') WHEN '' THEN '---' ELSE TAMANHO_6 END AS TAMANHO, 6 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 6 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_7, '') WHEN '' THEN '---' ELSE TAMANHO_7 END AS TAMANHO, 7 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 7 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_8, '') WHEN '' THEN '---' ELSE TAMANHO_8 END AS TAMANHO, 8 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 8 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_9, '') WHEN '' THEN '---' ELSE TAMANHO_9 END AS TAMANHO, 9 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 9 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_10, '') WHEN '' THEN '---' ELSE TAMANHO_10 END AS TAMANHO, 10 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 10 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_11, '') WHEN '' THEN '---' ELSE TAMANHO_11 END AS TAMANHO, 11 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 11 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_12, '') WHEN '' THEN '---' ELSE TAMANHO_12 END AS TAMANHO, 12 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 12 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_13, '') WHEN '' THEN '---' ELSE TAMANHO_13 END AS TAMANHO, 13 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 13 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_14, '') WHEN '' THEN '---' ELSE TAMANHO_14 END AS TAMANHO, 14 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 14 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_15, '') WHEN '' THEN '---' ELSE TAMANHO_15 END AS TAMANHO, 15 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 15 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_16, '') WHEN '' THEN '---' ELSE TAMANHO_16 END AS TAMANHO, 16 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 16 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_17, '') WHEN '' THEN '---' ELSE TAMANHO_17 END AS TAMANHO, 17 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 17 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_18, '') WHEN '' THEN '---' ELSE TAMANHO_18 END AS TAMANHO, 18 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 18 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_19, '') WHEN '' THEN '---' ELSE TAMANHO_19 END AS TAMANHO, 19 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 19 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_20, '') WHEN '' THEN '---' ELSE TAMANHO_20 END AS TAMANHO, 20 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 20 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_21, '') WHEN '' THEN '---' ELSE TAMANHO_21 END AS TAMANHO, 21 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 21 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_22, '') WHEN '' THEN '---' ELSE TAMANHO_22 END AS TAMANHO, 22 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 22 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_23, '') WHEN '' THEN '---' ELSE TAMANHO_23 END AS TAMANHO, 23 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 23 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_24, '') WHEN '' THEN '---' ELSE TAMANHO_24 END AS TAMANHO, 24 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 24 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_25, '') WHEN '' THEN '---' ELSE TAMANHO_25 END AS TAMANHO, 25 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 25 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_26, '') WHEN '' THEN '---' ELSE TAMANHO_26 END AS TAMANHO, 26 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 26 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_27, '') WHEN '' THEN '---' ELSE TAMANHO_27 END AS TAMANHO, 27 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 27 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_28, '') WHEN '' THEN '---' ELSE TAMANHO_28 END AS TAMANHO, 28 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 28 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_29, '') WHEN '' THEN '---' ELSE TAMANHO_29 END AS TAMANHO, 29 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 29 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_30, '') WHEN '' THEN '---' ELSE TAMANHO_30 END AS TAMANHO, 30 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 30 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_31, '') WHEN '' THEN '---' ELSE TAMANHO_31 END AS TAMANHO, 31 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 31 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_32, '') WHEN '' THEN '---' ELSE TAMANHO_32 END AS TAMANHO, 32 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 32 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_33, '') WHEN '' THEN '---' ELSE TAMANHO_33 END AS TAMANHO, 33 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 33 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_34, '') WHEN '' THEN '---' ELSE TAMANHO_34 END AS TAMANHO, 34 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 34 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_35, '') WHEN '' THEN '---' ELSE TAMANHO_35 END AS TAMANHO, 35 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 35 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_36, '') WHEN '' THEN '---' ELSE TAMANHO_36 END AS TAMANHO, 36 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 36 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_37, '') WHEN '' THEN '---' ELSE TAMANHO_37 END AS TAMANHO, 37 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 37 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_38, '') WHEN '' THEN '---' ELSE TAMANHO_38 END AS TAMANHO, 38 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 38 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_39, '') WHEN '' THEN '---' ELSE TAMANHO_39 END AS TAMANHO, 39 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 39 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_40, '') WHEN '' THEN '---' ELSE TAMANHO_40 END AS TAMANHO, 40 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 40 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_41, '') WHEN '' THEN '---' ELSE TAMANHO_41 END AS TAMANHO, 41 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 41 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_42, '') WHEN '' THEN '---' ELSE TAMANHO_42 END AS TAMANHO, 42 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 42 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_43, '') WHEN '' THEN '---' ELSE TAMANHO_43 END AS TAMANHO, 43 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 43 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_44, '') WHEN '' THEN '---' ELSE TAMANHO_44 END AS TAMANHO, 44 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 44 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_45, '') WHEN '' THEN '---' ELSE TAMANHO_45 END AS TAMANHO, 45 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 45 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_46, '') WHEN '' THEN '---' ELSE TAMANHO_46 END AS TAMANHO, 46 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 46 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_47, '') WHEN '' THEN '---' ELSE TAMANHO_47 END AS TAMANHO, 47 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 47 UNION ALL SELECT GRADE, CASE ISNULL(TAMANHO_48, '') WHEN '' THEN '---' ELSE TAMANHO_48 END AS TAMANHO, 48 AS ORDEM FROM PRODUTOS_TAMANHOS WHERE NUMERO_TAMANHOS >= 48
	                        ) E ON E.GRADE = C.GRADE
	                        WHERE B.NUMERO_RESERVA = '{0}' AND B.FILIAL = '{1}'
                        ) A WHERE QUANTIDADE > 0
                        ORDER BY PRODUTO
                        ", codigo, _manager.Config.NomeLoja);

            var data = _manager.SqlQuery(sql);
            var lista = ConvertItensImpressao(data);

            return lista;
        }

        /// <summary>
        /// One printable line per product, colour and size, carrying the names and the quantity.
        /// Quantity text that does not convert becomes 0.
        /// </summary>
        private List<jalriren.entities.ItensImpressaoConsignacao> ConvertItensImpressao(TableControl data)
        {
            List<jalriren.entities.ItensImpressaoConsignacao> lista = new List<jalriren.entities.ItensImpressaoConsignacao>();
            foreach (var row in data.DataTable.Select().ToList())
            {
                var item = new jalriren.entities.ItensImpressaoConsignacao();
                item.Produto = new entities.Produto
                {
                    Codigo = row["PRODUTO"].ToString().TrimEnd(),
                    Nome = row["DESC_PRODUTO"].ToString().TrimEnd()
                };
                item.CorProduto = new entities.CorProduto
                {
                    Codigo = row["COR_PRODUTO"].ToString().TrimEnd(),
                    Nome = row["DESC_COR_PRODUTO"].ToString().TrimEnd()
                };
                item.Tamanho = new entities.TamanhoConsignacao
                {
                    Tamanho = new entities.Tamanho { Nome = row["TAMANHO"].ToString().TrimEnd() },
                    Quantidade = row["QUANTIDADE"].ToString().TrimEnd().ToInt32(0),
                };
                lista.Add(item);
            }
            return lista;
        }

        /// <summary>
        /// Marks one queued job as printed by its ID, so GetImpressaoPendente stops returning it.
        /// </summary>
        public void UpdateImpresso(Guid id)
        {
            var sql = string.Format("UPDATE FILA_IMPRESSAO_RESERVA SET IMPRESSO = 1 WHERE ID = '{0}'", id.ToString());
            _manager.SqlExecute(sql);
        }
    }
}
