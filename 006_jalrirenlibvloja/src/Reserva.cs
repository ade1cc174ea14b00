/*
 * Reads and writes store reservations in a SQL database by building SQL text and running it
 * through the shared _manager, which also supplies the store codes, the terminal and the logged-in
 * user. Reads filter on the store code Config.CodLoja, except GetItens, which matches the table's
 * FILIAL column against Config.NomeLoja; every write also keys on NomeLoja. Query results come
 * back as TableControl rows and private Convert* methods map them into entities. Get loads a
 * header and then its lines through GetItens. AddItem edits the line list in memory from a scanned
 * barcode, and SaveReserva later persists it by updating and inserting when no row changed.
 * SaveEvent and EncerrarReserva append text blocks to the OBS column, and ConverterReserva closes
 * a reservation and then runs one T-SQL batch that copies it into a suspended sales order.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;

namespace jalriren.libvloja
{
    /// <summary>
    /// Holds no state of its own besides the manager, so one instance can serve several calls in a
    /// row; each method builds its SQL from scratch.
    /// </summary>
    public class Reserva : IReserva
    {
        /// <summary>
        /// Source of Config (CodLoja, NomeLoja, Terminal), of Context for the user name and of the
        /// SqlQuery, SqlQueryUniq and SqlExecute calls that every method goes through.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Builds its own Manager from System.Web.HttpContext.Current. Outside an HTTP request that
        /// property is null, and null is what Manager receives.
        /// </summary>
        public Reserva()
        {
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Takes a caller-supplied manager, so several data classes can share one configuration and
        /// context.
        /// </summary>
        public Reserva(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Base list query for GetReserva. Every join is an inner join, so a reservation lacking a
        /// matching branch, client, store or reservation type row is left out. Only the configured
        /// store code and types flagged INDICA_TIPO_RESERVA = 1 are returned. The aliases
        /// CODIGO_LOJA, CNPJ_FILIAL and CPF_CLIENTE are the names GetReserva's filter clauses refer
        /// to.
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
                            A.QTDE_TOTAL, A.VALOR_TOTAL, A.OBS
                        FROM LOJA_RESERVA A
                        JOIN FILIAIS B ON B.FILIAL = A.FILIAL
                        JOIN CLIENTES_VAREJO C ON C.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                        JOIN LOJAS_VAREJO D ON D.FILIAL = A.FILIAL
                        JOIN LOJA_RESERVA_TIPO T ON T.CODIGO_RESERVA = A.CODIGO_RESERVA
                        WHERE D.CODIGO_FILIAL = '{0}' AND INDICA_TIPO_RESERVA = 1
                        ", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Each non-empty argument appends one " and ..." clause to filter. Because the clauses use
        /// the aliased column names, the base query is wrapped as the derived table sw rather than
        /// extended. A status of 0, or any value outside 1 to 5, adds no clause. With no arguments
        /// at all the unwrapped QueryAll runs.
        /// </summary>
        public List<entities.Reserva> GetReserva(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status)
        {
            string query = QueryAll;
            string filter = String.Empty;

            // Concatenates reservation number, branch CNPJ, client CPF and email into one string
            // matched against a single LIKE pattern, so one search box can hit any of them. Each
            // nullable column is wrapped in coalesce because in SQL Server adding a NULL to a
            // string yields NULL and the row would never match. The pattern text is whatever
            // ToSqlSearchKey returns.
            if (!String.IsNullOrWhiteSpace(chaves))
                filter += String.Format(" and numero_reserva + coalesce(cnpj_filial, '') + coalesce(cpf_cliente, '') + coalesce(email, '') like '{0}'", chaves.ToSqlSearchKey());

            // Prefix match on the reservation number: codigo "0001" matches "000123". Doubling the
            // single quotes keeps a quote typed by the user inside the SQL literal.
            if (!String.IsNullOrWhiteSpace(codigo))
                filter += String.Format(" and numero_reserva like '{0}%'", codigo.Replace("'", "''"));

            // Same single-pattern idea as the key search, over client CPF, client name and email.
            if (!String.IsNullOrWhiteSpace(cliente))
                filter += String.Format(" and coalesce(cpf_cliente, '') + coalesce(cliente_varejo, '') + coalesce(email, '') like '{0}'", cliente.ToSqlSearchKey());

            // Dates go out as yyyyMMdd strings, a form SQL Server reads the same way whatever its
            // language setting is.
            if (emissaoDe.HasValue)
                filter += String.Format(" and emissao >= '{0}'", emissaoDe.Value.ToString("yyyyMMdd"));

            if (emissaoAte.HasValue)
                filter += String.Format(" and emissao <= '{0}'", emissaoAte.Value.ToString("yyyyMMdd"));

            // F2 with the invariant culture always gives a dot decimal separator and two places:
            // 1234.5 becomes "1234.50". The value is quoted and left for the server to convert.
            if (valorTotalDe.HasValue)
                filter += String.Format(" and valor_total >= '{0}'", valorTotalDe.Value.ToString("F2", CultureInfo.InvariantCulture));

            if (valorTotalAte.HasValue)
                filter += String.Format(" and valor_total <= '{0}'", valorTotalAte.Value.ToString("F2", CultureInfo.InvariantCulture));

            // Open reservations (ENCERRAMENTO null) are bucketed by days from today until
            // PREVISAO_RETORNO: 1 is 7 or more, 2 is 3 to 6, 3 is 0 to 2, 4 is overdue. A return
            // due in 5 days lands in status 2. Status 5 selects closed ones. An open reservation
            // with a null return date falls in no bucket, because comparisons with NULL are never
            // true.
            if (status > 0)
            {
                // ABERTAS, 7 dias ou mais
                if (status == 1)
                {
                    filter += " and (encerramento is null and previsao_retorno - cast(getdate() as date) >= 7)";
                }

                // ABERTAS, entre 3 e 6 dias
                if (status == 2)
                {
                    filter += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 3 and 6)";
                }

                // ABERTAS, entre 0 e 2 dias
                if (status == 3)
                {
                    filter += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 0 and 2)";
                }

                // ABERTAS, dias negativos
                if (status == 4)
                {
                    filter += " and (encerramento is null and previsao_retorno - cast(getdate() as date) < 0)";
                }

                // ENCERRADAS
                if (status == 5)
                {
                    filter += " and encerramento is not null";
                }
            }

            // Substring(5) drops the leading " and " of the first clause: " and encerramento is
            // not null" becomes "encerramento is not null", and any later clauses keep their own "
            // and ".
            if (!String.IsNullOrWhiteSpace(filter))
                query = String.Format("select * from ({0}) as sw where {1}", query, filter.Substring(5));

            // Rows come back with the QueryAll column set and are mapped by ConvertDataList.
            var data = _manager.SqlQuery(query);
            return ConvertDataList(data);
        }

        /// <summary>
        /// Builds list-view entities only: Filial and Cliente carry just NomeCompleto, and Itens,
        /// TabelaPreco and TipoReserva are left unset. Use Get when a complete reservation is
        /// needed. Values are read as strings and converted by the ToDateTime, ToInt32 and
        /// ToDecimal helpers.
        /// </summary>
        private List<entities.Reserva> ConvertDataList(TableControl data)
        {
            var returnData = (from item in data.DataTable.Select().ToList()
                              select new entities.Reserva
                              {
                                  // TrimEnd strips trailing spaces from character columns, while
                                  // OBS below is trimmed on both ends.
                                  Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                                  Filial = new entities.Filial { NomeCompleto = item["FILIAL"].ToString().TrimEnd() },
                                  Cliente = new entities.Cliente { NomeCompleto = item["CLIENTE_VAREJO"].ToString().TrimEnd()},
                                  Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                                  Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                                  Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                                  QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(),
                                  ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(),
                                  Observacao = item["OBS"].ToString().Trim(),
                              }).ToList();

            return returnData;
        }

        /// <summary>
        /// Adds one unit of the scanned barcode's size to the line for that product and color,
        /// creating the line and its size grid on first use. The returned list is the one to keep:
        /// when reserva.Itens is null, a new list is built and returned but never assigned back to
        /// reserva. Nothing is written to the database here.
        /// </summary>
        public List<entities.ReservaItem> AddItem(entities.Reserva reserva, string codigoProduto)
        {
            // The quote-doubled code is used both for the lookup and in the error messages below.
            codigoProduto = codigoProduto.Trim().Replace("'", "''");

            List<entities.ReservaItem> itens = reserva.Itens;

            // The same Produto instance is reused further down to read the product's grade.
            var prod = new Produto();
            var codbar = prod.GetCodigoBarra(codigoProduto);
            // The barcode checks run before the price-table check, so an unknown or inactive
            // barcode is reported first.
            if (codbar == null)
            {
                throw new Exception(String.Format("Código de barras {0} não encontrado.", codigoProduto));
            }
            else if (!codbar.Ativo)
            {
                throw new Exception(String.Format("Código de barras {0} está inativo. Não poderá ser utilizado para adicionar o item.", codigoProduto));
            }

            if (itens == null)
            {
                itens = new List<entities.ReservaItem>();
            }

            // The ?. covers a null TabelaPreco as well as a blank code; both stop the call before
            // any line is touched.
            if (string.IsNullOrWhiteSpace(reserva.TabelaPreco?.Codigo))
            {
                throw new Exception("Tabela de preço não foi definida. Selecione a tabela de preço e tente novamente.");
            }

            // Lines are keyed by product code plus color code, so scanning another size of the
            // same product and color adds to the existing line instead of creating a new one.
            var existeItem = itens.FirstOrDefault(a => a.Produto.Codigo == codbar.Produto.Codigo && a.CorProduto.Codigo == codbar.CorProduto.Codigo);

            if (existeItem == null)
            {
                existeItem = new ReservaItem();
                existeItem.Produto = codbar.Produto;
                existeItem.CorProduto = codbar.CorProduto;
                
                // The price is read only when a line is created, so later scans reuse the stored
                // Preco. A missing or zero price throws before itens.Add, which leaves the list
                // unchanged.
                var preco = new Preco().Get(reserva.TabelaPreco.Codigo, codbar.Produto.Codigo);
                if(preco == null || preco.Preco1 == decimal.Zero)
                {
                    throw new Exception("Produto sem preço definido na tabela de preço selecionada. Selecione uma outra tabela de preço e tente novamente.");
                }
                existeItem.Preco = preco.Preco1;
                existeItem.Quantidade = 0;
                existeItem.Valor = decimal.Zero;

                itens.Add(existeItem);
            }

            // A new line gets one zero-quantity entry per size of the product's grade. Lines
            // loaded through GetItens already have Tamanhos and skip this step.
            if(existeItem.Tamanhos == null)
            {
                existeItem.Tamanhos = new List<TamanhoReserva>();
                var codGrade = prod.Get(codbar.Produto?.Codigo).Grade?.Codigo;
                var grade = new Grade().Get(codGrade);
                foreach (var tam in grade)
                    existeItem.Tamanhos.Add(new TamanhoReserva() { Tamanho = tam, Quantidade = 0 });
            }

            // Sizes are matched by Posicao. If the barcode's position is not in the grid, nothing
            // is counted and the list is returned as it is, including a newly added line with
            // quantity 0.
            var tamanho = existeItem.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == codbar.Tamanho.Posicao);

            if (tamanho != null)
            {
                // Line totals are recomputed from the whole grid. With Preco 50 and sizes at 1 and
                // 2 after this increment, Quantidade becomes 3 and Valor 150.
                tamanho.Quantidade++;
                existeItem.Quantidade = existeItem.Tamanhos.Sum(a => a.Quantidade);
                existeItem.Valor = existeItem.Preco * existeItem.Quantidade;
            }

            return itens;
        }

        /// <summary>
        /// Returns only types flagged INDICA_TIPO_RESERVA = 1, the same flag QueryAll filters on,
        /// so every type offered here can appear in the list query.
        /// </summary>
        public List<TipoReserva> GetAllTiposReserva()
        {
            var query = @"SELECT CODIGO_RESERVA, TIPO_RESERVA FROM LOJA_RESERVA_TIPO WHERE INDICA_TIPO_RESERVA = 1";

            var data = _manager.SqlQuery(query);

            return ConvertDataTipoReserva(data);
        }

        private List<TipoReserva> ConvertDataTipoReserva(TableControl data)
        {
            var returnData = (from item in data.DataTable.Select().ToList()
                              select new TipoReserva
                              {
                                  Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(),
                                  Nome = item["TIPO_RESERVA"].ToString().TrimEnd(),
                              }).ToList();

            return returnData;
        }

        /// <summary>
        /// Saves the header and then each line. Each is saved by an UPDATE keyed on its identifying
        /// columns, followed by an INSERT when no row was changed. A blank Codigo first receives a
        /// new number from SEQUENCIAIS. reserva.Itens must be non-null, because the first foreach
        /// iterates it directly, and TabelaPreco must be non-null for CODIGO_TAB_PRECO. The same,
        /// now numbered, instance is returned.
        /// </summary>
        public entities.Reserva SaveReserva(entities.Reserva reserva)
        {
            var dataQuery = new DataQuery("LOJA_RESERVA");

            int updatePedido = 0;

            // The loop takes the next sequence value, stores it back and tries again when that
            // number already exists for this store. Each pass consumes one value. SEQUENCIA 41
            // with TAMANHO 6 yields "000042".
            if (String.IsNullOrWhiteSpace(reserva.Codigo))
            {
                while (true)
                {
                    // proximo numero da reserva
                    string sqlNumero = @"SELECT 
                                        RIGHT(REPLICATE('0', TAMANHO) + 
                                        CONVERT(VARCHAR(20), CONVERT(INT, SEQUENCIA) + 1), TAMANHO) 
                                        AS SEQUENCIAL 
                                    FROM SEQUENCIAIS 
                                    WHERE TABELA_COLUNA = 'LOJA_RESERVA.NUMERO_RESERVA'";

                    // The number is assigned to reserva.Codigo before the null check, so the
                    // entity already holds it when the exception is thrown.
                    reserva.Codigo = _manager.SqlQueryUniq(sqlNumero);
                    if (reserva.Codigo == null)
                        throw new DataAccessLayerException("Erro ao Selecionar número de reserva. Verificar se existe sequencial para reserva");

                    // Writes the padded number back as the new SEQUENCIA, so the next call
                    // increments from it.
                    string sqlSeq = "UPDATE SEQUENCIAIS SET SEQUENCIA = '" + reserva.Codigo.Trim() + "' WHERE TABELA_COLUNA = 'LOJA_RESERVA.NUMERO_RESERVA'";
                    _manager.SqlExecute(sqlSeq);

                    // verificar se já existe esta reserva
                    string sqlNumeroExt = "SELECT 1 FROM LOJA_RESERVA WHERE FILIAL = '" + _manager.Config.NomeLoja + "' AND NUMERO_RESERVA = '" + reserva.Codigo + "'";
                    var tabNumeroExt = _manager.SqlQuery(sqlNumeroExt);
                    if (tabNumeroExt.RecCount == 0)
                    {
                        // o número de reserva único foi selecionado
                        break;
                    }
                }
            }

            // Line quantity and value are recomputed from the size grid rather than trusted from
            // the caller. A line with no Tamanhos gets quantity 0 and value 0.
            foreach (var item in reserva.Itens)
            {
                item.Quantidade = item.Tamanhos?.Sum(a => a.Quantidade) ?? 0;
                item.Valor = item.Preco * item.Quantidade;
            }

            // Header totals are the sums of the lines just recomputed, so QTDE_TOTAL and
            // VALOR_TOTAL always match the saved lines.
            reserva.QuantidadeTotal = reserva.Itens?.Sum(a => a.Quantidade) ?? 0;
            reserva.ValorTotal = reserva.Itens?.Sum(a => a.Valor) ?? 0;

            // The seller code comes from the logged-in user name. If no seller is found, VENDEDOR
            // is written as null.
            string vendedor = new Vendedor().Get(_manager.Context.User.Identity.Name)?.Codigo;
            dataQuery.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja));
            dataQuery.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", reserva.Codigo));
            dataQuery.AddColumnItem(new PairColumnValue("CODIGO_RESERVA", reserva.TipoReserva?.Codigo));
            dataQuery.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", reserva.Cliente?.Codigo));
            dataQuery.AddColumnItem(new PairColumnValue("VENDEDOR", vendedor));
            // Dates are stored as yyyyMMdd strings. A missing return or closing date is written as
            // an explicit null, so an update clears any old value.
            dataQuery.AddColumnItem(new PairColumnValue("EMISSAO", reserva.Emissao.ToString("yyyyMMdd")));
            if (reserva.Retorno.HasValue)
                dataQuery.AddColumnItem(new PairColumnValue("PREVISAO_RETORNO", reserva.Retorno.Value.ToString("yyyyMMdd")));
            else
                dataQuery.AddColumnItem(new PairColumnValue("PREVISAO_RETORNO", (object)null));

            if (reserva.Encerramento.HasValue)
                dataQuery.AddColumnItem(new PairColumnValue("ENCERRAMENTO", reserva.Encerramento.Value.ToString("yyyyMMdd")));
            else
                dataQuery.AddColumnItem(new PairColumnValue("ENCERRAMENTO", (object)null));

            dataQuery.AddColumnItem(new PairColumnValue("QTDE_TOTAL", reserva.QuantidadeTotal));
            dataQuery.AddColumnItem(new PairColumnValue("VALOR_TOTAL", reserva.ValorTotal));
            dataQuery.AddColumnItem(new PairColumnValue("OBS", reserva.Observacao ?? ""));
            // FATOR_PRECO is always written as 0.
            dataQuery.AddColumnItem(new PairColumnValue("FATOR_PRECO", 0));
            dataQuery.AddColumnItem(new PairColumnValue("CODIGO_TAB_PRECO", reserva.TabelaPreco.Codigo));
            // The same DataQuery produces both statements. The UPDATE targets this number in this
            // store, and a result of zero or less makes it issue the INSERT with the same column
            // list.
            dataQuery.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", reserva.Codigo.ToString()), Conditional.Equal, Logical.And);
            dataQuery.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            updatePedido = _manager.SqlExecute(dataQuery.UpdateString());

            if (updatePedido <= 0)
                _manager.SqlExecute(dataQuery.InsertString());

            // Only lines present in reserva.Itens are written. Rows already stored for other
            // product and color pairs of this reservation are left as they are.
            foreach (var item in reserva.Itens)
            {
                // incluir itens
                dataQuery = new DataQuery("LOJA_RESERVA_PRODUTO");
                dataQuery.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", reserva.Codigo));
                dataQuery.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja));
                dataQuery.AddColumnItem(new PairColumnValue("PRODUTO", item.Produto?.Codigo));
                dataQuery.AddColumnItem(new PairColumnValue("COR_PRODUTO", item.CorProduto?.Codigo));
                dataQuery.AddColumnItem(new PairColumnValue("PRECO1", item.Preco));
                dataQuery.AddColumnItem(new PairColumnValue("QTDE_SAIDA", item.Quantidade));
                dataQuery.AddColumnItem(new PairColumnValue("VALOR", item.Valor));

                if (item.Tamanhos != null)
                {
                    // Each size quantity goes to the column named EN plus its position: Posicao 3
                    // is written to EN3. GetItens reads these same columns back.
                    foreach (var tam in item.Tamanhos)
                        dataQuery.AddColumnItem(new PairColumnValue("EN" + tam.Tamanho.Posicao.ToString().Trim(), tam.Quantidade));
                }

                // Line rows are keyed by reservation number, store, product and color, matching
                // the grouping used by AddItem.
                dataQuery.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", reserva.Codigo.ToString()), Conditional.Equal, Logical.And);
                dataQuery.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal, Logical.And);
                dataQuery.AddWhereItem(new PairColumnValue("PRODUTO", item.Produto?.Codigo), Conditional.Equal, Logical.And);
                dataQuery.AddWhereItem(new PairColumnValue("COR_PRODUTO", item.CorProduto?.Codigo), Conditional.Equal);
                updatePedido = _manager.SqlExecute(dataQuery.UpdateString());

                if (updatePedido <= 0)
                    _manager.SqlExecute(dataQuery.InsertString());
            }

            return reserva;
        }

        /// <summary>
        /// Loads one reservation of the configured store code by number and returns null when
        /// nothing matches. Because of the inner join with LOJA_RESERVA_TYPE, a reservation without
        /// a type row also yields null. Lines are loaded only when a header was found.
        /// </summary>
        public entities.Reserva Get(string codigo)
        {
            codigo = codigo.Trim().Replace("'", "''");
            string query = string.Format(@"
                            SELECT A.NUMERO_RESERVA, 
                                D.CODIGO_FILIAL AS CODIGO_LOJA, D.FILIAL, B.CGC_CPF AS CNPJ_FILIAL,
                                C.CODIGO_CLIENTE, C.CLIENTE_VAREJO, C.CPF_CGC AS CPF_CLIENTE, C.EMAIL,
                                A.EMISSAO, A.PREVISAO_RETORNO, A.ENCERRAMENTO, A.QTDE_TOTAL, A.VALOR_TOTAL,
                                A.CODIGO_TAB_PRECO, A.CODIGO_RESERVA, E.TIPO_RESERVA, A.OBS
                            FROM LOJA_RESERVA A
                            JOIN FILIAIS B ON B.FILIAL = A.FILIAL
                            JOIN CLIENTES_VAREJO C ON C.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                            JOIN LOJAS_VAREJO D ON D.FILIAL = A.FILIAL
                            JOIN LOJA_RESERVA_TIPO E ON E.CODIGO_RESERVA = A.CODIGO_RESERVA
                            WHERE D.CODIGO_FILIAL = '{0}' AND A.NUMERO_RESERVA = '{1}'
                        ", _manager.Config.CodLoja, codigo);

            var data = _manager.SqlQuery(query);
            var reserva = ConvertData(data);

            if (reserva != null)
            {
                // Passes the already-escaped codigo on, and GetItens escapes it again.
                reserva.Itens = GetItens(codigo);
            }

            return reserva;
        }

        /// <summary>
        /// Builds a full entity. Filial, Cliente and TabelaPreco are each fetched by a further
        /// lookup, and TipoReserva is filled from the joined columns. The LINQ projection runs
        /// lazily, so FirstOrDefault performs those lookups only for the first row, and returns
        /// null when there are no rows.
        /// </summary>
        private entities.Reserva ConvertData(TableControl data)
        {
            var returnData = (from item in data.DataTable.Select().ToList()
                              select new entities.Reserva
                              {
                                  Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                                  Filial = new Filial().Get(item["CODIGO_LOJA"].ToString().TrimEnd()),
                                  Cliente = new Cliente().Get(item["CODIGO_CLIENTE"].ToString().TrimEnd()),
                                  Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                                  Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                                  Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                                  QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(),
                                  ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(),
                                  TabelaPreco = new TabelaPreco().Get(item["CODIGO_TAB_PRECO"].ToString().TrimEnd()),
                                  TipoReserva = new TipoReserva { Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(), Nome = item["TIPO_RESERVA"].ToString().TrimEnd()},
                                  Observacao = item["OBS"].ToString().Trim()
                              }).FirstOrDefault();

            return returnData;
        }

        /// <summary>
        /// Lines are matched on the FILIAL column against Config.NomeLoja, the same key SaveReserva
        /// writes. The join with PRODUTOS_TAMANHOS through the product's grade adds the TAMANHO_1
        /// to TAMANHO_48 names next to the EN1 to EN48 quantities.
        /// </summary>
        public List<ReservaItem> GetItens(string codigo)
        {
            codigo = codigo.Trim().Replace("'", "''");
            string query = string.Format(@"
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

            var data = _manager.SqlQuery(query);
            var itens = ConvertDataItens(data);
            return itens;
        }

        /// <summary>
        /// Maps each row to a line and rebuilds its size grid from the 48 name and quantity column
        /// pairs. Produto is fetched by a separate lookup, while color code and name come from the
        /// row.
        /// </summary>
        private List<ReservaItem> ConvertDataItens(TableControl data)
        {
            var returnData = new List<ReservaItem>();

            foreach (var item in data.DataTable.Select().ToList())
            {
                var reservaItem = new ReservaItem()
                {
                    Produto = new Produto().Get(item["PRODUTO"].ToString().Trim()),
                    CorProduto = new entities.CorProduto() { Codigo = item["COR_PRODUTO"].ToString().TrimEnd(), Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()},
                    Preco = item["PRECO1"].ToDecimal(),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Valor = item["VALOR"].ToDecimal(),
                    Tamanhos = new List<TamanhoReserva>()
                };

                // Position tam pairs TAMANHO_tam with ENtam, which is the same position-to-column
                // rule SaveReserva uses when writing.
                for (int tam = 1; tam <= 48; tam++)
                {
                    var nomeTam = item["TAMANHO_" + tam.ToString().Trim()].ToString().Trim();

                    // Sizes with a blank name, or a name containing a dot, are left out of the
                    // grid. If TAMANHO_1 is "P", TAMANHO_2 is "M" and TAMANHO_3 is blank, the grid
                    // holds positions 1 and 2 only.
                    if (!String.IsNullOrWhiteSpace(nomeTam) && !nomeTam.Contains("."))
                    {
                        var tamanhoReserva = new TamanhoReserva();
                        tamanhoReserva.Quantidade = item["EN" + tam.ToString().Trim()].ToInt32();
                        tamanhoReserva.Tamanho = new entities.Tamanho() { Nome = nomeTam, Posicao = tam };

                        reservaItem.Tamanhos.Add(tamanhoReserva);
                    }

                }

                returnData.Add(reservaItem);
            }

            return returnData;
        }

        /// <summary>
        /// Appends a dated event block with the user name to the reservation's OBS and returns the
        /// full new text. Both arguments are required. If the reservation does not exist, the read
        /// gives an empty text and the UPDATE changes no row.
        /// </summary>
        public string SaveEvent(string codigo, string textoEvento)
        {
            if(String.IsNullOrWhiteSpace(codigo))
            {
                throw new Exception("Não foi informado o código da Reserva");
            }

            if (String.IsNullOrWhiteSpace(textoEvento))
            {
                throw new Exception("Não foi informado o texto do Evento da Reserva");
            }

            string sql = String.Format("SELECT OBS FROM LOJA_RESERVA WHERE FILIAL = '{0}' AND NUMERO_RESERVA = '{1}'", _manager.Config.NomeLoja, codigo.Replace("'", "''"));
            // A missing row or a null OBS counts as empty text, so no separator line is added
            // before the first block.
            string obs = _manager.SqlQueryUniq(sql) ?? "";

            if (!String.IsNullOrWhiteSpace(obs))
            {
                // A line of 40 dashes separates the new block from existing text.
                obs += Environment.NewLine + new String('-', 40) + Environment.NewLine;
            }

            obs += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            obs += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            obs += "Evento: " + textoEvento + Environment.NewLine;

            var dataQuery = new DataQuery("LOJA_RESERVA");
            dataQuery.AddColumnItem(new PairColumnValue("OBS", obs));
            dataQuery.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", codigo), Conditional.Equal, Logical.And);
            dataQuery.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            _manager.SqlExecute(dataQuery.UpdateString());

            return obs;
        }

        /// <summary>
        /// Does the same OBS append with the fixed text "Reserva Encerrada" and sets ENCERRAMENTO
        /// to the current date. It then updates the passed entity in memory with the new text and
        /// today's date, so the caller does not need to reload it.
        /// </summary>
        public entities.Reserva EncerrarReserva(entities.Reserva reserva)
        {
            string codigo = reserva.Codigo;
            string sql = String.Format("SELECT OBS FROM LOJA_RESERVA WHERE FILIAL = '{0}' AND NUMERO_RESERVA = '{1}'", _manager.Config.NomeLoja, codigo?.Replace("'", "''"));
            string obs = _manager.SqlQueryUniq(sql) ?? "";

            if (!String.IsNullOrWhiteSpace(obs))
            {
                obs += Environment.NewLine + new String('-', 40) + Environment.NewLine;
            }

            obs += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            obs += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            obs += "Evento: Reserva Encerrada" + Environment.NewLine;

            var dataQuery = new DataQuery("LOJA_RESERVA");
            dataQuery.AddColumnItem(new PairColumnValue("OBS", obs));
            // The date is sent as a yyyy/MM/dd string, a different form from the yyyyMMdd used by
            // SaveReserva.
            dataQuery.AddColumnItem(new PairColumnValue("ENCERRAMENTO", DateTime.Now.ToString("yyyy/MM/dd")));
            dataQuery.AddWhereItem(new PairColumnValue("NUMERO_RESERVA", codigo), Conditional.Equal, Logical.And);
            dataQuery.AddWhereItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja), Conditional.Equal);
            _manager.SqlExecute(dataQuery.UpdateString());

            reserva.Observacao = obs;
            reserva.Encerramento = DateTime.Today;
            return reserva;
        }

        /// <summary>
        /// Closes the reservation through EncerrarReserva, then copies it into a suspended sales
        /// order, and returns the order number as text. The close runs as its own statement before
        /// the conversion batch, so it has already been sent when the batch starts.
        /// </summary>
        public string ConverterReserva(entities.Reserva reserva)
        {
            // encerrar a reserva
            EncerrarReserva(reserva);

            // One T-SQL batch. It reads the header and allocates the next LOJA_PEDIDO.PEDIDOPOCKET
            // sequence value, storing it negated: SEQUENCIA 122 gives PEDIDO -123. It inserts a
            // suspended LOJA_PEDIDO, adds the seller once, then walks the reservation lines with a
            // cursor. Each nonzero ENn becomes one order line with TAMANHO n, a barcode for that
            // size and PRECO1 as unit price. ITEM counts across all products: EN1=2 and EN3=1 on
            // the first product give items 1 and 2, and the next product starts at 3. SET NOCOUNT
            // ON keeps row-count messages out, so the final SELECT @PEDIDO is the result read.
            string query = @"
                SET NOCOUNT ON

                -- TRANSFORMAR RESERVA EM PEDIDO SUSPENSO
                DECLARE @NUMERO_RESERVA VARCHAR(8), @PEDIDO INT, @TERMINAL VARCHAR(3), @OPERACAO_VENDA VARCHAR(3), @I INT, 
		                @SEQUENCIAL VARCHAR(100), @CODIGO_LOJA VARCHAR(6), @CODIGO_CLIENTE VARCHAR(14), @VENDEDOR VARCHAR(4), 
		                @CODIGO_TAB_PRECO VARCHAR(2), @COD_FORMA_PGTO VARCHAR(2), @QTDE_TOTAL INT, @VALOR_TOTAL DECIMAL,
		                @PRODUTO VARCHAR(12), @COR_PRODUTO VARCHAR(10), @QTDE_SAIDA INT, @VALOR DECIMAL, @PRECO1 DECIMAL,
		                @EN1 INT, @EN2 INT, @EN3 INT, @EN4 INT, @EN5 INT, @EN6 INT, @EN7 INT, @EN8 INT, @EN9 INT, @EN10 INT, @EN11 INT, @EN12 INT, @EN13 INT, @EN14 INT, @EN15 INT, @EN16 INT, 
		                @EN17 INT, @EN18 INT, @EN19 INT, @EN20 INT, @EN21 INT, @EN22 INT, @EN23 INT, @EN24 INT, @EN25 INT, @EN26 INT, @EN27 INT, @EN28 INT, @EN29 INT, @EN30 INT, @EN31 INT, @EN32 INT, 
		                @EN33 INT, @EN34 INT, @EN35 INT, @EN36 INT, @EN37 INT, @EN38 INT, @EN39 INT, @EN40 INT, @EN41 INT, @EN42 INT, @EN43 INT, @EN44 INT, @EN45 INT, @EN46 INT, @EN47 INT, @EN48 INT,
		                @COUNTITEM INT, @CMD NVARCHAR(MAX), @CODIGO_BARRA VARCHAR(25), @QTDE_TAM INT

                -- numero da reserva que sera transformada
                SET @NUMERO_RESERVA = '" + reserva.Codigo?.Replace("'", "''") + @"'
	
                SET @TERMINAL = '" + _manager.Config.Terminal + @"'				

                -- operacao de venda utilizada na venda
                SELECT @OPERACAO_VENDA = VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'PKT_LOJA_OPERACAO'

                SELECT 
	                @CODIGO_LOJA = B.CODIGO_FILIAL, @CODIGO_CLIENTE = A.CODIGO_CLIENTE, 
	                @VENDEDOR = A.VENDEDOR, @CODIGO_TAB_PRECO = A.CODIGO_TAB_PRECO,
	                @QTDE_TOTAL = A.QTDE_TOTAL, @VALOR_TOTAL = A.VALOR_TOTAL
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
	                OBS						= 'ORIGEM EM RESERVA ' + @NUMERO_RESERVA

                -- INCLUIR VENDEDOR DA RESERVA
                IF(NOT EXISTS(SELECT 1 FROM LOJA_PEDIDO_VENDEDOR WHERE PEDIDO = @PEDIDO AND CODIGO_FILIAL_ORIGEM = @CODIGO_LOJA AND VENDEDOR = @VENDEDOR))
                BEGIN
	                INSERT INTO LOJA_PEDIDO_VENDEDOR
	                (CODIGO_FILIAL_ORIGEM, PEDIDO, ID_VENDEDOR, VENDEDOR)
	                SELECT @CODIGO_LOJA, @PEDIDO, 1, @VENDEDOR
                END

                -- INCLUIR PRODUTOS NO PEDIDO
                DECLARE ITENS CURSOR FOR   
                SELECT 
	                A.PRODUTO, A.COR_PRODUTO, A.QTDE_SAIDA, A.VALOR, A.PRECO1,
	                EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, EN13, EN14, EN15, EN16, 
	                EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, 
	                EN33, EN34, EN35, EN36, EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48
                FROM LOJA_RESERVA_PRODUTO A
                JOIN LOJAS_VAREJO B ON B.FILIAL = A.FILIAL
                WHERE B.CODIGO_FILIAL = @CODIGO_LOJA AND NUMERO_RESERVA = @NUMERO_RESERVA
  
                OPEN ITENS  
                FETCH NEXT FROM ITENS INTO 
	                @PRODUTO, @COR_PRODUTO, @QTDE_SAIDA, @VALOR, @PRECO1,
	                @EN1, @EN2, @EN3, @EN4, @EN5, @EN6, @EN7, @EN8, @EN9, @EN10, @EN11, @EN12, @EN13, @EN14, @EN15, @EN16, 
	                @EN17, @EN18, @EN19, @EN20, @EN21, @EN22, @EN23, @EN24, @EN25, @EN26, @EN27, @EN28, @EN29, @EN30, @EN31, @EN32, 
	                @EN33, @EN34, @EN35, @EN36, @EN37, @EN38, @EN39, @EN40, @EN41, @EN42, @EN43, @EN44, @EN45, @EN46, @EN47, @EN48

                SET @COUNTITEM = 0
    
                WHILE @@FETCH_STATUS = 0  
                BEGIN

	                SET @I = 1
	                WHILE @I <= 48
	                BEGIN
		
		                SET @QTDE_TAM = CASE WHEN @I = 1 THEN @EN1 WHEN @I = 2 THEN @EN2 WHEN @I = 3 THEN @EN3 WHEN @I = 4 THEN @EN4 WHEN @I = 5 THEN @EN5 WHEN @I = 6 THEN @EN6 WHEN @I = 7 THEN @EN7 WHEN @I = 8 THEN @EN8 WHEN @I = 9 THEN @EN9 WHEN @I = 10 THEN @EN10 WHEN @I = 11 THEN @EN11 WHEN @I = 12 THEN @EN12 WHEN @I = 13 THEN @EN13 WHEN @I = 14 THEN @EN14 WHEN @I = 15 THEN @EN15 WHEN @I = 16 THEN @EN16 WHEN @I = 17 THEN @EN17 WHEN @I = 18 THEN @EN18 WHEN @I = 19 THEN @EN19 WHEN @I = 20 THEN @EN20 WHEN @I = 21 THEN @EN21 WHEN @I = 22 THEN @EN22 WHEN @I = 23 THEN @EN23 WHEN @I = 24 THEN @EN24 WHEN @I = 25 THEN @EN25 WHEN @I = 26 THEN @EN26 WHEN @I = 27 THEN @EN27 WHEN @I = 28 THEN @EN28 WHEN @I = 29 THEN @EN29 WHEN @I = 30 THEN @EN30 WHEN @I = 31 THEN @EN31 WHEN @I = 32 THEN @EN32 WHEN @I = 33 THEN @EN33 WHEN @I = 34 THEN @EN34 WHEN @I = 35 THEN @EN35 WHEN @I = 36 THEN @EN36 WHEN @I = 37 THEN @EN37 WHEN @I = 38 THEN @EN38 WHEN @I = 39 THEN @EN39 WHEN @I = 40 THEN @EN40 WHEN @I = 41 THEN @EN41 WHEN @I = 42 THEN @EN42 WHEN @I = 43 THEN @EN43 WHEN @I = 44 THEN @EN44 WHEN @I = 45 THEN @EN45 WHEN @I = 46 THEN @EN46 WHEN @I = 47 THEN @EN47 WHEN @I = 48 THEN @EN48
						                ELSE 0 END

		                IF(@QTDE_TAM > 0)
		                BEGIN
			                SET @COUNTITEM = @COUNTITEM + 1

			                -- BUSCAR CODIGO DE BARRA 		
			                SELECT TOP 1 @CODIGO_BARRA = A.CODIGO_BARRA 
			                FROM PRODUTOS_BARRA A
			                WHERE A.PRODUTO = @PRODUTO
				                AND A.COR_PRODUTO = @COR_PRODUTO
				                AND TAMANHO = @I

			                SET @CMD = N'
				                INSERT INTO LOJA_PEDIDO_PRODUTO
				                (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, ID_VENDEDOR, CODIGO_BARRA, PRODUTO, COR_PRODUTO, 
				                TAMANHO, QTDE, PRECO_LIQUIDO)
				                SELECT 
					                PEDIDO					= ''' + CONVERT(VARCHAR, @PEDIDO) + ''', 
					                CODIGO_FILIAL_ORIGEM	= ''' + @CODIGO_LOJA + ''',
					                ITEM					= ''' + CONVERT(VARCHAR, @COUNTITEM) + ''',
					                ID_VENDEDOR				= 1,
					                CODIGO_BARRA			= ''' + @CODIGO_BARRA + ''',
					                PRODUTO					= ''' + @PRODUTO + ''', 
					                COR_PRODUTO				= ''' + @COR_PRODUTO + ''', 
					                TAMANHO					= ''' + CONVERT(VARCHAR, @I) + ''', 
					                QTDE					= ''' + CONVERT(VARCHAR, @QTDE_TAM) + ''', 
					                PRECO_LIQUIDO			= ''' + CONVERT(VARCHAR, @PRECO1) + '''
				                '
			                EXECUTE (@CMD)
		                END

		                SET @I = @I + 1
	                END

	                FETCH NEXT FROM ITENS INTO 
		                @PRODUTO, @COR_PRODUTO, @QTDE_SAIDA, @VALOR, @PRECO1,
		                @EN1, @EN2, @EN3, @EN4, @EN5, @EN6, @EN7, @EN8, @EN9, @EN10, @EN11, @EN12, @EN13, @EN14, @EN15, @EN16, 
		                @EN17, @EN18, @EN19, @EN20, @EN21, @EN22, @EN23, @EN24, @EN25, @EN26, @EN27, @EN28, @EN29, @EN30, @EN31, @EN32, 
		                @EN33, @EN34, @EN35, @EN36, @EN37, @EN38, @EN39, @EN40, @EN41, @EN42, @EN43, @EN44, @EN45, @EN46, @EN47, @EN48
                END  
  
                CLOSE ITENS  
                DEALLOCATE ITENS  

                SELECT @PEDIDO
                ";

            // The order number is returned as the single value of that last SELECT, for example
            // "-123".
            string pedido = _manager.SqlQueryUniq(query);

            return pedido;
        }
        
    }
}
