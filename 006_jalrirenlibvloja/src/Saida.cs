/*
 * Reads and writes a store's outgoing stock romaneios across three tables: header rows in
 * LOJA_SAIDAS, product lines with 48 per-size quantities in LOJA_SAIDAS_PRODUTO, and origin lines
 * linking an exit to entry romaneios in LOJA_SAIDAS_ORIGEM. Reads wrap one of three shared SELECT
 * texts, scope them by the configured store code and map the returned DataTable rows into entity
 * graphs through the ConvertData methods. The Save methods build a DataQuery for one row, run its
 * UPDATE and fall back to INSERT when no row changed. The Manager supplies SQL execution and both
 * the store code (CodLoja), used to filter reads, and the store name (NomeLoja), used as FILIAL in
 * most writes and deletes.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    /// <summary>
    /// Saídas de mercadoria da loja (romaneios LOJA_SAIDAS, LOJA_SAIDAS_PRODUTO e LOJA_SAIDAS_ORIGEM).
    /// </summary>
    public class Saida : ISaida
    {
        /// <summary>
        /// Source of every SQL call and of the store configuration; it is set once in the
        /// constructor and shared by all methods.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds its own Manager, so the configuration comes from whatever Manager's parameterless
        /// constructor loads.
        /// </summary>
        public Saida() : this(new Manager())
        {
        }

        /// <summary>
        /// Uses the given Manager as is; no null check is made here, so a null one fails on the
        /// first query or on the first read of Config.
        /// </summary>
        public Saida(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>Código da loja (@CODIGO_FILIAL_LOJA), filtro de Query, QueryItem e QueryItemOrigem.</summary>
        private Data.PairColumnValue Loja => new Data.PairColumnValue("CODIGO_FILIAL_LOJA", _manager.Config.CodLoja);

        /// <summary>
        /// Produces the 48 numbered column names used in the item SELECTs, for example "LSP.EN"
        /// gives "LSP.EN1, LSP.EN2, …, LSP.EN48" and "PT.TAMANHO_" gives "PT.TAMANHO_1, …,
        /// PT.TAMANHO_48".
        /// </summary>
        private static string Tamanhos(string prefixo)
        {
            return string.Join(", ", Enumerable.Range(1, 48).Select(i => prefixo + i));
        }

        /// <summary>
        /// Maps each row of the Query result to a Saida with nested filial, price table, movement
        /// type, fiscal note, series, species and return-third-party objects; an empty table gives
        /// an empty list.
        /// </summary>
        private List<entities.Saida> ConvertData(Data.TableControl source)
        {
            return (from item in source.DataTable.Select().ToList()
                    select new entities.Saida
                    {
                        // Text fields go through ToString and TrimEnd, which removes the trailing
                        // padding of fixed-width CHAR columns; a DBNull value becomes an empty
                        // string rather than null.
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(), Nome = item["FILIAL"]?.ToString()?.TrimEnd() },
                        Emissao = item["EMISSAO"].ToDateTime(),
                        TabelaPreco = new entities.TabelaPreco { Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(), Nome = item["TABELA"]?.ToString()?.TrimEnd() },
                        TipoMovimentacao = new entities.TipoMovimentacao
                        {
                            Indicador = IndicaTipoMovimentacao.Saida,
                            Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd()
                        },
                        FilialDestino = new entities.Filial { Codigo = item["CODIGO_FILIAL_DESTINO"]?.ToString()?.TrimEnd(), Nome = item["FILIAL_DESTINO"]?.ToString()?.TrimEnd() },
                        IndicaEncerrada = item["SAIDA_ENCERRADA"].ToBoolean(),
                        IndicaCancelada = item["SAIDA_CANCELADA"].ToBoolean(),
                        Notas = item["OBS"]?.ToString()?.TrimEnd(),
                        Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                        NotaFiscal = new entities.NotaFiscal
                        {
                            Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                            Serie = new SerieNF
                            {
                                Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                                Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                                Especie = new entities.EspecieSerie
                                {
                                    Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                    Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                                }
                            },
                            NFE = new entities.NotaFiscal.NFENotaFiscal { Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd() }
                        },
                        SerieNF = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                        SugestaoTransferencia = item["SUGESTAO_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                        Quantidade = item["QTDE_TOTAL"].ToInt32(),
                        Valor = item["VALOR_TOTAL"].ToDecimal(),
                        FatorPreco = item["FATOR_PRECO"].ToDecimal(),
                        PDFFile = item["PDF_FILE"]?.ToString(),
                        TerceiroDevolucao = new entities.Terceiro
                        {
                            Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(),
                            Nome = item["FORNECEDOR_DEVOLUCAO"]?.ToString()?.TrimEnd(),
                            RazaoSocial = item["RAZAO_SOCIAL"]?.ToString()?.TrimEnd()
                        },
                        IndicaDevolucao = item["INDICA_DEVOLUCAO"].ToBoolean(),
                        Status = item["STATUS"].ToEnum<StatusMovimentacao>(StatusMovimentacao.Pendente)
                    }).ToList();
        }

        /// <summary>
        /// Maps each QueryItem row to an ItemSaida, keeping only a reference to its Saida (code and
        /// filial) and expanding the 48 size columns into a list of TamanhoSaida.
        /// </summary>
        private List<ItemSaida> ConvertDataItem(Data.TableControl source)
        {
            var itens = new List<ItemSaida>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                var itemSaida = new ItemSaida
                {
                    Saida = new entities.Saida
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(), Nome = item["FILIAL"]?.ToString()?.TrimEnd() }
                    },
                    Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd() },
                    CorProduto = new CorProduto { Codigo = item["COR_PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_COR_PRODUTO"]?.ToString()?.TrimEnd() },
                    Preco1 = item["PRECO1"].ToDecimal(),
                    Preco2 = item["PRECO2"].ToDecimal(),
                    Preco3 = item["PRECO3"].ToDecimal(),
                    Preco4 = item["PRECO4"].ToDecimal(),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Valor = item["VALOR"].ToDecimal(),
                    Grade = item["GRADE"]?.ToString()?.TrimEnd(),
                    Tamanhos = new List<TamanhoSaida>()
                };

                // Position i ties the size name TAMANHO_i of the product's grade to the quantity
                // column EN_i of the same row, so Posicao is the 1-based column number and not a
                // list index.
                for (int i = 1; i <= 48; i++)
                {
                    var nomeTamanho = item[$"TAMANHO_{i}"]?.ToString();
                    // Grade slots with no name, or whose name contains a dot, are skipped, so the
                    // list holds only the named sizes; for example if only TAMANHO_1 to TAMANHO_4
                    // are named, four entries with Posicao 1 to 4 come out.
                    if (string.IsNullOrWhiteSpace(nomeTamanho) || nomeTamanho.Contains('.'))
                        continue;

                    // Quantity and Limite both come from the same EN column, so a freshly loaded
                    // item starts with its limit equal to its saved quantity.
                    itemSaida.Tamanhos.Add(new TamanhoSaida
                    {
                        Tamanho = new Tamanho { Nome = nomeTamanho.TrimEnd(), Posicao = i },
                        Quantidade = item[$"EN{i}"].ToInt32(),
                        Limite = item[$"EN{i}"].ToInt32()
                    });
                }

                itens.Add(itemSaida);
            }
            return itens;
        }

        /// <summary>
        /// Same row mapping as ConvertDataItem, but each row becomes an ItemSaidaOrigem whose
        /// ItemEntrada carries the entry romaneio code, product, colour, quantity, PRECO1 and
        /// sizes.
        /// </summary>
        private List<ItemSaidaOrigem> ConvertDataItemOrigem(Data.TableControl source)
        {
            var itens = new List<ItemSaidaOrigem>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                var itemOrigem = new ItemSaidaOrigem
                {
                    Saida = new entities.Saida
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial { Nome = item["FILIAL"]?.ToString()?.TrimEnd() }
                    },
                    ItemEntrada = new ItemEntrada
                    {
                        Entrada = new entities.Entrada
                        {
                            Codigo = item["ROMANEIO_PRODUTO_ENTRADA"]?.ToString()?.TrimEnd(),
                            Filial = new entities.Filial { Nome = item["FILIAL"]?.ToString()?.TrimEnd() }
                        },
                        Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd() },
                        CorProduto = new CorProduto { Codigo = item["COR_PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_COR_PRODUTO"]?.ToString()?.TrimEnd() },
                        Quantidade = item["QTDE_ENTRADA"].ToInt32(),
                        Preco1 = item["PRECO1"].ToDecimal(),
                        Grade = item["GRADE"]?.ToString()?.TrimEnd(),
                        Tamanhos = new List<TamanhoEntrada>()
                    }
                };

                // Same size rule as in ConvertDataItem: position i pairs TAMANHO_i with EN_i, and
                // unnamed or dotted size names are skipped.
                for (int i = 1; i <= 48; i++)
                {
                    var nomeTamanho = item[$"TAMANHO_{i}"]?.ToString();
                    if (string.IsNullOrWhiteSpace(nomeTamanho) || nomeTamanho.Contains('.'))
                        continue;

                    itemOrigem.ItemEntrada.Tamanhos.Add(new TamanhoEntrada
                    {
                        Tamanho = new Tamanho { Nome = nomeTamanho.TrimEnd(), Posicao = i },
                        Quantidade = item[$"EN{i}"].ToInt32(),
                        Limite = item[$"EN{i}"].ToInt32()
                    });
                }

                itens.Add(itemOrigem);
            }
            return itens;
        }

        /// <summary>
        /// Header SELECT that all Saida reads wrap as a subquery; the outer queries filter on its
        /// output column names, so renaming an alias here breaks GetQuery, Get, GetByNF and
        /// GetAllPendente.
        /// </summary>
        public string Query => $@"SELECT
                        LS.ROMANEIO_PRODUTO, LS.FILIAL, LV.CODIGO_FILIAL, LS.CODIGO_TAB_PRECO, D.TABELA, LS.TIPO_ENTRADA_SAIDA,
                        DESC_TIPO_ENTRADA_SAIDA = C.DESC_TIPO_ENTRADA_SAIDA,
                        FILIAL_DESTINO = LS.FILIAL_DESTINO, CODIGO_FILIAL_DESTINO = E.CODIGO_FILIAL,
                        LS.NUMERO_NF_TRANSFERENCIA, LS.SERIE_NF, DESC_SERIE_NF = F.DESCRICAO, F.ESPECIE_SERIE, G.DESC_ESPECIE_SERIE, G.NUMERO_MODELO_FISCAL,
                        LNF.CHAVE_NFE, LNF.PDF_FILE,
                        LS.RESPONSAVEL, LS.INDICA_DEVOLUCAO, FORNECEDOR_DEVOLUCAO = LS.FORNECEDOR_DEVOLUCAO, H.COD_CLIFOR, H.RAZAO_SOCIAL,
                        LS.EMISSAO, LS.OBS, LS.QTDE_TOTAL, LS.VALOR_TOTAL, LS.FATOR_PRECO, LS.STATUS_TRANSITO,
                        LS.SAIDA_ENCERRADA, LS.SAIDA_CANCELADA, LS.SUGESTAO_TRANSFERENCIA, LS.DATA_PARA_TRANSFERENCIA,
                        STATUS = CASE
                                    WHEN LS.SAIDA_CANCELADA = 1 THEN 1 --CANCELADA
                                    WHEN LS.SAIDA_ENCERRADA = 1 THEN 2 --ENCERRADA
                                    ELSE 0                             --PENDENTE
                                 END
                    FROM LOJA_SAIDAS LS
                        JOIN LOJAS_VAREJO LV ON LV.FILIAL = LS.FILIAL
                        LEFT JOIN LOJA_TIPOS_ENTRADA_SAIDA C ON LS.TIPO_ENTRADA_SAIDA = C.TIPO_ENTRADA_SAIDA
                        LEFT JOIN TABELAS_PRECO D ON LS.CODIGO_TAB_PRECO = D.CODIGO_TAB_PRECO
                        LEFT JOIN LOJAS_VAREJO E ON LS.FILIAL_DESTINO = E.FILIAL
                        LEFT JOIN SERIES_NF F ON LS.SERIE_NF = F.SERIE_NF
                        LEFT JOIN CTB_ESPECIE_SERIE G ON F.ESPECIE_SERIE = G.ESPECIE_SERIE
                        LEFT JOIN CADASTRO_CLI_FOR H ON LS.FORNECEDOR_DEVOLUCAO = H.NOME_CLIFOR
                        LEFT JOIN LOJA_NOTA_FISCAL LNF ON LNF.NF_NUMERO = LS.NUMERO_NF_TRANSFERENCIA AND LNF.SERIE_NF = LS.SERIE_NF AND LNF.CODIGO_FILIAL = LV.CODIGO_FILIAL
                    WHERE LV.CODIGO_FILIAL = @CODIGO_FILIAL_LOJA";

        private string QueryItem() => $@"SELECT
                        LSP.ROMANEIO_PRODUTO, LSP.FILIAL, LV.CODIGO_FILIAL, LSP.PRODUTO, P.DESC_PRODUTO, LSP.COR_PRODUTO, PC.DESC_COR_PRODUTO, P.GRADE,
                        LSP.QTDE_SAIDA, LSP.PRECO1, LSP.PRECO2, LSP.PRECO3, LSP.PRECO4, LSP.VALOR,
                        {Tamanhos("LSP.EN")},
                        {Tamanhos("PT.TAMANHO_")}
                    FROM LOJA_SAIDAS_PRODUTO LSP
                        JOIN LOJAS_VAREJO LV ON LV.FILIAL = LSP.FILIAL
                        JOIN PRODUTOS P ON LSP.PRODUTO = P.PRODUTO
                        JOIN PRODUTO_CORES PC ON P.PRODUTO = PC.PRODUTO AND LSP.COR_PRODUTO = PC.COR_PRODUTO
                        JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                    WHERE LV.CODIGO_FILIAL = @CODIGO_FILIAL_LOJA AND LSP.ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO";

        /// <summary>
        /// Origin lines of one exit romaneio with the same 48 quantity and size-name columns; the
        /// store filter goes through the LOJAS_VAREJO join because LOJA_SAIDAS_ORIGEM is joined on
        /// FILIAL only.
        /// </summary>
        private string QueryItemOrigem() => $@"SELECT
                        LSO.ROMANEIO_PRODUTO, LSO.ROMANEIO_PRODUTO_ENTRADA, LSO.FILIAL, LSO.PRODUTO, P.DESC_PRODUTO, LSO.COR_PRODUTO, PC.DESC_COR_PRODUTO, P.GRADE,
                        LSO.QTDE_ENTRADA, LSO.PRECO1,
                        {Tamanhos("LSO.EN")},
                        {Tamanhos("PT.TAMANHO_")}
                    FROM LOJA_SAIDAS_ORIGEM LSO
                        JOIN LOJAS_VAREJO LV ON LV.FILIAL = LSO.FILIAL
                        JOIN PRODUTOS P ON LSO.PRODUTO = P.PRODUTO
                        JOIN PRODUTO_CORES PC ON P.PRODUTO = PC.PRODUTO AND LSO.COR_PRODUTO = PC.COR_PRODUTO
                        JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                    WHERE LV.CODIGO_FILIAL = @CODIGO_FILIAL_LOJA AND LSO.ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO";

        /// <summary>
        /// Texto da busca filtrada; os valores dos filtros são parâmetros (@nome), com @CODIGO_FILIAL_LOJA de Query.
        /// </summary>
        public string GetQuery(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            // The parameter list passed here is discarded, so the caller gets only the SQL text
            // and must bind @CODIGO_FILIAL_LOJA and each used filter parameter itself.
            return GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, new List<Data.PairColumnValue>());
        }

        /// <summary>
        /// Appends one AND clause per filled filter to the wrapped Query and adds the matching
        /// value to parametros, which the caller then passes to the database; with no filter set
        /// the result is every exit of the store.
        /// </summary>
        private string GetQuery(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, List<Data.PairColumnValue> parametros)
        {
            var filtro = new StringBuilder();
            // The store parameter is always added first because the inner Query needs
            // @CODIGO_FILIAL_LOJA even when no filter is set.
            parametros.Add(Loja);

            if (!string.IsNullOrWhiteSpace(chaves))
            {
                // Free-text search over a concatenation of the romaneio, destination, return
                // supplier, movement description and NF number; coalesce keeps a NULL column from
                // turning the whole concatenation into NULL.
                filtro.Append(" and romaneio_produto + coalesce(filial_destino, '') + coalesce(codigo_filial_destino, '') + coalesce(fornecedor_devolucao, '') + coalesce(desc_tipo_entrada_saida, '') + coalesce(numero_nf_transferencia, '') like @CHAVES");
                // The key goes through ToSqlSearchKey, and any doubled single quote it contains is
                // collapsed back to one quote, since the value is sent as a parameter and not as
                // SQL text.
                parametros.Add(new Data.PairColumnValue("CHAVES", chaves.ToSqlSearchKey().Replace("''", "'")));
            }
            if (!string.IsNullOrWhiteSpace(codigo))
            {
                // Prefix match on the romaneio code: a code of "SAB" matches "SAB…" but not
                // "XSAB".
                filtro.Append(" and romaneio_produto like @ROMANEIO_PRODUTO + '%'");
                parametros.Add(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo));
            }
            if (!string.IsNullOrWhiteSpace(filialDestino))
            {
                // Matches the destination by either its name or its code, through their
                // concatenation.
                filtro.Append(" and coalesce(filial_destino, '') + coalesce(codigo_filial_destino, '') like @FILIAL_DESTINO");
                parametros.Add(new Data.PairColumnValue("FILIAL_DESTINO", filialDestino.ToSqlSearchKey().Replace("''", "'")));
            }
            if (!string.IsNullOrWhiteSpace(terceiro))
            {
                // Matches the return third party by either its name (fornecedor_devolucao) or its
                // cod_clifor, through their concatenation.
                filtro.Append(" and coalesce(fornecedor_devolucao, '') + coalesce(cod_clifor, '') like @TERCEIRO");
                parametros.Add(new Data.PairColumnValue("TERCEIRO", terceiro.ToSqlSearchKey().Replace("''", "'")));
            }
            if (emissaoDe.HasValue)
            {
                // Both date bounds are inclusive; if emissao stores a time part, the upper bound
                // only reaches the instant passed in.
                filtro.Append(" and emissao >= @EMISSAO_DE");
                parametros.Add(new Data.PairColumnValue("EMISSAO_DE", emissaoDe.Value));
            }
            if (emissaoAte.HasValue)
            {
                filtro.Append(" and emissao <= @EMISSAO_ATE");
                parametros.Add(new Data.PairColumnValue("EMISSAO_ATE", emissaoAte.Value));
            }
            if (valorTotalDe.HasValue)
            {
                // Both value bounds are inclusive, so passing the same number for De and Ate
                // selects exactly that total.
                filtro.Append(" and valor_total >= @VALOR_TOTAL_DE");
                parametros.Add(new Data.PairColumnValue("VALOR_TOTAL_DE", valorTotalDe.Value));
            }
            if (valorTotalAte.HasValue)
            {
                filtro.Append(" and valor_total <= @VALOR_TOTAL_ATE");
                parametros.Add(new Data.PairColumnValue("VALOR_TOTAL_ATE", valorTotalAte.Value));
            }

            // "where 1 = 1" lets every filter start with " and" whether or not an earlier one was
            // added.
            return $"select * from ({Query}) as sw where 1 = 1 {filtro}";
        }

        /// <summary>
        /// Counts the rows the same filters select by wrapping the filtered query once more and
        /// reading a single scalar.
        /// </summary>
        public int Count(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var parametros = new List<Data.PairColumnValue>();
            // parametros is filled by GetQuery while building the text, so it must be created
            // before the call and passed unchanged to SqlQueryUniq.
            var sql = $"select count(0) from ({GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, parametros)}) as sc";
            return _manager.SqlQueryUniq(sql, parametros.ToArray()).ToInt32();
        }

        /// <summary>
        /// Returns the exit with the given romaneio code in the configured store, or null when none
        /// matches.
        /// </summary>
        public entities.Saida Get(string codigo)
        {
            var sql = $"select * from ({Query}) as sw where ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO";
            return ConvertData(_manager.SqlQuery(sql, Loja, new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo))).FirstOrDefault();
        }

        /// <summary>
        /// Finds the exit by its transfer NF number and series within the configured store; when
        /// several rows match, the first one returned by the database is used and the others are
        /// ignored.
        /// </summary>
        public entities.Saida GetByNF(string numero, string serie)
        {
            var sql = $"select * from ({Query}) as sw where NUMERO_NF_TRANSFERENCIA = @NUMERO_NF_TRANSFERENCIA and SERIE_NF = @SERIE_NF";
            return ConvertData(_manager.SqlQuery(sql, Loja, new Data.PairColumnValue("NUMERO_NF_TRANSFERENCIA", numero), new Data.PairColumnValue("SERIE_NF", serie))).FirstOrDefault();
        }

        /// <summary>
        /// All exits of the store, newest emission first.
        /// </summary>
        public List<entities.Saida> GetAll()
        {
            return ConvertData(_manager.SqlQuery($"select * from ({Query}) as sub order by EMISSAO desc", Loja));
        }

        /// <summary>
        /// Unpaged form of the filtered search, with the parameters collected by GetQuery.
        /// </summary>
        public List<entities.Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var parametros = new List<Data.PairColumnValue>();
            return ConvertData(_manager.SqlQuery(GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, parametros), parametros.ToArray()));
        }

        /// <summary>
        /// Paged form of the filtered search; skip and take go to the Manager's paging overload
        /// together with the sort expression.
        /// </summary>
        public List<entities.Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortexpression, int skip, int take)
        {
            var parametros = new List<Data.PairColumnValue>();
            var sql = GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, parametros);
            // The literal "data_para_transferencia desc, romaneio_produto" is the value ToDefault
            // receives as the alternative to sortexpression; every save stamps
            // DATA_PARA_TRANSFERENCIA with the current time, so this order puts the most recently
            // saved exits first.
            return ConvertData(_manager.SqlQuery(sql, sortexpression.ToDefault("data_para_transferencia desc, romaneio_produto"), skip, take, parametros, 0, 0, null));
        }

        /// <summary>
        /// Exits that are neither closed nor cancelled, which matches the rows whose derived STATUS
        /// is 0.
        /// </summary>
        public List<entities.Saida> GetAllPendente()
        {
            return ConvertData(_manager.SqlQuery($"select * from ({Query}) as sub where SAIDA_ENCERRADA = 0 and SAIDA_CANCELADA = 0 order by EMISSAO desc", Loja));
        }

        /// <summary>
        /// Product lines of one romaneio in the configured store.
        /// </summary>
        public List<ItemSaida> GetItens(string codigo)
        {
            return ConvertDataItem(_manager.SqlQuery(QueryItem(), Loja, new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo)));
        }

        /// <summary>
        /// Origin lines of one exit romaneio in the configured store.
        /// </summary>
        public List<ItemSaidaOrigem> GetItensOrigem(string codigo)
        {
            return ConvertDataItemOrigem(_manager.SqlQuery(QueryItemOrigem(), Loja, new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo)));
        }

        /// <summary>
        /// Código de romaneio no mesmo formato das entradas (Entrada.Save), com 'S' de saída.
        /// </summary>
        private static string NovoRomaneio()
        {
            // The clock is read once so that every part of the code comes from the same instant.
            var agora = DateTime.Now;
            // Seconds elapsed since the start of the current hour, from 0 to 3599.
            var totalSegundos = (int)(agora - new DateTime(agora.Year, agora.Month, agora.Day, agora.Hour, 0, 0)).TotalSeconds;
            // Each date part becomes one letter: year minus 2000 counted from 'A', month 1 to 12
            // as 'A' to 'L', days 1 to 9 as the digits '1' to '9', days 10 to 31 as 'A' to 'U'
            // ('7' plus the day), and hour 0 to 23 as 'A' to 'X', followed by the seconds in hex.
            // For example, month 3, day 5, hour 14 and 1530 seconds past the hour give 'C', '5',
            // 'O' and "5FA". Two saves in the same second get the same code.
            return $"S{(char)(65 + (agora.Year - 2000))}{(char)('A' - 1 + agora.Month)}{(char)((agora.Day < 10 ? '0' : '7') + agora.Day)}{(char)('A' + agora.Hour)}{totalSegundos.ToString("X").ToUpper()}";
        }

        /// <summary>
        /// Maps a Saida onto the LOJA_SAIDAS columns and saves it; a blank Codigo is replaced on
        /// the item itself, so the caller can read the generated romaneio afterwards.
        /// </summary>
        public void Save(entities.Saida item)
        {
            if (string.IsNullOrWhiteSpace(item.Codigo))
                item.Codigo = NovoRomaneio();

            // A return exit stores the third party's name and no destination, and any other exit
            // stores the destination and no supplier, so only one of the two columns is filled.
            // The series code falls back to the plain SerieNF string, STATUS_TRANSITO is always
            // written as null, and the enum Status is stored as its integer value in
            // LX_STATUS_SAIDA.
            SaveSaida(item.Codigo, item.Filial?.Nome ?? _manager.Config.NomeLoja, item.TabelaPreco?.Codigo, item.TipoMovimentacao?.Codigo,
                item.IndicaDevolucao ? null : item.FilialDestino?.Nome, item.NotaFiscal?.Numero, item.NotaFiscal?.Serie?.Codigo ?? item.SerieNF,
                item.Responsavel, item.IndicaDevolucao, item.IndicaDevolucao ? item.TerceiroDevolucao?.Nome : null, item.Emissao, item.Notas,
                item.Quantidade, item.Valor, item.FatorPreco, null, item.IndicaEncerrada, item.IndicaCancelada, item.SugestaoTransferencia, (int)item.Status);
        }

        /// <summary>
        /// Upserts one LOJA_SAIDAS row keyed by romaneio and filial name, then returns that row as
        /// read back from the table.
        /// </summary>
        public Data.TableControl SaveSaida(string romaneioProduto, string filial, string codigoTabPreco, string tipoEntradaSaida, string filialDestino, string numeroNfTransferencia, string serieNf, string responsavel, bool indicaDevolucao, string fornecedorDevolucao, DateTime? emissao, string obs, int qtdeTotal, decimal valorTotal, decimal fatorPreco, string statusTransito, bool saidaEncerrada, bool saidaCancelada, string sugestaoTransferencia, int lxStatusSaida)
        {
            var dq = new Data.DataQuery("LOJA_SAIDAS");
            dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto, true));
            dq.AddColumnItem(new Data.PairColumnValue("FILIAL", filial, true));
            dq.AddColumnItem(new Data.PairColumnValue("CODIGO_TAB_PRECO", codigoTabPreco));
            dq.AddColumnItem(new Data.PairColumnValue("TIPO_ENTRADA_SAIDA", tipoEntradaSaida));
            dq.AddColumnItem(new Data.PairColumnValue("FILIAL_DESTINO", filialDestino));
            // A null NF number or series is stored as an empty string, not NULL.
            dq.AddColumnItem(new Data.PairColumnValue("NUMERO_NF_TRANSFERENCIA", numeroNfTransferencia ?? string.Empty));
            dq.AddColumnItem(new Data.PairColumnValue("SERIE_NF", serieNf ?? string.Empty));
            dq.AddColumnItem(new Data.PairColumnValue("RESPONSAVEL", responsavel));
            dq.AddColumnItem(new Data.PairColumnValue("INDICA_DEVOLUCAO", indicaDevolucao));
            dq.AddColumnItem(new Data.PairColumnValue("FORNECEDOR_DEVOLUCAO", fornecedorDevolucao));
            // A missing emission date is stored as today's date.
            dq.AddColumnItem(new Data.PairColumnValue("EMISSAO", (emissao ?? DateTime.Today).ToSqlString()));
            dq.AddColumnItem(new Data.PairColumnValue("OBS", obs));
            dq.AddColumnItem(new Data.PairColumnValue("QTDE_TOTAL", qtdeTotal));
            dq.AddColumnItem(new Data.PairColumnValue("VALOR_TOTAL", valorTotal));
            dq.AddColumnItem(new Data.PairColumnValue("FATOR_PRECO", fatorPreco));
            dq.AddColumnItem(new Data.PairColumnValue("STATUS_TRANSITO", statusTransito));
            dq.AddColumnItem(new Data.PairColumnValue("SAIDA_ENCERRADA", saidaEncerrada));
            dq.AddColumnItem(new Data.PairColumnValue("SAIDA_CANCELADA", saidaCancelada));
            dq.AddColumnItem(new Data.PairColumnValue("SUGESTAO_TRANSFERENCIA", sugestaoTransferencia));
            dq.AddColumnItem(new Data.PairColumnValue("LX_STATUS_SAIDA", lxStatusSaida));
            // Stamped with the current time on every save, which drives the default order of the
            // paged search.
            dq.AddColumnItem(new Data.PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));

            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("FILIAL", filial), Data.Conditional.Equal);

            // UPDATE is tried first, and INSERT runs only when no row was affected, so the same
            // call both creates and edits. A non-positive count from SqlExecute also triggers the
            // INSERT.
            if (_manager.SqlExecute(dq.UpdateString()) <= 0)
                _manager.SqlExecute(dq.InsertString());

            return _manager.SqlQuery("select * from LOJA_SAIDAS where ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO and FILIAL = @FILIAL",
                new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto), new Data.PairColumnValue("FILIAL", filial));
        }

        /// <summary>
        /// Turns the item's size list into exactly 48 quantities by position and saves the line
        /// through SaveSaidaProduto; the pedido, cor sortida and entrega columns are written as
        /// null and LJ_ITEM_PEDIDO as 0.
        /// </summary>
        public void SaveItemSaida(ItemSaida item)
        {
            // Position i takes the first size whose Posicao equals i, and empty positions get 0.
            // For example, sizes at Posicao 2 (qty 5) and 4 (qty 1) give [0, 5, 0, 1, 0, …] with
            // 48 entries, a repeated position keeps only its first entry, and a position above 48
            // is dropped.
            SaveSaidaProduto(item.Saida?.Codigo, item.Saida?.Filial?.Nome ?? _manager.Config.NomeLoja, item.Produto?.Codigo, item.CorProduto?.Codigo,
                item.Preco1, item.Preco2, item.Preco3, item.Preco4, item.Valor, item.Quantidade, null, null, null, null, 0, null,
                Enumerable.Range(1, 48).Select(i => item.Tamanhos?.FirstOrDefault(t => t.Tamanho?.Posicao == i)?.Quantidade ?? 0).ToList());
        }

        /// <summary>
        /// Upserts one product line keyed by romaneio, filial, product and colour, then returns
        /// every line of that romaneio in the configured store.
        /// </summary>
        public Data.TableControl SaveSaidaProduto(string romaneioProduto, string filial, string produto, string corProduto, decimal preco1, decimal preco2, decimal preco3, decimal preco4, decimal valor, int qtdeSaida, string corSortidaTrocada, string pedidoCompra, string pedido, string ljPedidoCompra, int ljItemPedido, DateTime? entregaPedido, List<int> listTamanhos)
        {
            var dq = new Data.DataQuery("LOJA_SAIDAS_PRODUTO");
            dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto, true));
            dq.AddColumnItem(new Data.PairColumnValue("FILIAL", filial, true));
            dq.AddColumnItem(new Data.PairColumnValue("PRODUTO", produto, true));
            dq.AddColumnItem(new Data.PairColumnValue("COR_PRODUTO", corProduto, true));
            dq.AddColumnItem(new Data.PairColumnValue("PRECO1", preco1));
            dq.AddColumnItem(new Data.PairColumnValue("PRECO2", preco2));
            dq.AddColumnItem(new Data.PairColumnValue("PRECO3", preco3));
            dq.AddColumnItem(new Data.PairColumnValue("PRECO4", preco4));
            dq.AddColumnItem(new Data.PairColumnValue("VALOR", valor));
            dq.AddColumnItem(new Data.PairColumnValue("QTDE_SAIDA", qtdeSaida));
            dq.AddColumnItem(new Data.PairColumnValue("COR_SORTIDA_TROCADA", corSortidaTrocada));
            dq.AddColumnItem(new Data.PairColumnValue("PEDIDO_COMPRA", pedidoCompra));
            dq.AddColumnItem(new Data.PairColumnValue("PEDIDO", pedido));
            dq.AddColumnItem(new Data.PairColumnValue("LJ_PEDIDO_COMPRA", ljPedidoCompra));
            dq.AddColumnItem(new Data.PairColumnValue("LJ_ITEM_PEDIDO", ljItemPedido));
            dq.AddColumnItem(new Data.PairColumnValue("ENTREGA_PEDIDO", entregaPedido?.ToSqlString()));
            dq.AddColumnItem(new Data.PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            // Writes EN1 up to at most EN48 from the list in order; a shorter list writes fewer
            // columns, and a null list writes none.
            for (int i = 0; i < (listTamanhos?.Count ?? 0) && i < 48; i++)
                dq.AddColumnItem(new Data.PairColumnValue($"EN{i + 1}", listTamanhos[i]));

            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("FILIAL", filial), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("PRODUTO", produto), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("COR_PRODUTO", corProduto), Data.Conditional.Equal);

            // Same update-then-insert order as SaveSaida.
            if (_manager.SqlExecute(dq.UpdateString()) <= 0)
                _manager.SqlExecute(dq.InsertString());

            // The reread filters by the configured store code, not by the filial argument, and
            // returns all lines of the romaneio, not only the one just saved.
            return _manager.SqlQuery(QueryItem(), Loja, new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneioProduto));
        }

        /// <summary>
        /// Upserts one origin line keyed by exit romaneio, filial, entry romaneio, product and
        /// colour; unlike the other saves it returns nothing.
        /// </summary>
        public void SaveItemSaidaOrigem(ItemSaidaOrigem item)
        {
            // The filial name falls back to the configured store name and is used for both the
            // column and the WHERE clause.
            var filial = item.Saida?.Filial?.Nome ?? _manager.Config.NomeLoja;
            var dq = new Data.DataQuery("LOJA_SAIDAS_ORIGEM");
            dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", item.Saida?.Codigo, true));
            dq.AddColumnItem(new Data.PairColumnValue("FILIAL", filial, true));
            dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO_ENTRADA", item.ItemEntrada?.Entrada?.Codigo, true));
            dq.AddColumnItem(new Data.PairColumnValue("PRODUTO", item.ItemEntrada?.Produto?.Codigo, true));
            dq.AddColumnItem(new Data.PairColumnValue("COR_PRODUTO", item.ItemEntrada?.CorProduto?.Codigo, true));
            dq.AddColumnItem(new Data.PairColumnValue("QTDE_ENTRADA", item.ItemEntrada?.Quantidade ?? 0));
            dq.AddColumnItem(new Data.PairColumnValue("PRECO1", item.ItemEntrada?.Preco1 ?? 0m));
            // Only the sizes present in the entry's list are written, each to the EN column named
            // by its Posicao; a null list writes no size column.
            foreach (var tamanho in item.ItemEntrada?.Tamanhos ?? new List<TamanhoEntrada>())
                dq.AddColumnItem(new Data.PairColumnValue($"EN{tamanho.Tamanho?.Posicao}", tamanho.Quantidade));

            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", item.Saida?.Codigo), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("FILIAL", filial), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO_ENTRADA", item.ItemEntrada?.Entrada?.Codigo), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("PRODUTO", item.ItemEntrada?.Produto?.Codigo), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("COR_PRODUTO", item.ItemEntrada?.CorProduto?.Codigo), Data.Conditional.Equal);

            // Same update-then-insert order as SaveSaida.
            if (_manager.SqlExecute(dq.UpdateString()) <= 0)
                _manager.SqlExecute(dq.InsertString());
        }

        /// <summary>
        /// Marks the exit cancelled, zeroes its total quantity and value, and then removes all of
        /// its origin lines.
        /// </summary>
        public void SetCancelada(string codigo)
        {
            var dq = new Data.DataQuery("LOJA_SAIDAS");
            dq.AddColumnItem(new Data.PairColumnValue("SAIDA_CANCELADA", true));
            dq.AddColumnItem(new Data.PairColumnValue("QTDE_TOTAL", 0));
            dq.AddColumnItem(new Data.PairColumnValue("VALOR_TOTAL", 0));
            dq.AddColumnItem(new Data.PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), Data.Conditional.Equal, Data.Logical.And);
            // The header is matched by the configured store name, so a romaneio saved under
            // another filial name is not changed.
            dq.AddWhereItem(new Data.PairColumnValue("FILIAL", _manager.Config.NomeLoja), Data.Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());

            // The origin lines are deleted after the header update, even when that update matched
            // no row.
            DeleteItensOrigem(codigo);
        }

        /// <summary>
        /// Only sets the closed flag and the transfer timestamp; the totals and the origin lines
        /// stay as they are.
        /// </summary>
        public void SetEncerrada(string codigo)
        {
            var dq = new Data.DataQuery("LOJA_SAIDAS");
            dq.AddColumnItem(new Data.PairColumnValue("SAIDA_ENCERRADA", true));
            dq.AddColumnItem(new Data.PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("FILIAL", _manager.Config.NomeLoja), Data.Conditional.Equal);
            // No row is affected when the romaneio does not exist for the configured store name,
            // and the affected-row count is not returned.
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Gera a nota fiscal do romaneio de saída pela procedure da retaguarda, como a consignação faz
        /// com LX_GERAR_NFE_CONSIGNACAO.
        /// </summary>
        public int GerarNotaSaida(string filial, string romaneio, string serie, string natureza, string informacaoAdicional, Transportadora transportadora, decimal? peso, string tipoFrete, string volume, decimal frete)
        {
            // The procedure's named arguments are bound to parameters with the same names, so
            // every value goes as a parameter.
            var sql = @"
                EXEC LX_GERAR_NFE_SAIDA
                        @ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO,
                        @FILIAL = @FILIAL,
                        @SERIE_NF = @SERIE_NF,
                        @NATUREZA_OPERACAO = @NATUREZA_OPERACAO,
                        @VOLUMES = @VOLUMES,
                        @TRANSPORTADORA = @TRANSPORTADORA,
                        @PESO = @PESO,
                        @TIPO_FRETE = @TIPO_FRETE,
                        @INFORMACAO_ADICIONAL = @INFORMACAO_ADICIONAL,
                        @FRETE = @FRETE";
            // Returns whatever SqlExecute reports for the procedure call.
            return _manager.SqlExecute(sql,
                new Data.PairColumnValue("ROMANEIO_PRODUTO", romaneio),
                new Data.PairColumnValue("FILIAL", filial),
                new Data.PairColumnValue("SERIE_NF", serie),
                new Data.PairColumnValue("NATUREZA_OPERACAO", natureza),
                new Data.PairColumnValue("VOLUMES", volume.ToInt32(0).ToString()),
                new Data.PairColumnValue("TRANSPORTADORA", string.IsNullOrWhiteSpace(transportadora?.Codigo) ? null : transportadora.Codigo),
                new Data.PairColumnValue("PESO", peso),
                new Data.PairColumnValue("TIPO_FRETE", tipoFrete.ToInt32(0)),
                new Data.PairColumnValue("INFORMACAO_ADICIONAL", informacaoAdicional ?? string.Empty),
                new Data.PairColumnValue("FRETE", frete));
        }

        /// <summary>
        /// Sets the PDF file of the fiscal note tied to the exit and returns the number of affected
        /// rows, or 0 when the exit is not found or has no NF number.
        /// </summary>
        public int UpdatePDF(string pdfFile, string romaneio, string filial)
        {
            // The exit is looked up in the configured store regardless of the filial argument,
            // which only selects the LOJA_NOTA_FISCAL row.
            var saida = Get(romaneio);
            if (string.IsNullOrWhiteSpace(saida?.NotaFiscal?.Numero))
                return 0;

            var dq = new Data.DataQuery("LOJA_NOTA_FISCAL");
            dq.AddColumnItem(new Data.PairColumnValue("PDF_FILE", pdfFile));
            dq.AddWhereItem(new Data.PairColumnValue("NF_NUMERO", saida.NotaFiscal.Numero), Data.Conditional.Equal, Data.Logical.And);
            dq.AddWhereItem(new Data.PairColumnValue("SERIE_NF", saida.NotaFiscal.Serie?.Codigo), Data.Conditional.Equal, Data.Logical.And);
            // A null filial falls back to the configured store code, which matches the
            // CODIGO_FILIAL used by the LNF join in Query.
            dq.AddWhereItem(new Data.PairColumnValue("CODIGO_FILIAL", filial ?? _manager.Config.CodLoja), Data.Conditional.Equal);
            return _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Deletes one product line of the exit; itemSaida, its Produto and its CorProduto must be
        /// non-null, since their codes are read without a null check.
        /// </summary>
        public void DeleteItens(entities.Saida item, ItemSaida itemSaida)
        {
            // The filial name falls back to the configured store name, as in the save methods.
            _manager.SqlExecute(GetQueryDeleteItens(item, itemSaida),
                new Data.PairColumnValue("PRODUTO", itemSaida.Produto.Codigo),
                new Data.PairColumnValue("ROMANEIO_PRODUTO", item.Codigo),
                new Data.PairColumnValue("COR_PRODUTO", itemSaida.CorProduto.Codigo),
                new Data.PairColumnValue("FILIAL", item.Filial?.Nome ?? _manager.Config.NomeLoja));
        }

        /// <summary>
        /// Texto do DELETE que DeleteItens executa; os valores vão como @PRODUTO, @ROMANEIO_PRODUTO, @COR_PRODUTO e @FILIAL.
        /// </summary>
        public string GetQueryDeleteItens(entities.Saida item, ItemSaida itemSaida)
        {
            return "DELETE FROM LOJA_SAIDAS_PRODUTO WHERE PRODUTO = @PRODUTO AND ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO AND COR_PRODUTO = @COR_PRODUTO AND FILIAL = @FILIAL";
        }

        /// <summary>
        /// Deletes every origin line of the romaneio under the configured store name; a romaneio
        /// with no origin lines is left as it is.
        /// </summary>
        public void DeleteItensOrigem(string codigo)
        {
            _manager.SqlExecute("DELETE FROM LOJA_SAIDAS_ORIGEM WHERE ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO AND FILIAL = @FILIAL",
                new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), new Data.PairColumnValue("FILIAL", _manager.Config.NomeLoja));
        }
    }
}
