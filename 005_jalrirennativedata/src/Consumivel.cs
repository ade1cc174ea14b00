/*
 * Reads and writes consumable movement records, either outbound (sale invoice) or inbound
 * (purchase invoice), along with their items, size quantities, referenced access keys and tax
 * data. All SQL is built as text and run through one shared Manager. Lookups query the outbound
 * views first (CSaida, CItemSaida) and fall back to the inbound ones (CEntrada, CItemEntrada) only
 * when the first query returns no rows. Rows are converted into entities.Consumivel and
 * ItemConsumivel objects. Save must run before SaveItemConsumivel: Save writes the Object row and
 * the invoice header and fixes the record's Guid, and the item inserts resolve their invoice
 * through that Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements IConsumivel over the single Manager held in _manager, and keeps no other state,
    /// so each call builds its SQL fresh from the current configuration and its arguments.
    /// EscaparSql doubles every single quote so that text stays inside its quoted literal: it's
    /// becomes it''s. A null value stays null, and a null interpolates as empty text.
    /// </summary>
    public class Consumivel : IConsumivel
    {
        /// <summary>
        /// Fornece o gerenciador.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Query que consulta 
        /// </summary>
        private string Query => $@"
                    select *
                        from [CSaida] a (nolock)
                        where a.[Romaneio.ID] is null
                            and a.[Emitente.CodigoLoja] = '{
                    _manager.Config.CodLoja
                }'
                    ";

        /// <summary>
        /// Inbound counterpart of Query. It selects CEntrada rows not yet tied to a romaneio
        /// (Romaneio.ID null), but compares the store code with Emitente.Codigo rather than
        /// Emitente.CodigoLoja. Like the other query properties it is an expression-bodied getter,
        /// so Config.CodLoja is read again on each access. The text ends inside an open where
        /// clause, which callers extend by appending " and ..." fragments.
        /// </summary>
        private string QueryEntrada => $@"
                    select *
                        from [CEntrada] a (nolock)
                        where a.[Romaneio.ID] is null
                            and a.[Emitente.Codigo] = '{_manager.Config.CodLoja}'
                    ";

        /// <summary>
        /// Fornece a query para itens de romaneio.
        /// </summary>
        public string QueryItem => $@"
                    select *
                        from [CItemSaida] a (nolock)
                        where a.[Saida.Emitente.CodigoLoja] = '{
                    _manager.Config.CodLoja
                }'
                    ";

        /// <summary>
        /// Inbound item query over CItemEntrada, scoped by Entrada.Emitente.Empresa.Codigo compared
        /// with the store code. Like QueryItem, it has no Romaneio.ID condition. GetItens appends
        /// an Entrada.ID filter to it when the outbound item query finds nothing.
        /// </summary>
        public string QueryItemEntrada => $@"
                    select *
                        from [CItemEntrada] a (nolock)
                        where a.[Entrada.Emitente.Empresa.Codigo] = '{_manager.Config.CodLoja}'
                    ";

        /// <summary>
        /// Inicianaliza a classe.
        /// </summary>
        public Consumivel() : this(new Manager())
        {
        }

        /// <summary>
        /// Inicializa a classe.
        /// </summary>
        /// <param name="pManager"></param>
        public Consumivel(Manager pManager)
        {
            // Stored as given. The parameterless constructor passes a newly created Manager
            // instead, and every query property and method in the class goes through this
            // instance.
            _manager = pManager;
        }

        /// <summary>
        /// Escapa aspas simples de um valor inserido em comando SQL.
        /// </summary>
        private static string EscaparSql(string valor) => valor?.Replace("'", "''");

        private List<entities.Consumivel> ConvertData(TableControl source)
        {
            // Status is read three times. Code 1 sets IndicaCancelada, 2 sets IndicaEncerrada and
            // 3 sets IndicaConferida, and any other code leaves all three false. Status itself
            // goes through ToEnum with StatusMovimentacao.Aberta as the second argument.
            // FilialDestinatario and FornecedorDestinatario are both filled from the same
            // Destinatario columns. This matters in Save, which checks
            // FornecedorDestinatario.Codigo first, so a record read here and saved back resolves
            // its destination through CEmpresa.
            var resultado = source.DataTable.Select()
                .ToList()
                .Select(item => new entities.Consumivel {
                        Codigo = $"{item["ID"]}".ToGuid(),
                        EntradaSaida = "",
                        StatusConsumivel = false,
                        ConsumivelSaida = true,
                        ClienteDestinatario = new entities.Cliente {
                            Codigo = $"{item["Consumidor.Codigo"]}",
                            Nome = item["Consumidor.Nome"].ToString()
                        },
                        Emissao = $"{item["Emissao"]}".ToDateTime(),
                        FatorPreco = 1,
                        Filial = new entities.Filial {
                            Codigo = $"{item["Emitente.CodigoLoja"]}",
                            Nome = $"{item["Emitente.Empresa.Nome"]}",
                            CNPJ = $"{item["Emitente.Empresa.CNPJ"]}"
                        },
                        FilialDestinatario = new entities.Filial {
                            Codigo = $"{item["Destinatario.Codigo"]}",
                            Nome = $"{item["Destinatario.Nome"]}",
                            CNPJ = $"{item["Destinatario.CNPJ"]}"
                        },
                        FornecedorDestinatario = new entities.Terceiro {
                            Codigo = $"{item["Destinatario.Codigo"]}",
                            Nome = $"{item["Destinatario.Nome"]}",
                            CNPJ = $"{item["Destinatario.CNPJ"]}"
                        },

                        //Status
                        IndicaCancelada = $"{item["Status"]}".ToInt32() == 1,
                        IndicaEncerrada = $"{item["Status"]}".ToInt32() == 2,
                        IndicaConferida = $"{item["Status"]}".ToInt32() == 3,
                        NotaFiscal = new entities.NotaFiscal {
                            Numero = $"{item["NotaFiscal.Codigo"]}".ToDefault(
                                $"{item["SugestaoNotaFiscal.Codigo"]}"),
                            Serie = new SerieNF {
                                Codigo = $"{item["NotaFiscal.Serie.Codigo"]}".ToDefault(
                                    $"{item["SugestaoNotaFiscal.CodigoSerie"]}"),
                                Especie = new entities.EspecieSerie {
                                    NumeroModeloFiscal =
                                        $"{item["NotaFiscal.Serie.Especie.NumeroModeloFiscal"]}".ToDefault(
                                            $"{item["SugestaoNotaFiscal.NumeroModeloFiscal"]}")
                                }
                            },
                            NaturezaOperacao = new NaturezaOperacao {
                                CFOP = $"{item["NaturezaOperacao.Codigo"]}",
                                Nome = $"{item["NaturezaOperacao.Nome"]}",
                                ID = $"{item["NaturezaOperacao.ID"]}".ToGuid()
                            },
                            Volume = new entities.NotaFiscal.VolumeNotaFiscal {
                                Quantidade = $"{item["SugestaoNotaFiscal.Volume.Quantidade"]}".ToInt32(),
                                Marca = $"{item["SugestaoNotaFiscal.Volume.Marca"]}",
                                Tipo = $"{item["SugestaoNotaFiscal.Volume.Tipo"]}"
                            }
                        },

                        Peso = $"{item["SugestaoNotaFiscal.Peso.Bruto"]}".ToDouble(),
                        Observacao = item["Notas"].ToString(),
                        Quantidade = $"{item["Quantidade"]}".ToInt32(),
                        Responsavel = item["Responsavel"].ToString(),
                        Valor = $"{item["ValorTotal"]}".ToDecimal(),
                        ValorNaoConferido = 0.00m,

                        Transportadora = new Transportadora {
                            ID = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.ID"]}".ToGuid(),
                            Nome = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.Nome"]}",
                            Codigo = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.Codigo"]}",
                            CNPJ = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.CNPJ"]}"
                        },
                        TipoFrete = new FreteAPagar {
                            Tipo = $"{item["SugestaoNotaFiscal.TipoFrete"]}"
                        },


                        DataSaida = $"{item["Emissao"]}".ToDateTime(),
                        IndicaPresencial = $"{item["IndicaPresencial"]}".ToBoolean(),
                        Frete = $"{item["SugestaoNotaFiscal.ValorFrete"]}".ToDecimal(),
                        Status = $"{item["Status"]}".ToEnum(StatusMovimentacao.Aberta)
                    }
                ).ToList();

            // The list keeps the row order of the result set. Invoice number, series code and
            // model number come from the NotaFiscal columns, with the SugestaoNotaFiscal columns
            // passed to ToDefault as the alternative. DataSaida repeats Emissao, and FatorPreco 1
            // and ValorNaoConferido 0 are constants.
            return resultado;
        }

        /// <summary>
        /// Inbound counterpart of ConvertData for CEntrada rows. ConsumivelSaida is false, the
        /// issuer comes from the Emitente.Codigo/Nome/CNPJ columns, and both destination objects
        /// come from the Destinatario.Empresa columns. Frete is fixed at 0 rather than read from a
        /// freight column. The status flags, ToDefault fallbacks, carrier and volume mapping are
        /// the same as in the outbound conversion.
        /// </summary>
        private List<entities.Consumivel> ConvertDataEntrada(TableControl source)
        {
            // Because Frete is set to 0 here, an inbound record loaded by Get and written back by
            // Save sends FreightAmount 0 to PurchaseInvoice unless the caller changes it first.
            var resultado = source.DataTable.Select()
                .ToList()
                .Select(item => new entities.Consumivel {
                        Codigo = $"{item["ID"]}".ToGuid(),
                        EntradaSaida = "",
                        StatusConsumivel = false,
                        ConsumivelSaida = false,
                        ClienteDestinatario = new entities.Cliente {
                            Codigo = $"{item["Consumidor.Codigo"]}",
                            Nome = item["Consumidor.Nome"].ToString()
                        },
                        Emissao = $"{item["Emissao"]}".ToDateTime(),
                        FatorPreco = 1,
                        Filial = new entities.Filial {
                            Codigo = $"{item["Emitente.Codigo"]}",
                            Nome = $"{item["Emitente.Nome"]}",
                            CNPJ = $"{item["Emitente.CNPJ"]}"
                        },
                        FilialDestinatario = new entities.Filial {
                            Codigo = $"{item["Destinatario.Empresa.Codigo"]}",
                            Nome = $"{item["Destinatario.Empresa.Nome"]}",
                            CNPJ = $"{item["Destinatario.Empresa.CNPJ"]}"
                        },
                        FornecedorDestinatario = new entities.Terceiro {
                            Codigo = $"{item["Destinatario.Empresa.Codigo"]}",
                            Nome = $"{item["Destinatario.Empresa.Nome"]}",
                            CNPJ = $"{item["Destinatario.Empresa.CNPJ"]}"
                        },

                        //Status
                        IndicaCancelada = $"{item["Status"]}".ToInt32() == 1,
                        IndicaEncerrada = $"{item["Status"]}".ToInt32() == 2,
                        IndicaConferida = $"{item["Status"]}".ToInt32() == 3,
                        NotaFiscal = new entities.NotaFiscal {
                            Numero = $"{item["NotaFiscal.Codigo"]}".ToDefault(
                                $"{item["SugestaoNotaFiscal.Codigo"]}"),
                            Serie = new SerieNF {
                                Codigo = $"{item["NotaFiscal.Serie.Codigo"]}".ToDefault(
                                    $"{item["SugestaoNotaFiscal.CodigoSerie"]}"),
                                Especie = new entities.EspecieSerie {
                                    NumeroModeloFiscal =
                                        $"{item["NotaFiscal.Serie.Especie.NumeroModeloFiscal"]}".ToDefault(
                                            $"{item["SugestaoNotaFiscal.NumeroModeloFiscal"]}")
                                }
                            },
                            NaturezaOperacao = new NaturezaOperacao {
                                CFOP = $"{item["NaturezaOperacao.Codigo"]}",
                                Nome = $"{item["NaturezaOperacao.Nome"]}",
                                ID = $"{item["NaturezaOperacao.ID"]}".ToGuid()
                            },
                            Volume = new entities.NotaFiscal.VolumeNotaFiscal {
                                Quantidade = $"{item["SugestaoNotaFiscal.Volume.Quantidade"]}".ToInt32(),
                                Marca = $"{item["SugestaoNotaFiscal.Volume.Marca"]}",
                                Tipo = $"{item["SugestaoNotaFiscal.Volume.Tipo"]}"
                            }
                        },

                        Peso = $"{item["SugestaoNotaFiscal.Peso.Bruto"]}".ToDouble(),
                        Observacao = item["Notas"].ToString(),
                        Quantidade = $"{item["Quantidade"]}".ToInt32(),
                        Responsavel = item["Responsavel"].ToString(),
                        Valor = $"{item["ValorTotal"]}".ToDecimal(),
                        ValorNaoConferido = 0.00m,

                        Transportadora = new Transportadora {
                            ID = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.ID"]}".ToGuid(),
                            Nome = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.Nome"]}",
                            Codigo = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.Codigo"]}",
                            CNPJ = $"{item["SugestaoNotaFiscal.Transportadora.Empresa.CNPJ"]}"
                        },
                        TipoFrete = new FreteAPagar {
                            Tipo = $"{item["SugestaoNotaFiscal.TipoFrete"]}"
                        },

                        DataSaida = $"{item["Emissao"]}".ToDateTime(),
                        IndicaPresencial = $"{item["IndicaPresencial"]}".ToBoolean(),
                        Frete = 0.00M,
                        Status = $"{item["Status"]}".ToEnum(StatusMovimentacao.Aberta)
                    }
                ).ToList();

            return resultado;
        }

        /// <summary>
        /// Builds outbound items one row at a time from a CItemSaida result. The parent Consumivel
        /// carries only Saida.ID, ItemFiscal.Codigo repeats the product code, and Grade stays null.
        /// Tamanhos starts as an empty list so the size query below can fill it.
        /// </summary>
        private List<ItemConsumivel> ConvertDataItem(TableControl source)
        {
            var itens = new List<ItemConsumivel>();
            foreach (var item in source.DataTable.Select().ToList()) {
                // Preco1 to Preco4 come from the net price columns PrecoLiquido1..4. Unitario and
                // Desconto take only the first price tier (PrecoUnitario1, DescontoUnitario1).
                // Variant code and name are right-trimmed before they become CorProduto, which
                // SaveItemConsumivel later uses as the variant key.
                var resultadoItem = new ItemConsumivel {
                    Codigo = $"{item["ID"]}".ToGuid(),
                    Consumivel = new entities.Consumivel {
                        Codigo = $"{item["Saida.ID"]}".ToGuid()
                    },
                    ItemFiscal = new ItemFiscal {
                        Codigo = $"{item["Produto.Codigo"]}"
                    },
                    Produto = new entities.Produto {
                        ID = $"{item["Produto.ID"]}".ToGuid(),
                        Codigo = $"{item["Produto.Codigo"]}",
                        Nome = $"{item["Produto.Nome"]}",
                    },
                    CorProduto = new CorProduto {
                        Codigo = $"{item["Variante.Codigo"]}".TrimEnd(),
                        Nome = $"{item["Variante.Nome"]}".TrimEnd()
                    },
                    Preco1 = $"{item["PrecoLiquido1"]}".ToDecimal(),
                    Preco2 = $"{item["PrecoLiquido2"]}".ToDecimal(),
                    Preco3 = $"{item["PrecoLiquido3"]}".ToDecimal(),
                    Preco4 = $"{item["PrecoLiquido4"]}".ToDecimal(),

                    Quantidade = $"{item["Quantidade"]}".ToInt32(),

                    Valor = $"{item["ValorTotal"]}".ToDecimal(),
                    Unitario = $"{item["PrecoUnitario1"]}".ToDecimal(),
                    Desconto = $"{item["DescontoUnitario1"]}".ToDecimal(),
                    DescontoPercentual = $"{item["PercentualDesconto"]}".ToDecimal(),
                    Tamanhos = new List<TamanhoConsumivel>(),
                    Grade = null
                };

                // Issues one extra query per item to read its size rows from CPosicaoSaida by the
                // item's Guid. Rows are ordered by the integer value of the position code, so
                // position 10 follows 9 instead of landing after 1 as a text sort would place it.
                var tamanhos = _manager.SqlQuery($@"
                    select *    
                        from [CPosicaoSaida] a (nolock) 
                        where [Item.ID] = '{resultadoItem.Codigo}' 
                        order by convert(int, [SKU.Posicao.Codigo])
                    ").DataTable;

                // Each size row becomes a TamanhoConsumivel whose Posicao is the integer form of
                // the position code. SaveItemConsumivel later compares that same value with
                // GridOfProductItem.Code when it writes SKU rows.
                foreach (var tam in tamanhos.Select().ToList())
                    resultadoItem.Tamanhos.Add(new TamanhoConsumivel {
                        Tamanho = new Tamanho {
                            Nome = $"{tam["SKU.Posicao.Nome"]}",
                            Posicao = $"{tam["SKU.Posicao.Codigo"]}".ToInt32()
                        },
                        Quantidade = $"{tam["Quantidade"]}".ToInt32()
                    });
                itens.Add(resultadoItem);
            }

            return itens;
        }

        /// <summary>
        /// Inbound version of ConvertDataItem. The parent link comes from Entrada.ID and size rows
        /// come from CPosicaoEntrada. The numeric position ordering and the field mapping are
        /// otherwise identical.
        /// </summary>
        private List<ItemConsumivel> ConvertDataItemEntrada(TableControl source)
        {
            var itens = new List<ItemConsumivel>();
            foreach (var item in source.DataTable.Select().ToList()) {
                var resultadoItem = new ItemConsumivel {
                    Codigo = $"{item["ID"]}".ToGuid(),
                    Consumivel = new entities.Consumivel {
                        Codigo = $"{item["Entrada.ID"]}".ToGuid()
                    },
                    ItemFiscal = new ItemFiscal {
                        Codigo = $"{item["Produto.Codigo"]}"
                    },
                    Produto = new entities.Produto {
                        ID = $"{item["Produto.ID"]}".ToGuid(),
                        Codigo = $"{item["Produto.Codigo"]}",
                        Nome = $"{item["Produto.Nome"]}",
                    },
                    CorProduto = new CorProduto {
                        Codigo = $"{item["Variante.Codigo"]}".TrimEnd(),
                        Nome = $"{item["Variante.Nome"]}".TrimEnd()
                    },
                    Preco1 = $"{item["PrecoLiquido1"]}".ToDecimal(),
                    Preco2 = $"{item["PrecoLiquido2"]}".ToDecimal(),
                    Preco3 = $"{item["PrecoLiquido3"]}".ToDecimal(),
                    Preco4 = $"{item["PrecoLiquido4"]}".ToDecimal(),

                    Quantidade = $"{item["Quantidade"]}".ToInt32(),

                    Valor = $"{item["ValorTotal"]}".ToDecimal(),
                    Unitario = $"{item["PrecoUnitario1"]}".ToDecimal(),
                    Desconto = $"{item["DescontoUnitario1"]}".ToDecimal(),
                    DescontoPercentual = $"{item["PercentualDesconto"]}".ToDecimal(),
                    Tamanhos = new List<TamanhoConsumivel>(),
                    Grade = null
                };

                var tamanhos = _manager.SqlQuery($@"
                    select *    
                        from [CPosicaoEntrada] a (nolock) 
                        where [Item.ID] = '{resultadoItem.Codigo}' 
                        order by convert(int, [SKU.Posicao.Codigo])
                    ").DataTable;

                foreach (var tam in tamanhos.Select().ToList())
                    resultadoItem.Tamanhos.Add(new TamanhoConsumivel {
                        Tamanho = new Tamanho {
                            Nome = $"{tam["SKU.Posicao.Nome"]}",
                            Posicao = $"{tam["SKU.Posicao.Codigo"]}".ToInt32()
                        },
                        Quantidade = $"{tam["Quantidade"]}".ToInt32()
                    });
                itens.Add(resultadoItem);
            }

            return itens;
        }

        /// <summary>
        /// For Guid.Empty, returns QueryItem unchanged. Otherwise it wraps QueryItem in a derived
        /// table named sw and filters it by InvoiceID. Conditions are collected with a leading "
        /// and ", and Substring(5) removes exactly those five characters, so " and a.InvoiceID =
        /// 'x'" becomes "a.InvoiceID = 'x'".
        /// </summary>
        public string GetQueryItem(System.Guid codigo)
        {
            var query = QueryItem;
            var where = "";

            if (codigo != System.Guid.Empty)
                where += $" and a.InvoiceID = '{codigo}'";

            if (!string.IsNullOrWhiteSpace(where))
                query = $"select * from ({query}) as sw where {where.Substring(5)}";

            return query;
        }

        /// <summary>
        /// Busca consumível por id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public entities.Consumivel Get(System.Guid id)
        {
            // Matches the id against either the record's own ID or its NotaFiscal.ID, so a caller
            // may pass either identifier. The same where fragment is then reused for the inbound
            // query.
            var query = Query;

            string where = $" and (ID = '{id}' or [NotaFiscal.ID] = '{id}')";
            
            query += where;
            
            var searchResult = _manager.SqlQuery(query);

            // Falls through to CEntrada only when the outbound result has no rows. If neither
            // query matches, ConvertDataEntrada returns an empty list and FirstOrDefault yields
            // null. If several rows match, only the first in result order is returned.
            if (searchResult.HasRows)
            {
                return ConvertData(searchResult).FirstOrDefault();
            }
            else
            {
                query = QueryEntrada + where;
                searchResult = _manager.SqlQuery(query);
                return ConvertDataEntrada(searchResult).FirstOrDefault();
            }
        }

        /// <summary>
        /// Busca itens do consumível por id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<ItemConsumivel> GetItens(System.Guid id)
        {
            // Uses the same outbound-then-inbound fallback as Get, but filters items by parent id:
            // CItemSaida rows whose Saida.ID matches, otherwise CItemEntrada rows whose Entrada.ID
            // matches. An id matching neither gives an empty list, not null. Each item found costs
            // one more query for its sizes.
            var query = QueryItem;

            var where = $" and ([Saida.ID]  = '{id}' ) ";
            query += where;

            var searchResult = _manager.SqlQuery(query);
            if (searchResult.HasRows)
            {
                return ConvertDataItem(searchResult);
            }

            where = $" and ([Entrada.ID]  = '{id}') ";
            query = QueryItemEntrada + where;

            searchResult = _manager.SqlQuery(query);
            return ConvertDataItemEntrada(searchResult);
        }

        /// <summary>
        /// Lists the access keys referenced by an invoice as the union of SaleInvoiceReference and
        /// PurchaseInvoiceReference rows. An invoice matches when consumivelID equals its own ID or
        /// its InvoiceID column. Because the query uses union all, a key present on both sides
        /// appears twice. Each tuple is (reference row ID, key or null, key as text); the first
        /// element is the id DeleteNotaFiscalReferenciada expects.
        /// </summary>
        public List<System.Tuple<string, string, string>> GetNotaFiscalReferenciada(string consumivelID)
        {
            var query = $@"
                SELECT 
                        A.ID,
	                    chave_nfe = a.InvoiceKey  , 
	                    CHAVE_ACESSO = a.InvoiceKey
                    FROM SaleInvoiceReference A 
                    join saleinvoice b on a.SaleInvoiceID = b.id
                    WHERE (a.SaleInvoiceID = '{EscaparSql(consumivelID)}'  or b.InvoiceID = '{EscaparSql(consumivelID)}')
                    union all
					
					SELECT 
                        A.ID,
	                    chave_nfe = a.InvoiceKey  , 
	                    CHAVE_ACESSO = a.InvoiceKey
                    FROM PurchaseInvoiceReference A
                    join Purchaseinvoice b on a.PurchaseInvoiceID = b.id
                    WHERE   (a.PurchaseInvoiceID = '{EscaparSql(consumivelID)}'  or b.InvoiceID = '{EscaparSql(consumivelID)}')
            ";

            var buscar = _manager.SqlQuery(query);
            List<System.Tuple<string, string, string>> retorno = new List<System.Tuple<string, string, string>>();
            foreach (DataRow row in buscar.DataTable.Rows)
            {
                string id = row["ID"].ToString();
                // The column is aliased chave_nfe but read as CHAVE_NFE, which works because
                // DataRow name lookup falls back to a case-insensitive match. For a DBNull key
                // this tuple element is null, while the third element, read with ToString, becomes
                // an empty string for the same row.
                string chaveNFe = row["CHAVE_NFE"] == System.DBNull.Value ? null : row["CHAVE_NFE"].ToString();
                string chaveAcesso = row["CHAVE_ACESSO"].ToString();
                retorno.Add( new System.Tuple<string, string, string>(id, chaveNFe, chaveAcesso) );
            }

            return retorno;
        }


        /// <summary>
        /// Runs LX_CONSUMIVEL_IMPOSTOS for the record id and maps each returned row to an
        /// ImpostoItemValores by its snake_case column names. An empty result counts as an error:
        /// the method throws instead of returning an empty list. The catch rethrows the same
        /// exception, so callers get either a filled list or an exception.
        /// </summary>
        public List<ImpostoItemValores> GetImpostoValores(string consumivelID)
        {
            try
            {
                var query = $"exec LX_CONSUMIVEL_IMPOSTOS '{EscaparSql(consumivelID)}'";
                var resultadoBuscaImpostos = _manager.SqlQuery(query);
                if (resultadoBuscaImpostos.HasRows)
                {
                    List<ImpostoItemValores> impostos = new List<ImpostoItemValores>();
                    foreach (System.Data.DataRow row in resultadoBuscaImpostos.DataTable.Rows)
                    {
                        // Conversions run on the raw column objects. SubItemTamanho, IDImposto and
                        // Incidencia become integers, while the rate, tax value and tax base
                        // become decimals.
                        ImpostoItemValores imposto = new ImpostoItemValores
                        {
                            Codigo = row["codigo"].ToString()
                            , NomeImposto = row["nome_imposto"].ToString()
                            , ItemImpressao = row["item_impressao"].ToString()
                            , SubItemTamanho = row["sub_item_tamanho"].ToInt32()
                            , IDImposto = row["id_imposto"].ToInt32()
                            , TaxaImposto = row["taxa_imposto"].ToDecimal()
                            , Incidencia = row["incidencia"].ToInt32()
                            , ValorImposto = row["valor_imposto"].ToDecimal()
                            , BaseImposto = row["base_imposto"].ToDecimal()
                        };
                        impostos.Add(imposto);
                    }
                    return impostos;
                }
                throw new System.Exception("Não há itens de impostos para mostrar.");
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves each business code to the identifier the scalar function
        /// dbo.GetComposicaoImposto takes, and returns the function's single value as a nullable
        /// int. tipo_operacao selects the fiscal operation group and operacao_fiscal the fiscal
        /// product group. indicador_cfop selects the CCodigoFiscalOperacao row. filial_nome and
        /// nome_cliente resolve the origin and destination companies, both by CFilial company name.
        /// codigo_cliente resolves a consumer contact, and codigo_filial is passed through as text.
        /// </summary>
        public int? GetExcecaoImposto(string tipo_operacao, string codigo_cliente, string indicador_cfop, string filial_nome, string data, string tributo_origem, string natureza_operacao
            , string produto, string nome_cliente, string operacao_fiscal, string codigo_filial)
        {
            // A lookup that matches no row leaves its variable null, and the function still runs
            // with that null. @tipoItem is fixed at 0. data is placed as text into a datetime
            // variable, so it must be in a form SQL Server can convert.
            var query = $@"
                declare 
	                @emissaoDocumento datetime,
	                @naturezaOperacaoID uniqueidentifier,
	                @grupoFiscalOperacaoID uniqueidentifier,
	                @grupoFiscalProdutoID uniqueidentifier,
	                @empresaOrigemID uniqueidentifier,
	                @empresaDestinoID uniqueidentifier,
	                @consumidorDestinoID uniqueidentifier,
	                @origemTributoID uniqueidentifier,
	                @codigoFiscalOperacao varchar(8),
	                @codigoLoja varchar(36),
	                @produtoID uniqueidentifier,
	                @tipoItem int

                set @emissaoDocumento = '{EscaparSql(data)}'
                set @naturezaOperacaoID = (select id from CNaturezaOperacao (nolock) where Codigo = '{EscaparSql(natureza_operacao)}')                
                set @grupoFiscalOperacaoID = (select id from CGrupoFiscalOperacao (nolock) where Codigo = '{EscaparSql(tipo_operacao)}')
                set @grupoFiscalProdutoID = (select id from CGrupoFiscalProduto (nolock) where Codigo = '{EscaparSql(operacao_fiscal)}')
                set @empresaOrigemID = (select [Empresa.ID] from CFilial (nolock) where [Empresa.Nome] = '{EscaparSql(filial_nome)}')
                set @empresaDestinoID = (select [Empresa.ID] from CFilial (nolock) where [Empresa.Nome] = '{EscaparSql(nome_cliente)}')
                set @consumidorDestinoID = (select [Contato.ID] from CConsumidor (nolock) where [Contato.Codigo]='{EscaparSql(codigo_cliente)}')
	            set @origemTributoID = (select ID from COrigemTributo (nolock) where codigo = '{EscaparSql(tributo_origem)}')
	            set @codigoFiscalOperacao = (select id from CCodigoFiscalOperacao (nolock) where Codigo = '{EscaparSql(indicador_cfop)}')
	            set @codigoLoja = '{EscaparSql(codigo_filial)}'
	            set @produtoID = (select ID from CProduto (nolock) where Codigo = '{EscaparSql(produto)}')
	            set @tipoItem = 0 /* produto */

                select [dbo].[GetComposicaoImposto] (
	                @emissaoDocumento,
	                @naturezaOperacaoID,
	                @grupoFiscalOperacaoID,
	                @grupoFiscalProdutoID,
	                @empresaOrigemID,
	                @empresaDestinoID,
	                @consumidorDestinoID,
	                @origemTributoID,
	                @codigoFiscalOperacao,
	                @codigoLoja,
	                @produtoID,
	                @tipoItem)
                ";

            // SqlQueryUniq returns the function result as text, and ToInt32Nullable converts it to
            // the nullable return value.
            var retorno = _manager.SqlQueryUniq(query).ToInt32Nullable();

            return retorno;
        }

        /// <summary>
        /// Salva o consumivel.
        /// </summary>
        /// <param name="item"></param>
        public entities.Consumivel Save(entities.Consumivel item)
        {
            // Both destination ids start as Guid.Empty, not null. Each branch below sets one of
            // them to null and the other to a lookup result. When no destination code is filled,
            // both stay Guid.Empty and are written that way. idClienteDestinatario.HasValue then
            // stays true, which selects the F prefix for a generated number.
            System.Guid? idClienteDestinatario = System.Guid.Empty;
            System.Guid? idFilialDestinatario = System.Guid.Empty;
            string resultadoQuery = string.Empty;
            // A non-empty Codigo marks an existing record and sends every later step down the
            // update path. An empty Codigo gets a new Guid here, before any SQL runs, so the
            // Object row, the invoice header and the returned entity all share that id.
            var cadastroAlterado =item.Codigo != System.Guid.Empty;
            item.Codigo = item.Codigo == System.Guid.Empty ? System.Guid.NewGuid() : item.Codigo;

            // Looks up the issuer's company id in CFilial by store code. It is written as
            // BusinessUnitOriginID on sales and as BusinessPartnerOriginID on purchases.
            var idFilialEmpresa = _manager.SqlQueryUniq($"select a.[Empresa.ID] from [CFilial] a (nolock) where CodigoLoja = '{EscaparSql(item.Filial.Codigo)}'").ToGuidNullable();
            
            //destinatario
            if (!string.IsNullOrEmpty(item.FornecedorDestinatario?.Codigo))
            {
                // Destination codes are checked in precedence order. A supplier code is checked
                // first and resolved in CEmpresa, then a customer code resolved in CContato, then
                // a branch code resolved to its company through CFilial. The supplier and branch
                // cases both fill idFilialDestinatario, and the customer case fills
                // idClienteDestinatario.
                idClienteDestinatario = null;
                idFilialDestinatario = _manager.SqlQueryUniq($"select a.[ID] from [CEmpresa] a (nolock) where a.[Codigo] = '{EscaparSql(item.FornecedorDestinatario.Codigo)}'").ToGuidNullable();
            }
            else if (!string.IsNullOrEmpty(item.ClienteDestinatario.Codigo))
            {
                idFilialDestinatario = null;
                idClienteDestinatario = _manager.SqlQueryUniq($"select a.[ID] from [CContato] a (nolock) where a.[Codigo] = '{EscaparSql(item.ClienteDestinatario.Codigo)}' ").ToGuidNullable();
            }
            // tranferencia ou tradicional filial destino
            else if (!string.IsNullOrEmpty(item.FilialDestinatario?.Codigo)) {
                idClienteDestinatario = null;
                idFilialDestinatario = _manager.SqlQueryUniq($"select a.[Empresa.ID] from [CFilial] a (nolock) where CodigoLoja = '{EscaparSql(item.FilialDestinatario?.Codigo)}'").ToGuidNullable();
            }

            // Carrier id, natureza id, its fiscal group and the group's TipoMovimentacao each come
            // from a separate scalar query. The CFOP code is looked up three times in
            // CNaturezaOperacao.
            var idTransportadora =
                _manager.SqlQueryUniq(
                        $"select a.[ID] from [CEmpresa] a (nolock) where a.[Codigo] = '{EscaparSql(item.Transportadora.Codigo)}'")
                    .ToGuidNullable();

            var idOperacaoFiscal = _manager.SqlQueryUniq(
                    $"select a.ID from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)}'")
                .ToGuidNullable();
            var idGrupoFiscal = _manager.SqlQueryUniq(
                    $"select a.[GrupoFiscalOperacao.ID] from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)}'")
                .ToGuidNullable();
            // ehVenda decides the whole write path: true writes a SaleInvoice header and false
            // writes a PurchaseInvoice header. For new records it also selects which of the two
            // fixed ClassID values goes on the Object row.
            var ehVenda = _manager.SqlQueryUniq(
                    $"select a.[GrupoFiscalOperacao.TipoMovimentacao] from [CNaturezaOperacao] a (nolock) where a.[Codigo] = '{EscaparSql(item.NotaFiscal.NaturezaOperacao.CFOP)}'")
                .ToBoolean();
            
            // An unknown natureza code (no id, an empty id, or no fiscal group) stops the save
            // before any statement is built or executed, so nothing is written.
            if (idOperacaoFiscal == null || idOperacaoFiscal == System.Guid.Empty || idGrupoFiscal == null)
                throw new System.Exception($"Necessário inserir a Natureza de Operação, a natureza de codigo {item.NotaFiscal.NaturezaOperacao.CFOP} não foi encontrada no banco de dados.");

            // Builds the Object row shared by both invoice kinds. Name and Description are set to
            // empty on every save, and the where item on ID is used when the update form is
            // generated for an existing record.
            var query = new DataQuery("Object");
            query.AddColumnItem(new PairColumnValue("ID", item.Codigo, true));
            query.AddColumnItem(new PairColumnValue("Name", string.Empty));
            query.AddColumnItem(new PairColumnValue("Description", string.Empty));

            // se não for alteração de cadastro, gera numeração
            if (cadastroAlterado == false) {
                // New records only: a document number is generated here and stored both in
                // item.NotaFiscal.Numero, where the caller sees it, and in Object.Code.
                var time = System.DateTime.Now;
                // seconds is the time elapsed since the start of the current hour, from 0 to 3599.
                // At 20 minutes 34 seconds past the hour it is 20*60+34 = 1234.
                var seconds = (int)(time - new System.DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0)).TotalSeconds;
                // The number is the concatenation of F or L, a year letter counted from 2000
                // (offset 5 gives F), a month letter (3 gives C), and the day as a digit below 10
                // or a letter from 10 up (5 gives 5, 12 gives C). Then come an hour letter (14
                // gives O) and the seconds in uppercase hex (1234 gives 4D2). With an F prefix the
                // example yields FFC5O4D2. Records created in the same second with the same prefix
                // get the same number.
                item.NotaFiscal.Numero = $"{(idClienteDestinatario.HasValue ? "F" : "L")}{((char)(65 + (System.DateTime.Today.Year - 2000)))}{((char)(64 + System.DateTime.Today.Month))}{(System.DateTime.Today.Day < 10 ? (char)(48 + System.DateTime.Today.Day) : (char)(55 + System.DateTime.Today.Day))}{((char)(65 + (System.DateTime.Now.Hour)))}{seconds.ToString("X").ToUpper()}";
                query.AddColumnItem(new PairColumnValue("Code", $"{item.NotaFiscal.Numero}"));
                // ClassID is chosen only by ehVenda. CreatedByID uses the same fixed id as
                // ModifiedByID below, and CreatedOn is written only when the record is new.
                if (ehVenda)
                    query.AddColumnItem(new PairColumnValue("ClassID", "6D237800-9C14-4D5D-846C-206921C59A7F"));
                else
                    query.AddColumnItem(new PairColumnValue("ClassID", "24E8D07C-5311-48C4-A442-000954A6216A"));
                query.AddColumnItem(new PairColumnValue("CreatedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
                query.AddColumnItem(new PairColumnValue("CreatedOn", System.DateTime.Now.ToSqlString()));        
            }

            // The modification stamp is written on both paths. On update, the column list lacks
            // Code, ClassID and the creation fields.
            query.AddColumnItem(new PairColumnValue("ModifiedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
            query.AddColumnItem(new PairColumnValue("ModifiedOn", System.DateTime.Now.ToSqlString()));
            query.AddWhereItem(new PairColumnValue("ID", item.Codigo));

            // saleInvoice holds whichever header statement applies, SaleInvoice or
            // PurchaseInvoice, so the transaction text below treats both the same way.
            DataQuery saleInvoice;

            if (ehVenda)
            {
                // On the sale header, the issuer goes to BusinessUnitOriginID and the destination
                // company to BusinessPartnerDestinationID. Frete falls back to 0 through
                // GetValueOrDefault. FreightTypeCode falls back to 9 when TipoFrete or its text is
                // missing or does not convert. Date falls back to the current time when Emissao is
                // null.
                saleInvoice = new DataQuery("SaleInvoice");
                saleInvoice.AddColumnItem(new PairColumnValue("ID", item.Codigo, true));
                saleInvoice.AddColumnItem(new PairColumnValue("BusinessUnitOriginID", idFilialEmpresa));
                saleInvoice.AddColumnItem(new PairColumnValue("BusinessPartnerDestinationID", idFilialDestinatario));
                saleInvoice.AddColumnItem(new PairColumnValue("ConsumerID", idClienteDestinatario));
                saleInvoice.AddColumnItem(new PairColumnValue("Responsavel", item.Responsavel));
                saleInvoice.AddColumnItem(new PairColumnValue("FreightAmount", item.Frete.GetValueOrDefault()));
                saleInvoice.AddColumnItem(new PairColumnValue("FreightTypeCode", item.TipoFrete?.Tipo?.ToInt32Nullable() ?? 9));
                saleInvoice.AddColumnItem(new PairColumnValue("Date", item.Emissao ?? System.DateTime.Now));
                // Status flags are tested in the order cancelada, encerrada, conferida and mapped
                // to 1, 2 and 3, the same codes ConvertData reads back. With no flag set, the
                // header is written with 2.
                if (item.IndicaCancelada) 
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 1));
                else if (item.IndicaEncerrada) 
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 2));
                else if (item.IndicaConferida)
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 3));
                else
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 2)); 
               
                saleInvoice.AddColumnItem(new PairColumnValue("ShipperID", idTransportadora));
                saleInvoice.AddColumnItem(new PairColumnValue("TaxOperationID", idOperacaoFiscal));
                // Subtotal and Total both take item.Valor. Discount rate, total discount, charges,
                // commission rate and manager rate are written as 0.
                saleInvoice.AddColumnItem(new PairColumnValue("TotalQtty", item.Quantidade));
                saleInvoice.AddColumnItem(new PairColumnValue("DiscountRate", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("TotalDiscount", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("TotalCharges", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("Subtotal", item.Valor));
                saleInvoice.AddColumnItem(new PairColumnValue("Total", item.Valor));
                saleInvoice.AddColumnItem(new PairColumnValue("presence", item.IndicaPresencial.GetValueOrDefault()));

                saleInvoice.AddColumnItem(new PairColumnValue("VolumeQuantity", item.NotaFiscal?.Volume?.Quantidade));
                saleInvoice.AddColumnItem(new PairColumnValue("VolumeKind", item.NotaFiscal?.Volume?.Tipo));
                saleInvoice.AddColumnItem(new PairColumnValue("VolumeBrand", item.NotaFiscal?.Volume?.Marca));

                // The invoice identity fields come from NotaFiscal, so for a new record
                // InvoiceCode is the number generated above. The model number prefers
                // NotaFiscal.NumeroModeloFiscal and falls back to
                // Serie.Especie.NumeroModeloFiscal, which is where ConvertData stores it.
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceeDocKey", item.NotaFiscal?.NFE?.Chave));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceCode", item.NotaFiscal?.Numero));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceSerieCode", item.NotaFiscal?.Serie?.Codigo));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceSerieModelNumber",
                    item.NotaFiscal?.NumeroModeloFiscal
                    ?? item.NotaFiscal?.Serie?.Especie?.NumeroModeloFiscal));

                saleInvoice.AddColumnItem(new PairColumnValue("CommissionRate", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("ManagerRate", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("IndicaDevolucao", false));
                saleInvoice.AddColumnItem(new PairColumnValue("IndicaTransferencia", false));

                saleInvoice.AddWhereItem(new PairColumnValue("ID", item.Codigo.ToString()));
            } else
            {
                // The purchase header mirrors the sale header, using BusinessPartnerOriginID for
                // the issuer and BusinessUnitDestinationID for the destination company. Frete and
                // FreightTypeCode are passed as they are, without the sale path's fallbacks, and
                // CommissionRate and ManagerRate are not set.
                saleInvoice = new DataQuery("PurchaseInvoice");
                saleInvoice.AddColumnItem(new PairColumnValue("ID", item.Codigo, true));
                saleInvoice.AddColumnItem(new PairColumnValue("BusinessPartnerOriginID", idFilialEmpresa));
                saleInvoice.AddColumnItem(new PairColumnValue("BusinessUnitDestinationID", idFilialDestinatario));
                saleInvoice.AddColumnItem(new PairColumnValue("ConsumerID", idClienteDestinatario));
                saleInvoice.AddColumnItem(new PairColumnValue("Responsavel", item.Responsavel));
                saleInvoice.AddColumnItem(new PairColumnValue("FreightAmount", item.Frete));
                saleInvoice.AddColumnItem(new PairColumnValue("FreightTypeCode", item.TipoFrete?.Tipo?.ToInt32Nullable()));
                saleInvoice.AddColumnItem(new PairColumnValue("Date", item.Emissao ?? System.DateTime.Now));
                if (item.IndicaCancelada) 
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 1));
                else if (item.IndicaEncerrada) 
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 2));
                else if (item.IndicaConferida)
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 3));
                else
                    saleInvoice.AddColumnItem(new PairColumnValue("StatusMovimentacao", 2));
                saleInvoice.AddColumnItem(new PairColumnValue("ShipperID", idTransportadora));
                saleInvoice.AddColumnItem(new PairColumnValue("TaxOperationID", idOperacaoFiscal));
                saleInvoice.AddColumnItem(new PairColumnValue("TotalQtty", item.Quantidade));
                saleInvoice.AddColumnItem(new PairColumnValue("DiscountRate", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("TotalDiscount", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("TotalCharges", 0));
                saleInvoice.AddColumnItem(new PairColumnValue("Subtotal", item.Valor));
                saleInvoice.AddColumnItem(new PairColumnValue("Total", item.Valor));

                saleInvoice.AddColumnItem(new PairColumnValue("VolumeQuantity", item.NotaFiscal?.Volume?.Quantidade));
                saleInvoice.AddColumnItem(new PairColumnValue("VolumeKind", item.NotaFiscal?.Volume?.Tipo));
                saleInvoice.AddColumnItem(new PairColumnValue("VolumeBrand", item.NotaFiscal?.Volume?.Marca));

                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceeDocKey", item.NotaFiscal?.NFE?.Chave));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceCode", item.NotaFiscal?.Numero));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceSerieCode", item.NotaFiscal?.Serie?.Codigo));
                saleInvoice.AddColumnItem(new PairColumnValue("InvoiceSerieModelNumber",
                    item.NotaFiscal?.NumeroModeloFiscal
                    ?? item.NotaFiscal?.Serie?.Especie?.NumeroModeloFiscal));

                saleInvoice.AddColumnItem(new PairColumnValue("presence", item.IndicaPresencial.GetValueOrDefault()));

                saleInvoice.AddColumnItem(new PairColumnValue("IndicaDevolucao", false));
                saleInvoice.AddColumnItem(new PairColumnValue("IndicaTransferencia", false));

                saleInvoice.AddWhereItem(new PairColumnValue("ID", item.Codigo.ToString()));
            }

            // Both statements go into one T-SQL batch inside a transaction, with the Object row
            // first and the header second. The catch block rolls back and re-raises the server
            // message with raiserror, so a failure in either statement leaves neither written and
            // surfaces as an exception from SqlExecute.
            if (cadastroAlterado) {
                resultadoQuery = $@"
                    begin try
                        begin transaction
                        {query.UpdateString()}
                        {saleInvoice.UpdateString()}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ";
            }
            else
            {
                // The insert path uses the same order: the Object row is inserted before the
                // header row that shares its ID.
                resultadoQuery = $@"
                    begin try
                        begin transaction
                        {query.InsertString()}
                        {saleInvoice.InsertString()}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ";
            }

            // Any execution error is rethrown as DataAccessLayerException, with the server message
            // appended and the original exception as inner. On success the same item instance is
            // returned, now carrying its Codigo and, for new records, the generated number.
            try { _manager.SqlExecute(resultadoQuery); }
            catch (System.Exception ex)
            {
                throw new System.DataAccessLayerException("Não foi possível salvar a nota. " + ex.Message,ex);
            }

            return item;
        }

        /// <summary>
        /// Upserts one item of an already saved record, together with its size rows, in a single
        /// transaction. ConsumivelSaida selects the SaleInvoiceItem/SaleInvoiceSKU tables or the
        /// PurchaseInvoiceItem/PurchaseInvoiceSKU tables. An item is identified by invoice id,
        /// product code and variant code, so a second call with the same product and variant
        /// overwrites quantity and prices instead of adding a row.
        /// </summary>
        public ItemConsumivel SaveItemConsumivel(entities.Consumivel consumivel, ItemConsumivel item)
        {
            var querySKU = "";
            var queryItem = "";
            // Product and variant codes are escaped once here and reused in every item and SKU
            // statement below.
            var codigoProduto = EscaparSql(item.Produto.Codigo);
            var codigoCor = EscaparSql(item.CorProduto.Codigo);
            
            if (consumivel.ConsumivelSaida) {
                // Runs the update first and inserts only when @@ROWCOUNT is 0. Amount is
                // Quantidade * Preco1 computed in C#, so 3 at 10.50 gives 31.50. UnitPrice1 and
                // NetPrice1 both take Preco1, while the second to fourth prices and all discounts
                // are 0. Arguments {6} to {9} repeat the invoice, product and variant keys for the
                // insert subselects, and Sequence is always 0.
                queryItem = string.Format(@"
                        UPDATE s
                        SET
                            ProductID = c.ID,
	                        ProductVariantID = b.ID,
	                        Qtty = '{0}',
	                        UnitPrice1 = '{1}',
	                        Amount = '{2}'
                        FROM SaleInvoiceItem s
	                        INNER JOIN ProductVariant b ON b.ID = s.ProductVariantID
	                        INNER JOIN Product c ON c.ID = s.ProductID
	                        INNER JOIN [Object] c1 ON c1.id = c.id 
	                        INNER JOIN SaleInvoice e ON e.id = s.SaleInvoiceID
	                        INNER JOIN [Object] e1 ON e1.id = e.id
                        WHERE e1.id = '{3}' AND c1.Code = '{4}' AND b.code = '{5}'

                        IF(@@ROWCOUNT = 0)
                        BEGIN
	                        INSERT INTO SaleInvoiceItem
		                        (ID, SaleInvoiceID, ProductID, ProductVariantID, Sequence, Qtty, 
                                UnitPrice1, UnitPrice2, UnitPrice3, UnitPrice4, NetPrice1, NetPrice2, NetPrice3 ,NetPrice4, Amount,
                                UnitDiscount1,UnitDiscount2,UnitDiscount3,UnitDiscount4, DiscountRate)
	                        SELECT 
		                        NEWID(), 
		                        SaleInvoiceID = (SELECT a.id FROM SaleInvoice a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.id = '{6}'),
                                ProductID = (SELECT a.id FROM Product a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{7}'),
                                ProductVariantID = (SELECT a.id FROM ProductVariant a 
							                        INNER JOIN Product b on b.ID = a.ProductID 
							                        INNER JOIN [Object] b1 on b.ID = b1.ID
							                        WHERE b1.code = '{8}' and a.Code = '{9}'),
                               
                                Sequence = '0',
		                        Qtty = '{10}',
		                        UnitPrice1 = '{11}',
                                UnitPrice2 = '0',
								UnitPrice3 = '0',
								UnitPrice4 = '0',
                                NetPrice1 = '{12}',
                                NetPrice2 = '0',
								NetPrice3 = '0',
								NetPrice4 = '0',
                                Amount = '{13}', 
                                UnitDiscount1 = '0',
                                UnitDiscount2 = '0',
								UnitDiscount3 = '0',
								UnitDiscount4 = '0',
                                DiscountRate = 0
		                        
                        END",
                    item.Quantidade, item.Preco1.ToSqlString(), (item.Quantidade * item.Preco1).ToSqlString(),
                    consumivel.Codigo, codigoProduto, codigoCor,
                    consumivel.Codigo, codigoProduto, codigoProduto, codigoCor,
                    item.Quantidade, item.Preco1.ToSqlString(), item.Preco1.ToSqlString(), (item.Quantidade * item.Preco1).ToSqlString());

                // Appends one update-or-insert block per size. A SKU row is matched by invoice,
                // product code, variant code and a GridOfProductItem.Code equal to
                // Tamanho.Posicao, so Posicao 3 targets the grid item coded 3. A null Tamanhos
                // list skips this step and saves the item alone.
                item.Tamanhos?.ForEach(s => {
                    // The insert looks up the SaleInvoiceItem by invoice, product and variant, so
                    // in the batch these blocks must come after queryItem.
                    querySKU += $@" update s
                                    set 
                                        SKUID = a.id,
                                        Qtty = '{s.Quantidade}',
	                                    ModifiedOn = GETDATE()
                                    from SaleInvoiceSKU s
	                                    join sku a on a.ID = s.SKUID 
	                                    join ProductVariant b on b.ID = a.ProductVariantID
	                                    join Product c on c.ID = a.ProductID
	                                    join [Object] c1 on c1.id = c.id 
	                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
	                                    join SaleInvoiceItem e on e.ID = s.SaleInvoiceItemID
	                                    join SaleInvoice f on f.ID = e.SaleInvoiceID
	                                    join [Object] f1 on f.ID = f1.ID
                                    where f1.ID = '{consumivel.Codigo}' and c1.Code = '{codigoProduto}' and b.code = '{codigoCor}' and d.Code = '{s.Tamanho.Posicao}'

                                    if(@@rowcount = 0)
                                    begin
	                                    insert into SaleInvoiceSKU 
		                                    (ID, SaleInvoiceItemID, SKUID, Qtty, CreatedOn, ModifiedOn)
	                                    select 
		                                    newid(), 
		                                    SaleInvoiceItemID = (select a.id from SaleInvoiceItem a
			                                                    join SaleInvoice b on b.ID = a.SaleInvoiceID
			                                                    join [Object] b1 on b1.ID = b.ID
			                                                    join ProductVariant c on c.ID = a.ProductVariantID
			                                                    join Product d on d.ID = a.ProductID
			                                                    join object d1 on d1.id = d.id
			                                                    where b1.ID = '{consumivel.Codigo}' and d1.Code = '{codigoProduto}' and c.code = '{codigoCor}'),
		                                    SKUID = (select a.id from sku a 
					                                    join ProductVariant b on b.ID = a.ProductVariantID
					                                    join Product c on c.ID = a.ProductID
					                                    join object c1 on c1.id = c.id 
					                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                                    where c1.Code = '{codigoProduto}' and b.code = '{codigoCor}' and d.Code = '{s.Tamanho.Posicao}'),
		                                    Qtty = '{s.Quantidade}',
		                                    CreatedOn = GETDATE(),
		                                    ModifiedOn = GETDATE()                   
                                    end"; });
            }
            else
            {
                // Purchase version of the item upsert, with the same keys and price rules. It
                // additionally sets DeliveredAmount and DeliveredQtty equal to the amount and the
                // quantity. Placeholders {3} and {4} are those delivered values in the update, and
                // {16} and {17} in the insert.
                queryItem = string.Format(@"
                        UPDATE s
                        SET
                            ProductID = c.ID,
	                        ProductVariantID = b.ID,
	                        Qtty = '{0}',
	                        UnitPrice1 = '{1}',
	                        Amount = '{2}',
                            DeliveredAmount = '{3}',
							DeliveredQtty = '{4}'
                        FROM PurchaseInvoiceItem s
	                        INNER JOIN ProductVariant b ON b.ID = s.ProductVariantID
	                        INNER JOIN Product c ON c.ID = s.ProductID
	                        INNER JOIN [Object] c1 ON c1.id = c.id 
	                        INNER JOIN PurchaseInvoice e ON e.id = s.PurchaseInvoiceID
	                        INNER JOIN [Object] e1 ON e1.id = e.id
                        WHERE e1.id = '{5}' AND c1.Code = '{6}' AND b.code = '{7}'

                        IF(@@ROWCOUNT = 0)
                        BEGIN
	                        INSERT INTO PurchaseInvoiceItem
		                        (ID, PurchaseInvoiceID, ProductID, ProductVariantID, Sequence, Qtty, 
                                UnitPrice1, UnitPrice2, UnitPrice3, UnitPrice4, NetPrice1, NetPrice2, NetPrice3 ,NetPrice4, Amount,
                                UnitDiscount1,UnitDiscount2,UnitDiscount3,UnitDiscount4, DiscountRate,
                                DeliveredAmount,DeliveredQtty )
	                        SELECT 
		                        NEWID(), 
		                        PurchaseInvoiceID = (SELECT a.id FROM PurchaseInvoice a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.id = '{8}'),
                                ProductID = (SELECT a.id FROM Product a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{9}'),
                                ProductVariantID = (SELECT a.id FROM ProductVariant a 
							                        INNER JOIN Product b on b.ID = a.ProductID 
							                        INNER JOIN [Object] b1 on b.ID = b1.ID
							                        WHERE b1.code = '{10}' and a.Code = '{11}'),
                               
                                Sequence = '0',
		                        Qtty = '{12}',
		                        UnitPrice1 = '{13}',
                                UnitPrice2 = '0',
								UnitPrice3 = '0',
								UnitPrice4 = '0',
                                NetPrice1 = '{14}',
                                NetPrice2 = '0',
								NetPrice3 = '0',
								NetPrice4 = '0',
                                Amount = '{15}', 
                                UnitDiscount1 = '0',
                                UnitDiscount2 = '0',
								UnitDiscount3 = '0',
								UnitDiscount4 = '0',
                                DiscountRate = 0,
                                DeliveredAmount = '{16}',
							    DeliveredQtty = '{17}'
		                        
                        END",
                    item.Quantidade, item.Preco1.ToSqlString(), (item.Quantidade * item.Preco1).ToSqlString(),
                    (item.Quantidade * item.Preco1).ToSqlString(), item.Quantidade,
                    consumivel.Codigo, codigoProduto, codigoCor,
                    consumivel.Codigo, codigoProduto, codigoProduto, codigoCor,
                    item.Quantidade, item.Preco1.ToSqlString(), item.Preco1.ToSqlString(), (item.Quantidade * item.Preco1).ToSqlString(),
                    (item.Quantidade * item.Preco1).ToSqlString(), item.Quantidade);

                // Purchase size rows follow the same matching and update-or-insert rules against
                // PurchaseInvoiceSKU and PurchaseInvoiceItem.
                item.Tamanhos?.ForEach(s => {
                    querySKU += $@" update s
                                    set 
                                        SKUID = a.id,
                                        Qtty = '{s.Quantidade}',
	                                    ModifiedOn = GETDATE()
                                    from PurchaseInvoiceSKU s
	                                    join sku a on a.ID = s.SKUID 
	                                    join ProductVariant b on b.ID = a.ProductVariantID
	                                    join Product c on c.ID = a.ProductID
	                                    join [Object] c1 on c1.id = c.id 
	                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
	                                    join PurchaseInvoiceItem e on e.ID = s.PurchaseInvoiceItemID
	                                    join PurchaseInvoice f on f.ID = e.PurchaseInvoiceID
	                                    join [Object] f1 on f.ID = f1.ID
                                    where f1.ID = '{consumivel.Codigo}' and c1.Code = '{codigoProduto}' and b.code = '{codigoCor}' and d.Code = '{s.Tamanho.Posicao}'

                                    if(@@rowcount = 0)
                                    begin
	                                    insert into PurchaseInvoiceSKU 
		                                    (ID, PurchaseInvoiceItemID, SKUID, Qtty, CreatedOn, ModifiedOn)
	                                    select 
		                                    newid(), 
		                                    PurchaseInvoiceItemID = (select a.id from PurchaseInvoiceItem a
			                                                    join PurchaseInvoice b on b.ID = a.PurchaseInvoiceID
			                                                    join [Object] b1 on b1.ID = b.ID
			                                                    join ProductVariant c on c.ID = a.ProductVariantID
			                                                    join Product d on d.ID = a.ProductID
			                                                    join object d1 on d1.id = d.id
			                                                    where b1.ID = '{consumivel.Codigo}' and d1.Code = '{codigoProduto}' and c.code = '{codigoCor}'),
		                                    SKUID = (select a.id from sku a 
					                                    join ProductVariant b on b.ID = a.ProductVariantID
					                                    join Product c on c.ID = a.ProductID
					                                    join object c1 on c1.id = c.id 
					                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                                    where c1.Code = '{codigoProduto}' and b.code = '{codigoCor}' and d.Code = '{s.Tamanho.Posicao}'),
		                                    Qtty = '{s.Quantidade}',
		                                    CreatedOn = GETDATE(),
		                                    ModifiedOn = GETDATE()                   
                                    end"; });
            }
            

            try
            {
                // queryItem precedes querySKU so the item row exists when the SKU inserts look it
                // up. Any error rolls back both parts and is raised again.
                var resultadoQuery = $@"
                    begin try
                        begin transaction
                        {queryItem}
                        {querySKU}
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch";
                
                _manager.SqlExecute(resultadoQuery);
            }
            catch (System.Exception ex)
            {
                // Failures are wrapped with a fixed message and the original exception as inner.
                // Unlike Save, the server message is not appended to the text.
                throw new System.DataAccessLayerException("Não foi possível salvar o item.",ex);
            }

            return item;
        }
        
        /// <summary>
        /// Adiciona uma nota fiscal de referência 
        /// </summary>
        /// <param name="consumivelID"></param>
        /// <param name="notafiscal"></param>
        public void AddNotaFiscalReferenciada(System.Guid consumivelID, entities.NotaFiscal notafiscal)
        {
            try
            {
                // Adds the access key to both reference tables, each guarded by a not-exists check
                // on the same invoice and key, so repeating the call with the same key adds
                // nothing. Each insert selects from its own invoice table by ID or InvoiceID, so a
                // row is written only on the side where a matching invoice exists. notafiscal.NFE
                // must be set, because its Chave is read while the text is built.
                var query = $@"
                    if not exists (
                                    select 1 from SaleInvoiceReference a
                                        join saleinvoice b on a.SaleInvoiceID = b.id
                                    WHERE (a.SaleInvoiceID = '{consumivelID}'  or b.InvoiceID = '{consumivelID}')
                                    and InvoiceKey = '{EscaparSql(notafiscal.NFE.Chave)}' 
                                  )
					begin 
					    insert into  SaleInvoiceReference
					    select newid(), id, '{EscaparSql(notafiscal.NFE.Chave)}' 
                                            from SaleInvoice a
                                       
                        WHERE (a.ID = '{consumivelID}'  or InvoiceID = '{consumivelID}')
					end
					if not exists  (
                                        select 1 from PurchaseInvoiceReference A
                                          join Purchaseinvoice b on a.PurchaseInvoiceID = b.id
                                        where InvoiceKey = '{EscaparSql(notafiscal.NFE.Chave)}' and  (a.PurchaseInvoiceID = '{consumivelID}'  or b.InvoiceID = '{consumivelID}')
                                        )
					begin 
					    insert into  PurchaseInvoiceReference
					    select newid(), id, '{EscaparSql(notafiscal.NFE.Chave)}' from PurchaseInvoice A
                                        where  (a.ID = '{consumivelID}'  or InvoiceID = '{consumivelID}') 
					end";
                _manager.SqlExecute(query);
            }
            catch (System.Exception)
            {
                // Rethrows unchanged, so errors propagate exactly as SqlExecute raised them.
                throw;
            }
        }

        /// <summary>
        /// Removes every item and size row of a record from both the sale and the purchase tables
        /// in one batch, whatever the record's direction; the side without rows is unaffected. Size
        /// rows are deleted before their items. They are located by joining the position views on
        /// ID and filtering by the parent id.
        /// </summary>
        public void DeleteItemConsumivel(entities.Consumivel consumivel)
        {
            var query = $@"
                 delete a
                    from [SaleInvoiceSKU] a
                        join [CPosicaoSaida] b on a.ID = b.ID
                    where b.[Item.Saida.ID] = '{consumivel.Codigo}'
                delete a
                    from [SaleInvoiceItem] a 
                    where a.[SaleInvoiceID] = '{consumivel.Codigo}'
                    delete a
                    from [PurchaseInvoiceSKU] a
                        join [CPosicaoEntrada] b on a.ID = b.ID
                    where b.[Item.Entrada.ID] = '{consumivel.Codigo}'
                delete a
                    from [PurchaseInvoiceItem] a 
                    where a.[PurchaseInvoiceID] = '{consumivel.Codigo}'
            
                ";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Deleta uma nota de referência 
        /// </summary>
        /// <param name="id"></param>
        public void DeleteNotaFiscalReferenciada(string id)
        {
            // Deletes the reference with this row id from both tables. The id is the first element
            // of a tuple from GetNotaFiscalReferenciada, and only the table that holds it loses a
            // row.
            var query = $"delete SaleInvoiceReference " +
                            $"WHERE id = '{EscaparSql(id)}' " +
				    	    $"delete PurchaseInvoiceReference " +
                            $"WHERE id = '{EscaparSql(id)}' ";
            _manager.SqlExecute(query);
        }


        /// <summary>
        /// Searches business partners whose name contains chave anywhere, using LIKE with % on both
        /// sides, and maps code, name and federal identity with trailing spaces removed. The
        /// database returns every match in no specified order, and only the first ten are kept, in
        /// memory.
        /// </summary>
        public List<entities.Terceiro> GetTopFornecedor(string chave, string tipo)
        {
            var query = $@"select 
	                a1.code as COD_CLIFOR, 
	                a1.name as NOME_CLIFOR, 
	                a.FederalIdentity as CGC_CPF 
                from BusinessPartner a 
                join object a1 on a1.ID = a.id
                where a1.name like '%{EscaparSql(chave)}%'";

            var searchResult = _manager.SqlQuery(query);
            var resultado = searchResult.DataTable.Select().ToList()
                .Select(item => new entities.Terceiro {
                    Codigo = $"{item["COD_CLIFOR"]}".TrimEnd(),
                    Nome = $"{item["NOME_CLIFOR"]}".TrimEnd(),
                    CNPJ = $"{item["CGC_CPF"]}".TrimEnd()
                })
                .ToList();
            return resultado?.Take(10)?.ToList();
        }

        /// <summary>
        /// Reserves the next fiscal note number for a company and series inside a transaction. It
        /// reads Ultima + 1 for that pair; if no sequence row exists, it creates one with Ultima 1
        /// and uses 1. The chosen number is written back as Ultima and selected as the batch
        /// result. The series is resolved from its code through CSerieNF.
        /// </summary>
        private string GetSequencialNota(System.Guid? idFilialEmpresa, string serieNFID)
        {
            var query = $@" 
                        begin try
                            begin transaction
                            declare  @sequenciaNotaFiscalID uniqueidentifier 
                            declare  @nfnumero int 
                            declare  @vendaVarejoFilialEmpresaID uniqueidentifier
                            declare  @serieNFID uniqueidentifier 

			                set @vendaVarejoFilialEmpresaID = '{idFilialEmpresa}'
			                set @serieNFID = (select ID from CSerieNF WHERE Codigo = '{EscaparSql(serieNFID)}') 
                             select   
                            @sequenciaNotaFiscalID = ID,
                            @nfnumero  = ultima + 1
                            from SequenciaNotaFiscal a (nolock)    
                            where a.[Filial.Empresa.ID] =  @vendaVarejoFilialEmpresaID
                            and a.[SerieNF.ID] = @serieNFID
                            if  @sequenciaNotaFiscalID is null
                            begin
                            set @sequenciaNotaFiscalID = newid() 
                            insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa)
       
	                        select @sequenciaNotaFiscalID, @vendaVarejoFilialEmpresaID, @serieNFID, 1, 1
                            select @nfnumero = 1
                             end
                            update SequenciaNotaFiscal set
                            Ultima = @nfnumero
                            where ID = @sequenciaNotaFiscalID
		                    select @nfnumero
                            commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                        ";

            try
            {
                // The selected number arrives as text and is left-padded with zeros to nine
                // characters, so 42 becomes 000000042.
                var resultado = _manager.SqlQueryUniq(query)?.PadLeft(9, '0');
                return resultado;
            }
            catch (System.Exception ex)
            {
                // Errors from the batch, including the re-raised server error after rollback, are
                // wrapped in DataAccessLayerException with the original as inner.
                throw new System.DataAccessLayerException("Não foi possível salvar a nota .", ex);
            }
        }

        /// <summary>
        /// Generates the fiscal note for a saved record by running GenerateNotaFiscalTransferencia
        /// for outbound records or GenerateNotaFiscalEntrada for inbound ones. Whenever the method
        /// returns, the tuple is empty text and true; failures arrive as exceptions from
        /// SqlExecute.
        /// </summary>
        public System.Tuple<string, bool> GerarNotaConsumivel(entities.Consumivel consumivel)
        {
            var romaneioID = consumivel.Codigo;
            var idTransportadora = string.Empty;
            var serieNFID = string.Empty;
            if (consumivel.Transportadora?.Codigo != null)
                idTransportadora = _manager.SqlQueryUniq(
                    $"select [Empresa.ID] from CTransportadora where [Empresa.Codigo] = '{EscaparSql(consumivel.Transportadora.Codigo)}'");
            // The series lookup selects Codigo by Codigo, so an existing series yields the same
            // code. The procedure receives that code, not an id.
            if (consumivel.NotaFiscal.Serie?.Codigo != null)
                serieNFID = _manager.SqlQueryUniq(
                    $"select [Codigo] from CSerieNF where [Codigo] = '{EscaparSql(consumivel.NotaFiscal.Serie.Codigo)}'");

            // Arguments are the record id, series code, CFOP, null, the weight passed twice,
            // freight type, volume count, notes, freight value, the presence flag and 1. Decimal
            // values are formatted with the current culture and any comma is replaced by a point,
            // so a weight of 12,5 under a comma culture becomes 12.5. IndicaPresencial
            // interpolates as True, False or empty text.
            var query = $@"exec [dbo].[GenerateNotaFiscalTransferencia] '{romaneioID}', '{EscaparSql(serieNFID)}', '{EscaparSql(consumivel.NotaFiscal.NaturezaOperacao.CFOP)}', null, '{consumivel.Peso.ToString().Replace(",",".")}',
                       '{consumivel.Peso.ToString().Replace(",",".")}', '{EscaparSql(consumivel.TipoFrete.Tipo)}', '{consumivel.NotaFiscal.Volume.Quantidade}', '{EscaparSql(consumivel.Observacao)}','{consumivel.Frete.ToString().Replace(',','.')}', '{consumivel.IndicaPresencial}' , 1";
            
            var queryEntrada = $@"exec [dbo].[GenerateNotaFiscalEntrada] '{romaneioID}', '{EscaparSql(serieNFID)}', '{EscaparSql(consumivel.NotaFiscal.NaturezaOperacao.CFOP)}', null, '{consumivel.Peso.ToString().Replace(",",".")}',
                       '{consumivel.Peso.ToString().Replace(",",".")}', '{EscaparSql(consumivel.TipoFrete.Tipo)}', '{consumivel.NotaFiscal.Volume.Quantidade}', '{EscaparSql(consumivel.Observacao)}','{consumivel.Frete.ToString().Replace(',','.')}', '{consumivel.IndicaPresencial}' , 1";
            
            int resultado;
            // Both statements are built and differ only in the procedure name. ConsumivelSaida,
            // set true by ConvertData and false by ConvertDataEntrada, decides which one runs.
            if(consumivel.ConsumivelSaida)
                resultado = _manager.SqlExecute(query);
            else
                resultado = _manager.SqlExecute(queryEntrada);

            return new Tuple<string, bool>("", true);
        }
    }
}
