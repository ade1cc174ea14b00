/*
 * Reads, builds, saves and closes consignments in the native database, and also handles the
 * invoice and print-queue steps tied to them. Every query is scoped to the store code from the
 * manager's config. The shared QueryAll select flattens a consignment, with its store, customer,
 * invoices, seller, price table and type, into one row that GetConsignacao and Get filter and map.
 * In memory the items are one ConsignacaoItem per product and colour, each holding a list of
 * per-size quantities. AddItem and TrocarTabelaPreco edit that list, SaveConsignacao recomputes
 * the totals and rewrites the header and item rows, and GetItens rebuilds the same shape from the
 * stored rows. Closing and events go through Reserva, conversion and invoices go through stored
 * procedures, and printing queues rows that GetImpressaoPendente reads and UpdateImpresso marks as
 * done.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace jalriren.nativedata
{
    /// <summary>
    /// Consignação na base nativa: as mesmas tabelas da reserva (consignment, consignmentitem), com os
    /// tipos de consignação (consignmenttype.typecode diferente de 1, que é o da reserva).
    /// </summary>
    public class Consignacao : IConsignacao
    {
        /// <summary>
        /// The manager runs every query and execute and supplies the store code, terminal and
        /// default seller from its Config. Every method here depends on it.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Builds the manager from System.Web's current request context, which is null outside an
        /// ASP.NET request.
        /// </summary>
        public Consignacao()
            : this(new Manager(System.Web.HttpContext.Current))
        {
        }

        /// <summary>
        /// Produto, Preco, Filial and Reserva are all built with this same manager, so they share
        /// its connection settings and store configuration.
        /// </summary>
        public Consignacao(Manager pManager)
        {
            _manager = pManager;
        }

        private const string QueryAll = @"select
                    a.id,
                    a1.code as numero_consignacao,
                    b1.code as codigo_loja,
                    b1.name as filial,
                    c1.code as codigo_cliente,
                    c1.name as cliente_varejo,
                    c2.federalidentity as cpf_cliente,
                    c2.email,
                    a.starton as emissao,
                    a.returnon as previsao_retorno,
                    a.finishon as encerramento,
                    a.totalqtty as qtde_total,
                    a.totalamount as valor_total,
                    a.notes as obs,
                    case when a.sendinginvoiceid is not null then 0 else 1 end as gerencial,
                    d1.code as numero_nf,
                    e1.code as serie_nf,
                    a.responsible as responsavel,
                    f1.code as numero_nf_retorno,
                    g1.code as serie_nf_retorno,
                    i1.code as vendedor,
                    i1.name as nome_vendedor,
                    j1.code as codigo_tab_preco,
                    h.id as codigo_tipo,
                    h.description as tipo_consignacao
                from consignment a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    join object b1 on b1.id = b.id
                    join customer c on c.id = a.customerid
                    join object c1 on c1.id = c.id
                    join contact c2 on c2.id = c.id
                    left join invoice d on d.id = a.sendinginvoiceid
                    left join object d1 on d1.id = d.id
                    left join invoiceserie e on e.id = d.invoiceserieid
                    left join object e1 on e1.id = e.id
                    left join invoice f on f.id = a.returninvoiceid
                    left join object f1 on f1.id = f.id
                    left join invoiceserie g on g.id = f.invoiceserieid
                    left join object g1 on g1.id = g.id
                    join consignmenttype h on h.id = a.consignmenttypeid
                    left join seller i on i.id = a.sellerid
                    left join object i1 on i1.id = i.id
                    left join pricetable j on j.id = a.pricetableid
                    left join object j1 on j1.id = j.id
                where b1.code = @codigoFilial and h.typecode <> 1";

        /// <summary>
        /// Adds one filter per argument that is given, each with its own parameter. The filters use
        /// the column aliases of QueryAll, which is why the query is wrapped in a derived table. A
        /// status outside 1 to 5 adds no status filter.
        /// </summary>
        public List<entities.Consignacao> GetConsignacao(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status)
        {
            var where = string.Empty;
            // Always present, because QueryAll itself references @codigoFilial.
            var parametros = new List<PairColumnValue> { new PairColumnValue("@codigoFilial", _manager.Config.CodLoja) };

            if (!string.IsNullOrWhiteSpace(chaves))
            {
                where += " and numero_consignacao + coalesce(cpf_cliente, '') + coalesce(cliente_varejo, '') + coalesce(email, '') like @chaves";
                // Spaces become wildcards, so "ana silva" becomes "%ana%silva%" and matches those
                // words in that order anywhere in the joined number, CPF, name and e-mail.
                // coalesce stops one null column from turning the whole concatenation null.
                parametros.Add(new PairColumnValue("@chaves", "%" + chaves.Trim().Replace(' ', '%') + "%"));
            }
            if (!string.IsNullOrWhiteSpace(codigo))
            {
                where += " and numero_consignacao like @codigo";
                // This is a prefix match, so "12" finds 12, 120 and 1234.
                parametros.Add(new PairColumnValue("@codigo", codigo.Trim() + "%"));
            }
            if (!string.IsNullOrWhiteSpace(cliente))
            {
                where += " and coalesce(cpf_cliente, '') + coalesce(cliente_varejo, '') + coalesce(email, '') like @cliente";
                parametros.Add(new PairColumnValue("@cliente", "%" + cliente.Trim().Replace(' ', '%') + "%"));
            }
            if (emissaoDe.HasValue)
            {
                where += " and emissao >= @emissaoDe";
                // Both bounds are cut to midnight. An emissaoAte of the 10th at 15:00 becomes the
                // 10th at 00:00, so emissions stored later that day with a time part fall outside
                // the range.
                parametros.Add(new PairColumnValue("@emissaoDe", emissaoDe.Value.Date));
            }
            if (emissaoAte.HasValue)
            {
                where += " and emissao <= @emissaoAte";
                parametros.Add(new PairColumnValue("@emissaoAte", emissaoAte.Value.Date));
            }
            if (valorTotalDe.HasValue)
            {
                where += " and valor_total >= @valorTotalDe";
                parametros.Add(new PairColumnValue("@valorTotalDe", valorTotalDe.Value));
            }
            if (valorTotalAte.HasValue)
            {
                where += " and valor_total <= @valorTotalAte";
                parametros.Add(new PairColumnValue("@valorTotalAte", valorTotalAte.Value));
            }
            // Situação pela distância até a previsão de retorno: 1 no prazo, 2 perto, 3 vencendo, 4 vencida, 5 encerrada.
            if (status == 1) where += " and (encerramento is null and datediff(day, cast(getdate() as date), previsao_retorno) >= 7)";
            // For example, with today the 1st: a return on the 5th gives datediff 4, which is
            // status 2. A return on the 1st gives 0, which is status 3. A return two days ago
            // gives -2, which is status 4. Statuses 1 to 4 all need encerramento null. A null
            // previsao_retorno makes datediff null, so it matches none of them.
            if (status == 2) where += " and (encerramento is null and datediff(day, cast(getdate() as date), previsao_retorno) between 3 and 6)";
            if (status == 3) where += " and (encerramento is null and datediff(day, cast(getdate() as date), previsao_retorno) between 0 and 2)";
            if (status == 4) where += " and (encerramento is null and datediff(day, cast(getdate() as date), previsao_retorno) < 0)";
            if (status == 5) where += " and encerramento is not null";

            // Every filter starts with " and ". Substring(5) removes those five characters from
            // the first filter to form a valid where clause. With no filters the derived table is
            // returned unfiltered.
            var sql = "select * from (" + QueryAll + ") as sw" + (where.Length > 0 ? " where " + where.Substring(5) : "");
            return ConvertDataList(_manager.SqlQuery(sql, parametros.ToArray()));
        }

        private List<entities.Consignacao> ConvertDataList(TableControl data)
        {
            // Store, customer and seller get only the code and name found in the row, unlike Get,
            // which loads full objects, the price table and the items. Text columns lose trailing
            // padding, obs is trimmed on both ends, and null numbers fall back to 0.
            return data.DataTable.Select().ToList().Select(item => new entities.Consignacao
            {
                Codigo = item["numero_consignacao"].ToString().TrimEnd(),
                Filial = new entities.Filial { Codigo = item["codigo_loja"].ToString().TrimEnd(), NomeCompleto = item["filial"].ToString().TrimEnd() },
                Cliente = new entities.Cliente { Codigo = item["codigo_cliente"].ToString().TrimEnd(), NomeCompleto = item["cliente_varejo"].ToString().TrimEnd() },
                Emissao = item["emissao"].ToDateTime(),
                Retorno = item["previsao_retorno"].ToDateTimeNullable(),
                Encerramento = item["encerramento"].ToDateTimeNullable(),
                QuantidadeTotal = item["qtde_total"].ToInt32(0),
                ValorTotal = item["valor_total"].ToDecimal(0),
                Observacao = item["obs"].ToString().Trim(),
                Gerencial = item["gerencial"].ToBoolean(),
                NumeroNotaFiscal = item["numero_nf"].ToString().TrimEnd(),
                SerieNotaFiscal = item["serie_nf"].ToString().TrimEnd(),
                NumeroNotaFiscalRetorno = item["numero_nf_retorno"].ToString().TrimEnd(),
                SerieNotaFiscalRetorno = item["serie_nf_retorno"].ToString().TrimEnd(),
                Responsavel = item["responsavel"].ToString().TrimEnd(),
                Vendedor = new entities.Vendedor { Codigo = item["vendedor"].ToString().TrimEnd(), Nome = item["nome_vendedor"].ToString().TrimEnd() }
            }).ToList();
        }

        /// <summary>
        /// Counts one unit of the scanned barcode, which resolves to product, colour and size
        /// position. A new product and colour group is priced once from the consignment's price
        /// table, and later scans reuse that price. When consignacao.Itens is null, the new list is
        /// returned but not assigned back, so callers must use the return value.
        /// </summary>
        public List<ConsignacaoItem> AddItem(entities.Consignacao consignacao, string codigoProduto)
        {
            codigoProduto = codigoProduto?.Trim();
            var itens = consignacao.Itens ?? new List<ConsignacaoItem>();
            var prd = new Produto(_manager);
            CodigoBarra codbar = prd.GetCodigoBarra(codigoProduto);
            // All three checks run before the list is touched, so a rejected scan leaves the items
            // unchanged.
            if (codbar == null)
                throw new Exception(string.Format("Código de barras {0} não encontrado.", codigoProduto));
            if (!codbar.Ativo)
                throw new Exception(string.Format("Código de barras {0} está inativo. Não poderá ser utilizado para adicionar o item.", codigoProduto));
            if (string.IsNullOrWhiteSpace(consignacao.TabelaPreco?.Codigo))
                throw new Exception("Tabela de preço não foi definida. Selecione a tabela de preço e tente novamente.");

            // Sizes of one product and colour share a single item, matched on both codes.
            var ptitem = itens.FirstOrDefault(a => a.Produto.Codigo == codbar.Produto.Codigo && a.CorProduto.Codigo == codbar.CorProduto.Codigo);
            if (ptitem == null)
            {
                var preco = new Preco(_manager).Get(consignacao.TabelaPreco.Codigo, codbar.Produto.Codigo);
                // A price of zero is rejected the same way as a missing price.
                if (preco == null || preco.Preco1 == 0)
                    throw new Exception("Produto sem preço definido na tabela de preço selecionada. Selecione uma outra tabela de preço e tente novamente.");
                ptitem = new ConsignacaoItem { Produto = codbar.Produto, CorProduto = codbar.CorProduto, Preco = preco.Preco1, Quantidade = 0, Valor = 0 };
                itens.Add(ptitem);
            }
            if (ptitem.Tamanhos == null)
            {
                // Built once per item from the product's grid, with every size at zero, so each
                // grid size is listed even if it is never scanned.
                ptitem.Tamanhos = new List<TamanhoConsignacao>();
                string grade = prd.Get(codbar.Produto?.Codigo)?.Grade?.Codigo;
                foreach (Tamanho tamanho in new Grade().Get(grade))
                    ptitem.Tamanhos.Add(new TamanhoConsignacao { Tamanho = tamanho, Quantidade = 0 });
            }
            // If the barcode's size position is not in the grid, nothing is counted. A freshly
            // created item then remains in the list with quantity 0.
            var tmitem = ptitem.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == codbar.Tamanho.Posicao);
            if (tmitem != null)
            {
                tmitem.Quantidade += 1;
                // For example, price 50 with sizes P=1 and M=2 after the scan gives Quantidade 3
                // and Valor 150.
                ptitem.Quantidade = ptitem.Tamanhos.Sum(a => a.Quantidade);
                ptitem.Valor = ptitem.Preco * ptitem.Quantidade;
            }
            return itens;
        }

        /// <summary>Reprecifica os itens pela tabela de preço informada (codigoProduto traz o código da tabela).</summary>
        public List<ConsignacaoItem> TrocarTabelaPreco(entities.Consignacao consignacao, string codigoProduto)
        {
            // Items that have no price in the given table keep their old price and value.
            // consignacao.TabelaPreco is left as it was.
            var precoData = new Preco(_manager);
            foreach (var item in consignacao.Itens)
            {
                var preco = precoData.Get(codigoProduto, item.Produto.Codigo);
                if (preco == null)
                    continue;
                item.Preco = preco.Preco1;
                // The quantity has a floor of one: price 30 with quantity 3 gives 90, and quantity
                // 0 gives 30. SaveConsignacao recomputes Valor from the size quantities, so this
                // figure only lasts until the next save.
                item.Valor = preco.Preco1 * (item.Quantidade > 1 ? item.Quantidade : 1);
            }
            return consignacao.Itens;
        }

        public List<TipoConsignacao> GetAllTiposConsignacao()
        {
            // Uses the same typecode rule as QueryAll. codigo holds the type's id, which
            // SaveConsignacao writes directly into ConsignmentTypeID.
            var data = _manager.SqlQuery("select id as codigo, description as nome from consignmenttype where typecode <> 1");
            return data.DataTable.Select().ToList().Select(item => new TipoConsignacao
            {
                Codigo = item["codigo"].ToString().TrimEnd(),
                Nome = item["nome"].ToString().TrimEnd()
            }).ToList();
        }

        /// <summary>
        /// Looks up the consignment id by code within the configured store only. Callers treat a
        /// blank result as not found.
        /// </summary>
        private string GetID(string codigo)
        {
            return _manager.SqlQueryUniq(@"select a.id
                    from consignment a
                        join object a1 on a1.id = a.id
                        join object b1 on b1.id = a.businessunitid
                    where b1.code = @codigoFilial and a1.code = @codigo",
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@codigo", codigo?.Trim()));
        }

        /// <summary>
        /// Works as an upsert, in this order: resolve or create the id and code, recompute totals
        /// from sizes, write the header, then replace the item rows. Items are stored as one row
        /// per size with a positive quantity.
        /// </summary>
        public entities.Consignacao SaveConsignacao(entities.Consignacao consignacao)
        {
            // A blank code, or a code that is not found in this store, is treated as a new
            // consignment.
            var id = string.IsNullOrWhiteSpace(consignacao.Codigo) ? null : GetID(consignacao.Codigo);
            bool isNova = string.IsNullOrWhiteSpace(id);
            if (isNova)
            {
                id = Guid.NewGuid().ToString();
                // In one round trip, the batch reads the Consignment class sequence plus one,
                // writes it back, and returns the new number with the class code mask.
                var proximo = _manager.SqlQuery(@"
                    declare @sequence int, @codemask varchar(36)
                    select @sequence = sequence + 1, @codemask = codemask from class where Name = 'Consignment'
                    update a set sequence = @sequence from class a where Name = 'Consignment'
                    select @sequence as sequence, @codemask as codemask");
                // codemask is used as a composite format string. A mask of "C{0:000000}" with
                // sequence 42 would give "C000042". When the query has no rows, the code falls
                // back to a timestamp such as "CSG-" followed by yyMMddHHmmss.
                consignacao.Codigo = proximo.HasRows
                    ? string.Format(proximo.GetColumn("codemask"), proximo.GetColumn("sequence").ToInt32(1))
                    : "CSG-" + DateTime.Now.ToString("yyMMddHHmmss");

                // QueryAll, GetID and GetItens all find the code through an object row, so a new
                // id needs one. The classid comes from the class table, and @usuarioID is recorded
                // as both creator and modifier.
                _manager.SqlExecute(@"insert into object (id, classid, code, name, description, createdbyid, createdon, modifiedbyid, modifiedon)
                    select @id, a.id, @codigo, 'Consignação ' + @codigo, '', @usuarioID, getdate(), @usuarioID, getdate() from class a where a.name = 'Consignment'",
                    new PairColumnValue("@usuarioID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"),
                    new PairColumnValue("@id", id),
                    new PairColumnValue("@codigo", consignacao.Codigo));
            }

            foreach (var item in consignacao.Itens ?? new List<ConsignacaoItem>())
            {
                // Quantities are rebuilt from the sizes, replacing whatever AddItem or
                // TrocarTabelaPreco left. An item with no size list gets 0.
                item.Quantidade = item.Tamanhos?.Sum(a => a.Quantidade) ?? 0;
                item.Valor = item.Preco * item.Quantidade;
            }
            // For example, items of 3 at 50 and 1 at 80 give a total quantity of 4 and a total
            // value of 230.
            consignacao.QuantidadeTotal = consignacao.Itens?.Sum(a => a.Quantidade) ?? 0;
            consignacao.ValorTotal = consignacao.Itens?.Sum(a => a.Valor) ?? decimal.Zero;

            // The same column list drives both the update and the insert. Foreign keys are
            // resolved from business codes to ids just below.
            var dq = new DataQuery("CONSIGNMENT");
            dq.AddColumnItem(new PairColumnValue("ID", id, true));
            dq.AddColumnItem(new PairColumnValue("BusinessUnitID", _manager.SqlQueryUniq("select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = @codigo", new PairColumnValue("@codigo", _manager.Config.CodLoja))));
            dq.AddColumnItem(new PairColumnValue("CustomerID", _manager.SqlQueryUniq("select a.id from customer a join object a1 on a1.id = a.id where a1.code = @codigo", new PairColumnValue("@codigo", consignacao.Cliente?.Codigo))));
            // Falls back to the configured default seller when Vendedor is null or its code is
            // null.
            dq.AddColumnItem(new PairColumnValue("SellerID", _manager.SqlQueryUniq("select a.id from seller a join object a1 on a1.id = a.id where a1.code = @codigo", new PairColumnValue("@codigo", consignacao.Vendedor?.Codigo ?? _manager.Config.CodVendedor))));
            dq.AddColumnItem(new PairColumnValue("ConsignmentTypeID", consignacao.TipoConsignacao?.Codigo));
            dq.AddColumnItem(new PairColumnValue("PriceTableID", _manager.SqlQueryUniq("select a.id from pricetable a join object a1 on a1.id = a.id where a1.code = @codigo", new PairColumnValue("@codigo", consignacao.TabelaPreco?.Codigo))));
            // DateTime.MinValue means the emission date was never set, so today is used instead.
            dq.AddColumnItem(new PairColumnValue("StartOn", consignacao.Emissao == DateTime.MinValue ? DateTime.Today : consignacao.Emissao));
            dq.AddColumnItem(new PairColumnValue("ReturnOn", consignacao.Retorno));
            dq.AddColumnItem(new PairColumnValue("FinishOn", consignacao.Encerramento));
            dq.AddColumnItem(new PairColumnValue("TotalQtty", consignacao.QuantidadeTotal));
            dq.AddColumnItem(new PairColumnValue("TotalAmount", consignacao.ValorTotal));
            dq.AddColumnItem(new PairColumnValue("Responsible", consignacao.Responsavel));
            dq.AddColumnItem(new PairColumnValue("Notes", consignacao.Observacao ?? ""));
            dq.AddWhereItem(new PairColumnValue("ID", id));

            // A new consignment is inserted directly. An existing one is updated, and if no row
            // was affected the header is inserted.
            if (isNova || _manager.SqlExecute(dq.UpdateString()) <= 0)
                _manager.SqlExecute(dq.InsertString());

            // Items are replaced wholesale. Sizes with zero quantity leave no row, so GetItens
            // only sees the sizes that were saved.
            _manager.SqlExecute("delete from ConsignmentItem where ConsignmentID = @id", new PairColumnValue("@id", id));
            foreach (var item in consignacao.Itens ?? new List<ConsignacaoItem>())
            {
                foreach (var tamanho in (item.Tamanhos ?? new List<TamanhoConsignacao>()).Where(t => t.Quantidade > 0))
                {
                    // Resolves the variant by product and colour code, then the SKU by variant and
                    // size name. When no row matches, the variable stays null and that null goes
                    // into the insert. Amount is quantity times price, so 2 at 50 gives 100.
                    _manager.SqlExecute(@"
                        declare @productVariantID uniqueidentifier, @skuID uniqueidentifier

                        select @productVariantID = a.ID
                            from ProductVariant a
                                join Object b1 on b1.ID = a.ProductID
                            where b1.Code = @produto and a.Code = @cor

                        select @skuID = a.ID
                            from SKU a
                                join GridOfProductItem b on b.ID = a.GridOfProductItemID
                            where a.ProductVariantID = @productVariantID and b.Name = @tamanho

                        insert into ConsignmentItem (ID, ConsignmentID, ProductVariantID, SKUID, UnitPrice, Quantity, Amount)
                            values (newid(), @consignmentID, @productVariantID, @skuID, @preco, @quantidade, @valor)",
                        new PairColumnValue("@produto", item.Produto?.Codigo),
                        new PairColumnValue("@cor", item.CorProduto?.Codigo),
                        new PairColumnValue("@tamanho", tamanho.Tamanho?.Nome),
                        new PairColumnValue("@consignmentID", id),
                        new PairColumnValue("@preco", item.Preco),
                        new PairColumnValue("@quantidade", tamanho.Quantidade),
                        new PairColumnValue("@valor", tamanho.Quantidade * item.Preco));
                }
            }
            return consignacao;
        }

        public entities.Consignacao Get(string codigo)
        {
            var sql = "select * from (" + QueryAll + ") as sw where numero_consignacao = @codigo";
            // Reuses QueryAll with an exact code match and takes only the first row. The code and
            // name pairs are replaced by objects loaded through Filial, Cliente and TabelaPreco.
            // Returns null when the code is not found in this store.
            var consignacao = _manager.SqlQuery(sql,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@codigo", codigo?.Trim())).DataTable.Select().ToList().Select(item => new entities.Consignacao
                {
                    Codigo = item["numero_consignacao"].ToString().TrimEnd(),
                    Filial = new Filial(_manager).Get(item["codigo_loja"].ToString().TrimEnd()),
                    Cliente = new Cliente().Get(item["codigo_cliente"].ToString().TrimEnd()),
                    Emissao = item["emissao"].ToDateTime(),
                    Retorno = item["previsao_retorno"].ToDateTimeNullable(),
                    Encerramento = item["encerramento"].ToDateTimeNullable(),
                    QuantidadeTotal = item["qtde_total"].ToInt32(0),
                    ValorTotal = item["valor_total"].ToDecimal(0),
                    TabelaPreco = new TabelaPreco().Get(item["codigo_tab_preco"].ToString().TrimEnd()),
                    TipoConsignacao = new TipoConsignacao { Codigo = item["codigo_tipo"].ToString().TrimEnd(), Nome = item["tipo_consignacao"].ToString().TrimEnd() },
                    Observacao = item["obs"].ToString().Trim(),
                    Gerencial = item["gerencial"].ToBoolean(),
                    NumeroNotaFiscal = item["numero_nf"].ToString().TrimEnd(),
                    SerieNotaFiscal = item["serie_nf"].ToString().TrimEnd(),
                    NumeroNotaFiscalRetorno = item["numero_nf_retorno"].ToString().TrimEnd(),
                    SerieNotaFiscalRetorno = item["serie_nf_retorno"].ToString().TrimEnd(),
                    Responsavel = item["responsavel"].ToString().TrimEnd(),
                    Vendedor = new entities.Vendedor { Codigo = item["vendedor"].ToString().TrimEnd(), Nome = item["nome_vendedor"].ToString().TrimEnd() }
                }).FirstOrDefault();

            // Items are loaded only when the header was found, so a returned consignment always
            // has a non-null list.
            if (consignacao != null)
                consignacao.Itens = GetItens(consignacao.Codigo);
            return consignacao;
        }

        /// <summary>Itens da consignação agrupados por produto e cor, com as quantidades por tamanho.</summary>
        private List<ConsignacaoItem> GetItens(string codigo)
        {
            // Returns one row per stored size. The left joins to sku and grid item keep rows whose
            // SKU is missing, which then carry a null size name and position 0.
            var data = _manager.SqlQuery(@"
                    select
                        e1.code as produto, d.code as cor_produto, d.name as desc_cor_produto,
                        h.Name as tamanho, h.Code as posicao, c.unitprice as preco, c.quantity as quantidade
                    from consignment a
                        join object a1 on a1.id = a.id
                        join object b1 on b1.id = a.businessunitid
                        join consignmentitem c on c.consignmentid = a.id
                        join productvariant d on d.id = c.productvariantid
                        join object e1 on e1.id = d.productid
                        left join sku s on s.id = c.skuid
                        left join GridOfProductItem h on h.id = s.GridOfProductItemID
                    where b1.code = @codigoFilial and a1.code = @codigo",
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@codigo", codigo));

            var produtos = new Produto(_manager);
            // Groups rows back into product and colour items, the reverse of the flattening in
            // SaveConsignacao. The price comes from the group's first row. Only the stored sizes
            // appear, not the full grid. AddItem therefore sees a non-null size list and does not
            // rebuild it, so scanning a size missing here adds nothing.
            return data.DataTable.Select().ToList()
                .GroupBy(r => new { Produto = r["produto"].ToString().Trim(), Cor = r["cor_produto"].ToString().TrimEnd() })
                .Select(g =>
                {
                    var tamanhos = g.Select(r => new TamanhoConsignacao
                    {
                        Tamanho = new Tamanho { Nome = r["tamanho"].ToString(), Posicao = r["posicao"].ToInt32(0) },
                        Quantidade = r["quantidade"].ToInt32(0)
                    }).ToList();
                    // SaveConsignacao writes the item price on every size row, so the first row
                    // stands for the whole group. For example, P=1 and M=2 at 50 give quantity 3
                    // and value 150.
                    var preco = g.First()["preco"].ToDecimal(0);
                    return new ConsignacaoItem
                    {
                        Produto = produtos.Get(g.Key.Produto),
                        CorProduto = new CorProduto { Codigo = g.Key.Cor, Nome = g.First()["desc_cor_produto"].ToString().TrimEnd() },
                        Preco = preco,
                        Quantidade = tamanhos.Sum(t => t.Quantidade),
                        Valor = preco * tamanhos.Sum(t => t.Quantidade),
                        Tamanhos = tamanhos
                    };
                }).ToList();
        }

        /// <summary>Acrescenta o evento às observações da consignação (mesmo registro da reserva).</summary>
        public string SaveEvent(string codigo, string textoEvento)
        {
            // Consignments use the reservation tables, so the event is handled entirely by Reserva
            // with the same manager. Whatever Reserva returns is passed back.
            return new Reserva(_manager).SaveEvent(codigo, textoEvento);
        }

        public entities.Consignacao EncerrarConsignacao(entities.Consignacao consignacao)
        {
            // Closing goes through Reserva, which receives only the code. Observacao and
            // Encerramento are then copied back, and the other fields of consignacao stay as they
            // were.
            var reserva = new Reserva(_manager).EncerrarReserva(new entities.Reserva { Codigo = consignacao.Codigo });
            consignacao.Observacao = reserva.Observacao;
            consignacao.Encerramento = reserva.Encerramento;
            return consignacao;
        }

        /// <summary>
        /// Converte a consignação em pré-venda (procedure ConvertConsignment), com as quantidades dos itens
        /// que ficaram com o cliente (listaprevenda), e encerra a consignação.
        /// </summary>
        public string ConverterConsignacao(entities.Consignacao consignacao, List<ConsignacaoItem> listaprevenda)
        {
            // Both checks and the id lookup run before any write.
            if (string.IsNullOrWhiteSpace(_manager.Config.Terminal))
                throw new Exception("Código do Terminal não configurado.");
            if (string.IsNullOrWhiteSpace(consignacao.Codigo))
                throw new Exception("Não foi informado o código da Consignacao");

            var id = GetID(consignacao.Codigo);
            if (string.IsNullOrWhiteSpace(id))
                throw new Exception("ID inválido");

            // The stored items become exactly this list before the procedure runs. If the
            // procedure fails, the new items are already saved and the consignment is not closed.
            consignacao.Itens = listaprevenda;
            SaveConsignacao(consignacao);

            // The single value the procedure returns is passed back as the result.
            var pedido = _manager.SqlQueryUniq("EXEC ConvertConsignment @id", new PairColumnValue("@id", id));
            EncerrarConsignacao(consignacao);
            return pedido;
        }

        private string GerarNotaFiscal(string procedure, entities.Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete)
        {
            // The carrier is resolved from its code to its company id. A blank id is then sent as
            // null, and so is an empty freight type. A missing weight is sent as 0.
            var transportadoraID = transportadora?.Codigo == null ? null
                : _manager.SqlQueryUniq("select [Empresa.ID] from CTransportadora where [Empresa.Codigo] = @codigo", new PairColumnValue("@codigo", transportadora.Codigo));

            // Only the procedure name is placed into the SQL text; every other value is passed as
            // a parameter. The natureza is sent as its CFOP converted to text.
            return _manager.SqlQueryUniq("exec [dbo].[" + procedure + "] @consignmentID, @serie, @natureza, @transportadora, @peso, @tipoFrete, @volumes",
                new PairColumnValue("@consignmentID", GetID(consignacao.Codigo)),
                new PairColumnValue("@serie", serie?.Codigo),
                new PairColumnValue("@natureza", naturezaoperacao?.CFOP?.ToString()),
                new PairColumnValue("@transportadora", string.IsNullOrWhiteSpace(transportadoraID) ? null : transportadoraID),
                new PairColumnValue("@peso", peso ?? 0),
                new PairColumnValue("@tipoFrete", string.IsNullOrEmpty(tipofrete) ? null : tipofrete),
                new PairColumnValue("@volumes", volumes));
        }

        public string GerarNotaFiscalSaida(entities.Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete)
        {
            // Shares GerarNotaFiscal with the return invoice; only the procedure name differs.
            return GerarNotaFiscal("GenerateNotaFiscalConsignacao", consignacao, naturezaoperacao, serie, volumes, transportadora, peso, tipofrete);
        }

        public string GerarNotaFiscalRetorno(entities.Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete)
        {
            return GerarNotaFiscal("GenerateNotaFiscalConsignacaoRetorno", consignacao, naturezaoperacao, serie, volumes, transportadora, peso, frete);
        }

        private void Imprimir(entities.Consignacao consignacao, TipoImpressaoConsignacao tipo)
        {
            // Nothing is printed here. The method inserts a pending row into the reservation print
            // queue with the store, code, terminal, time and type as an integer string.
            if (consignacao == null || string.IsNullOrWhiteSpace(consignacao.Codigo))
                throw new Exception("Consignação não informada");

            var data = new DataQuery("FILA_IMPRESSAO_RESERVA");
            data.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid().ToString()));
            data.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.CodLoja));
            data.AddColumnItem(new PairColumnValue("NUMERO_RESERVA", consignacao.Codigo));
            data.AddColumnItem(new PairColumnValue("TERMINAL", _manager.Config.Terminal));
            data.AddColumnItem(new PairColumnValue("DATA", DateTime.Now));
            data.AddColumnItem(new PairColumnValue("TIPO", ((int)tipo).ToString()));
            // A value of 0 marks the job as pending, and that is the only state
            // GetImpressaoPendente reads.
            data.AddColumnItem(new PairColumnValue("IMPRESSO", "0"));
            _manager.SqlExecute(data.InsertString());
        }

        public void ImprimirComprovanteRemessa(entities.Consignacao consignacao)
        {
            Imprimir(consignacao, TipoImpressaoConsignacao.Remessa);
        }

        public void ImprimirComprovanteRetorno(entities.Consignacao consignacao)
        {
            Imprimir(consignacao, TipoImpressaoConsignacao.Retorno);
        }

        public List<ImpressaoConsignacao> GetImpressaoPendente(string terminais)
        {
            // Accepts a comma list with optional quotes, so " 'T1', T2 ,," yields T1 and T2, each
            // as its own parameter. An empty list returns the pending jobs of every terminal in
            // the store, oldest first.
            var lista = (terminais ?? string.Empty).Split(',').Select(t => t.Trim().Trim('\'')).Where(t => t.Length > 0).ToList();
            // The store parameter is appended after the terminal parameters, so Take(lista.Count)
            // keeps it out of the IN list.
            var parametros = lista.Select((t, i) => new PairColumnValue("@terminal" + i, t)).ToList();
            parametros.Add(new PairColumnValue("@codigoFilial", _manager.Config.CodLoja));

            var sql = @"select a.ID, a.NUMERO_RESERVA, a.TERMINAL, a.TIPO, a.DATA
                    from FILA_IMPRESSAO_RESERVA a (nolock)
                    where a.FILIAL = @codigoFilial and a.IMPRESSO = 0"
                + (lista.Count == 0 ? "" : " and a.TERMINAL in (" + string.Join(",", parametros.Take(lista.Count).Select(p => p.ParameterName)) + ")")
                + " order by a.DATA";

            var resultado = new List<ImpressaoConsignacao>();
            foreach (var row in _manager.SqlQuery(sql, parametros.ToArray()).DataTable.Select().ToList())
            {
                // Each job reloads its full consignment through Get. Jobs whose consignment is no
                // longer found in this store are skipped but stay pending, because they are never
                // marked.
                var consignacao = Get(row["NUMERO_RESERVA"].ToString().TrimEnd());
                if (consignacao == null)
                    continue;
                consignacao.Terminal = row["TERMINAL"].ToString();
                resultado.Add(new ImpressaoConsignacao
                {
                    ID = row["ID"].ToString().TrimEnd().ToGuid(),
                    TipoImpressao = row["TIPO"].ToEnum<TipoImpressaoConsignacao>(),
                    Consignacao = consignacao,
                    Itens = consignacao.Itens.SelectMany(i => i.Tamanhos.Where(t => t.Quantidade > 0).Select(t => new ItensImpressaoConsignacao
                    {
                        Produto = i.Produto,
                        CorProduto = i.CorProduto,
                        Tamanho = t
                    })).ToList()
                });
            }
            return resultado;
        }

        public void UpdateImpresso(Guid id)
        {
            // Marks the job printed, so GetImpressaoPendente stops returning it. An unknown id
            // updates no row.
            _manager.SqlExecute("update FILA_IMPRESSAO_RESERVA set IMPRESSO = 1 where ID = @id", new PairColumnValue("@id", id.ToString()));
        }
    }
}
