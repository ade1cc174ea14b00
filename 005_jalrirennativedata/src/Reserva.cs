/*
 * Reads, creates, updates and closes consignment records ("reservas") for the store code held in
 * the manager's config, by building SQL text and running it through that one Manager. Listing
 * starts from QueryAll, which GetReserva wraps in an outer filtered select, and the Convert
 * methods map result rows into entity objects. Get loads one header, then GetItens and GetTamanhos
 * fill its lines and per-size quantities. AddItem grows an in-memory item list from a scanned
 * barcode, and SaveReserva later recomputes totals and writes header and lines with
 * update-then-insert. SaveEvent, EncerrarReserva and ConverterReserva append dated text to the
 * consignment's notes column, the last two also setting the finish date.
 */
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace jalriren.nativedata
{
    public class Reserva : jalriren.data.IReserva
    {
        /// <summary>
        /// Shared by every method: it runs each query and command, supplies the store code that
        /// scopes the lookups, and gives the HTTP context whose user name is written into notes.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// HttpContext.Current is null outside a web request, so this constructor only gives the
        /// manager a live context when it is called while a request is being handled.
        /// </summary>
        public Reserva()
        {
            this._manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Lets the caller pass in a manager it already holds, so this class and the caller run
        /// their SQL through the same Manager instance.
        /// </summary>
        public Reserva(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Base listing query: one row per consignment of the configured store whose consignment
        /// type has typecode 1. The inner joins to customer, contact and seller (and their object
        /// rows) drop any consignment missing one of them. The left joins keep consignments with no
        /// sending or return invoice, leaving the invoice number and series columns null. The
        /// gerencial column is 1 when there is no sending invoice and 0 when there is one.
        /// </summary>
        public string QueryAll
        {
            get
            {

                // The store code is placed straight into the literal in the where clause, so each
                // read of this property builds the text from the current config value.
                return string.Format(@"select 
	                        a.id, 
                            a1.code as numero_reserva, 
                            b1.code as codigo_loja, 
                            b1.name as filial, 
                            b2.federalidentity as cnpj_filial,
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
                            i1.code as vendedor
                        from consignment a
                        join object a1 on a1.id = a.id
                        join businessunit b on b.id = a.businessunitid
                        join object b1 on b1.id = b.id
                        join businesspartner b2 on b2.id = b.id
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
                        join seller i on i.id = a.sellerid
                        join object i1 on i1.id = i.id
                        where b1.code = '{0}' and h.typecode = 1
                        ", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Each non-blank text argument and each date or amount that has a value adds one " and
        /// ..." condition. A status outside 1 to 5 adds nothing. With no conditions at all,
        /// QueryAll runs unchanged.
        /// </summary>
        public List<jalriren.entities.Reserva> GetReserva(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status)
        {

            string sql = this.QueryAll;
            string whereString = string.Empty;

            #region Montar Filtro

            // The key is matched against number, branch CNPJ, customer CPF and email joined into
            // one string. Coalesce keeps a single null column from turning the whole concatenation
            // null, which would hide the row. Any wildcards in the pattern come from
            // ToSqlSearchKey.
            if (!string.IsNullOrWhiteSpace(chaves))
                whereString += string.Format(" and numero_reserva + coalesce(cnpj_filial, '') + coalesce(cpf_cliente, '') + coalesce(email, '') like '{0}'", chaves.ToSqlSearchKey());
            // A prefix match with quotes doubled: codigo "RSV-0" becomes like 'RSV-0%', and an
            // embedded ' becomes '' so it stays inside the literal.
            if (!string.IsNullOrWhiteSpace(codigo))
                whereString += string.Format(" and numero_reserva like '{0}%'", codigo.Replace("'", "''"));
            if (!string.IsNullOrWhiteSpace(cliente))
                whereString += string.Format(" and coalesce(cpf_cliente, '') + coalesce(cliente_varejo, '') + coalesce(email, '') like '{0}'", cliente.ToSqlSearchKey());
            // Dates are written as eight digits (year, month, day) in a quoted literal, so the
            // comparison does not depend on the database's language or date-format setting.
            if (emissaoDe.HasValue)
                whereString += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToString("yyyyMMdd"));
            // Inclusive upper bound on the issue date, written in the same eight-digit form as the
            // lower bound.
            if (emissaoAte.HasValue)
                whereString += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToString("yyyyMMdd"));
            // "F2" with the invariant culture always gives a dot and two decimals, e.g. 1234.5
            // becomes '1234.50'. A culture that uses a comma as the decimal separator would
            // produce different text here.
            if (valorTotalDe.HasValue)
                whereString += string.Format(" and valor_total >= '{0}'", valorTotalDe.Value.ToString("F2", CultureInfo.InvariantCulture));
            if (valorTotalAte.HasValue)
                whereString += string.Format(" and valor_total <= '{0}'", valorTotalAte.Value.ToString("F2", CultureInfo.InvariantCulture));
            // Statuses 1 to 4 only match open consignments (encerramento null) and sort them by
            // the number of days between previsao_retorno and today: 1 is seven or more, 2 is
            // three to six, 3 is zero to two, and 4 is overdue. A return four days away therefore
            // falls in status 2. Status 5 selects closed consignments.
            if (status > 0)
            {
                if (status == 1)
                {
                    whereString += " and (encerramento is null and previsao_retorno - cast(getdate() as date) >= 7)";
                }
                if  (status == 2)
                {
                    whereString += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 3 and 6)";
                }
                if (status == 3)
                {
                    whereString += " and (encerramento is null and previsao_retorno - cast(getdate() as date) between 0 and 2)";
                }
                if (status == 4)
                {
                    whereString += " and (encerramento is null and previsao_retorno - cast(getdate() as date) < 0)";
                }
                if (status == 5)
                {
                    whereString += " and encerramento is not null";
                }
            }
            // Every condition begins with " and " (five characters), so Substring(5) drops the
            // leading one and the clause starts with a condition. Wrapping QueryAll as derived
            // table sw lets the filters refer to its aliases, such as numero_reserva and
            // valor_total.
            if (!string.IsNullOrWhiteSpace(whereString))
                sql = string.Format("select * from ({0}) as sw where {1}", sql, whereString.Substring(5));

            #endregion

            var data = this._manager.SqlQuery(sql);
            return ConvertDataList(data);
        }

        /// <summary>
        /// Builds the light entities used in listings: branch and customer get only their names,
        /// with no further lookups. The upper-case keys still find the lower-case aliases because
        /// DataRow column lookup falls back to a case-insensitive match. A null column's ToString
        /// gives an empty string, which is what the date and number extension methods receive.
        /// </summary>
        private static List<jalriren.entities.Reserva> ConvertDataList(TableControl data)
        {

            List<jalriren.entities.Reserva> result = data.DataTable.Select()
                                    .ToList()
                                    .Select(item => new jalriren.entities.Reserva
                                    {
                                        Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                                        Filial = new jalriren.entities.Filial { NomeCompleto = item["FILIAL"].ToString().TrimEnd() },
                                        Cliente = new jalriren.entities.Cliente { NomeCompleto = item["CLIENTE_VAREJO"].ToString().TrimEnd() },
                                        Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                                        Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                                        Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                                        QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(),
                                        ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(),
                                        Observacao = item["OBS"].ToString().Trim()
                                    })
                                    .ToList();
            return result;
        }

        /// <summary>
        /// Adds one unit of the scanned barcode's product, colour and size to the consignment's
        /// lines and returns the list. When reserva.Itens is null, a new list is built and returned
        /// but is not stored back on reserva, so the caller must keep the returned list.
        /// </summary>
        public List<jalriren.entities.ReservaItem> AddItem(jalriren.entities.Reserva reserva, string codigoProduto)
        {
            // Trimming and quote doubling happen before the barcode lookup, so the error messages
            // below show the doubled form.
            codigoProduto = codigoProduto.Trim().Replace("'", "''");
            var itens = reserva.Itens;
            Produto prd = new Produto();
            jalriren.entities.CodigoBarra codbar = prd.GetCodigoBarra(codigoProduto);
            if (codbar == null)
            {
                throw new Exception(string.Format("Código de barras {0} não encontrado.", codigoProduto));
            }
            if (!codbar.Ativo)
            {
                throw new Exception(string.Format("Código de barras {0} está inativo. Não poderá ser utilizado para adicionar o item.", codigoProduto));
            }
            // The barcode is checked to exist and be active before the price table is checked, so
            // an unknown barcode is reported even when no price table has been chosen.
            if (itens == null)
            {
                itens = new List<jalriren.entities.ReservaItem>();
            }

            if (string.IsNullOrWhiteSpace(reserva.TabelaPreco?.Codigo))
            {
                throw new Exception("Tabela de preço não foi definida. Selecione a tabela de preço e tente novamente.");
            }

            // Lines are keyed by product code plus colour code, with sizes held inside each line.
            // Scanning a second size of the same product and colour therefore reuses this entry
            // instead of adding a new one.
            jalriren.entities.ReservaItem ptitem = itens.FirstOrDefault(a => a.Produto.Codigo == codbar.Produto.Codigo && a.CorProduto.Codigo == codbar.CorProduto.Codigo);
            if (ptitem == null)
            {
                ptitem = new jalriren.entities.ReservaItem();
                ptitem.Produto = codbar.Produto;
                ptitem.CorProduto = codbar.CorProduto;
                // The price is read only when the line is first created; later scans reuse the
                // stored price. A zero price is rejected the same way as a missing one, and the
                // throw happens before the line is added to the list.
                jalriren.entities.Preco preco = new nativedata.Preco().Get(reserva.TabelaPreco.Codigo, codbar.Produto.Codigo); 
                if (preco == null || preco.Preco1 == 0)
                {
                    throw new Exception("Produto sem preço definido na tabela de preço selecionada. Selecione uma outra tabela de preço e tente novamente.");
                }
                ptitem.Preco = preco.Preco1;
                ptitem.Quantidade = 0;
                ptitem.Valor = 0;
                itens.Add(ptitem);
            }
            // A new line gets every size of the product's grade at quantity zero, so all sizes are
            // present even before they are scanned.
            if (ptitem.Tamanhos == null)
            {
                ptitem.Tamanhos = new List<jalriren.entities.TamanhoReserva>();
                string grade = prd.Get(codbar.Produto?.Codigo).Grade?.Codigo;
                List<jalriren.entities.Tamanho> GradeTamanho = new nativedata.Grade().Get(grade);
                foreach (jalriren.entities.Tamanho tamanho in GradeTamanho)
                    ptitem.Tamanhos.Add(new jalriren.entities.TamanhoReserva { Tamanho = tamanho, Quantidade = 0 });
            }
            // Sizes are matched by Posicao. If the barcode's size position is not in the grade,
            // nothing is incremented, and a newly created line stays in the list with quantity and
            // value zero.
            jalriren.entities.TamanhoReserva tmitem = ptitem.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == codbar.Tamanho.Posicao);
            if (tmitem != null)
            {
                // Line quantity and value are recomputed from all sizes. Price 50 with two units
                // of one size and one of another gives quantity 3 and value 150.
                tmitem.Quantidade += 1;
                ptitem.Quantidade = ptitem.Tamanhos.Sum(a => a.Quantidade);
                ptitem.Valor = (ptitem.Preco * (decimal)ptitem.Quantidade);

            }
            return itens;
        }

        /// <summary>
        /// Returns the consignment types with typecode 1, using the table's id as Codigo.
        /// SaveReserva writes TipoReserva.Codigo straight into ConsignmentTypeID.
        /// </summary>
        public List<jalriren.entities.TipoReserva> GetAllTiposReserva()
        {
            string sql = @"select id as codigo_reserva, description as tipo_reserva from consignmenttype where typecode = 1";
            var data = this._manager.SqlQuery(sql);
            return this.ConvertDataTipoReserva(data);
        }

        private List<jalriren.entities.TipoReserva> ConvertDataTipoReserva(TableControl data)
        {

            List<jalriren.entities.TipoReserva> result = data.DataTable.Select()
                                    .ToList()
                                    .Select(item => new jalriren.entities.TipoReserva
                                    {
                                        Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(),
                                        Nome = item["TIPO_RESERVA"].ToString().TrimEnd()
                                    })
                                    .ToList();
            return result;
        }

        /// <summary>
        /// Assigns an id and a code when missing, writes the object row for new records, recomputes
        /// totals from the size quantities, then upserts the header and one line row per size. The
        /// entity is modified in place and returned.
        /// </summary>
        public jalriren.entities.Reserva SaveReserva(jalriren.entities.Reserva reserva)
        {
            DataQuery dq = new DataQuery("CONSIGNMENT");
            int largencia = 0;
            bool isEditar = true;
            // Guid.Empty marks an unsaved consignment. The new id is set on the entity itself, so
            // the caller sees it after the call.
            if (reserva.ID == Guid.Empty)
            {
                isEditar = false;
                reserva.ID = Guid.NewGuid();
            }

            // A missing code is taken from the Consignment row of the class table: one batch reads
            // sequence + 1 and the mask, stores the new sequence, and returns both. The mask is
            // used as a string.Format pattern, so a mask of "RSV-{0:000000}" with sequence 42
            // yields "RSV-000042". A fixed code is used when the batch returns no row.
            if (string.IsNullOrWhiteSpace(reserva.Codigo))
            {
                string sqlProxNumReserva = @"
				declare @sequence int, @codemask varchar(36)
				select @sequence = sequence + 1, @codemask = codemask from class where Name = 'Consignment'
				update a set sequence = @sequence from class a where Name = 'Consignment'
				select @sequence as sequence, @codemask as codemask";
                var tblProxCodigo = _manager.SqlQuery(sqlProxNumReserva);
                if (tblProxCodigo.HasRows)
                {
                    int codigo = tblProxCodigo.GetColumn("sequence").ToInt32(1);
                    string codemask = tblProxCodigo.GetColumn("codemask");
                    reserva.Codigo = string.Format(codemask, codigo);
                }
                else
                {
                    reserva.Codigo = "RSV-000001";
                }
            }

            // Only new consignments get an object row, inserted before the consignment row. It
            // stores the code, a name of "Consignação " plus the code, and fixed id literals in
            // the picture and user columns.
            if (!isEditar)
                _manager.SqlExecute(String.Format(@"
                    insert into object (id, classid, code, name, description, lastfollowupid, pictureid, processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon) 
                    values ('{0}', (select id from class where name = 'Consignment'), '{1}', 'Consignação {2}', '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())
                ", reserva.ID, reserva.Codigo.Replace("'", "''"), reserva.Codigo.Replace("'", "''")));

            // Line quantity and value are always rebuilt from the sizes here, discarding any
            // values set earlier. A line with null Tamanhos gets zero. reserva.Itens must not be
            // null for this loop.
            foreach (jalriren.entities.ReservaItem item in reserva.Itens)
            {
                item.Quantidade = item.Tamanhos?.Sum(a => a.Quantidade) ?? 0;
                item.Valor = item.Preco * item.Quantidade;
            }
            // The header totals are the sums of the recomputed line values; a null item list
            // yields zero for both.
            reserva.QuantidadeTotal = reserva.Itens?.Sum(a => a.Quantidade) ?? 0;
            reserva.ValorTotal = reserva.Itens?.Sum(a => a.Valor) ?? Decimal.Zero;

            string codVendedor = new Vendedor().Get(_manager.Context.User.Identity.Name)?.Codigo;
            // Resolves the business unit id from the configured store code, joining through
            // object, where the code is stored.
            string codBusinessunit = _manager.SqlQueryUniq("select a.id from businessunit a join object a1 on a1.id = a.id where code = '" + _manager.Config.CodLoja + "'");
            string codConsignmentType = _manager.SqlQueryUniq(string.Format(@"select id from consignmenttype a where typecode = '{0}'", reserva.TipoReserva));
            // reserva.TabelaPreco must not be null here, because only its Codigo is null-checked.
            string codPriceTable = _manager.SqlQueryUniq("select a.id from PriceTable a join object a1 on a1.id = a.id where code = '" + reserva.TabelaPreco.Codigo?.Replace("'", "''") + "'");

            // Column values for the header. The same column list serves the update and the insert,
            // so both write identical data.
            dq.AddColumnItem(new PairColumnValue("ID", reserva.ID));
            dq.AddColumnItem(new PairColumnValue("BusinessUnitID", codBusinessunit));
            dq.AddColumnItem(new PairColumnValue("CustomerID", reserva.Cliente?.ID));
            dq.AddColumnItem(new PairColumnValue("ConsignmentTypeID", reserva.TipoReserva?.Codigo));
            dq.AddColumnItem(new PairColumnValue("StartOn", reserva.Emissao.ToString("yyyyMMdd")));
            // When there is no expected return date, ReturnOn is written as null, so saving an
            // entity without that date clears the stored one.
            if (reserva.Retorno.HasValue)
                dq.AddColumnItem(new PairColumnValue("ReturnOn", reserva.Retorno.Value.ToString("yyyyMMdd")));
            else
                dq.AddColumnItem(new PairColumnValue("ReturnOn", null));
            if (reserva.Encerramento.HasValue)
                dq.AddColumnItem(new PairColumnValue("FinishOn", reserva.Encerramento.Value.ToString("yyyyMMdd")));
            else
                dq.AddColumnItem(new PairColumnValue("FinishOn", null));
            dq.AddColumnItem(new PairColumnValue("TotalQtty", reserva.QuantidadeTotal));
            dq.AddColumnItem(new PairColumnValue("TotalAmount", reserva.ValorTotal));
            dq.AddColumnItem(new PairColumnValue("Notes", reserva.Observacao ?? ""));
            dq.AddColumnItem(new PairColumnValue("PriceTableID", codPriceTable));
            //WhereItemsCollection
            dq.AddWhereItem(new PairColumnValue("ID", reserva.ID));

            // Upsert: the update runs first, and when the count it returns is zero or less, the
            // same columns are inserted. This lets one call handle both new and existing
            // consignments.
            largencia = this._manager.SqlExecute(dq.UpdateString());
            if (largencia <= 0)
                _manager.SqlExecute(dq.InsertString());

            // One row is written per size of each line, including sizes with quantity zero. Lines
            // with null Tamanhos write nothing.
            foreach (var itReservaItem in reserva.Itens)
            {
                if (itReservaItem.Tamanhos != null)
                {
                    foreach (var itTamanho in itReservaItem.Tamanhos)
                    {
                        // The product variant is found by product code and colour code, and the
                        // SKU by that variant plus the size's Nome. The size must therefore carry
                        // the grade item's Name, not only its position.
                        string codProductVariant = _manager.SqlQueryUniq(@"
                                        select a.ID from ProductVariant a
                                            join Product b on b.id = a.ProductID
                                            join Object b1 on b1.id = b.ID
                                            where b1.Code = '" + itReservaItem.Produto.Codigo?.Replace("'", "''") + "' and a.Code = '" + itReservaItem.CorProduto.Codigo?.Replace("'", "''") + "'");
                        string codSKU = _manager.SqlQueryUniq(@"
                                        select a.id
                                        from sku a
                                        join GridOfProductItem b on b.ID = a.GridOfProductItemID
                                        where a.ProductVariantID = '" + codProductVariant?.Replace("'", "''") + "'" + @"
                                        and b.Name = '" + itTamanho.Tamanho.Nome?.Replace("'", "''") + "'");

                        // A fresh DataQuery is built for each size, with the amount set to
                        // quantity times unit price, e.g. 2 × 49.90 = 99.80.
                        dq = new DataQuery("ConsignmentItem");
                        dq.AddColumnItem(new PairColumnValue("ID", itReservaItem.ID));
                        dq.AddColumnItem(new PairColumnValue("ConsignmentID", reserva.ID));
                        dq.AddColumnItem(new PairColumnValue("ProductVariantID", codProductVariant));
                        dq.AddColumnItem(new PairColumnValue("SKUID", codSKU));
                        dq.AddColumnItem(new PairColumnValue("UnitPrice", itReservaItem.Preco));
                        dq.AddColumnItem(new PairColumnValue("Quantity", itTamanho.Quantidade));
                        dq.AddColumnItem(new PairColumnValue("Amount", itTamanho.Quantidade * itReservaItem.Preco));
                        dq.AddWhereItem(new PairColumnValue("ID", itReservaItem.ID));

                        // Same update-then-insert rule as the header, keyed on the where column
                        // set just above.
                        largencia = this._manager.SqlExecute(dq.UpdateString());
                        if (largencia <= 0)
                            _manager.SqlExecute(dq.InsertString());
                    }
                }
            }
            return reserva;
        }

        /// <summary>
        /// Loads one consignment of the configured store by code. Unlike QueryAll, this query has
        /// no typecode filter and inner-joins the price table, so a consignment without a price
        /// table is not found. It returns null when no row matches, and items are fetched only for
        /// a found record.
        /// </summary>
        public jalriren.entities.Reserva Get(string codigo)
        {
            codigo = codigo.Trim();
            string codigoSql = codigo.Replace("'", "''");
            string sql = string.Format(@"
                            select 
	                            a.id, 
                                a1.code as numero_reserva, 
                                b1.code as codigo_loja, 
                                b1.name as filial, 
                                b2.federalidentity as cnpj_filial,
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
                                j1.code as codigo_tab_preco, 
                                h.id as codigo_reserva, 
                                h.description as tipo_reserva
                            from consignment a
                            join object a1 on a1.id = a.id
                            join businessunit b on b.id = a.businessunitid
                            join object b1 on b1.id = b.id
                            join businesspartner b2 on b2.id = b.id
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
                            join seller i on i.id = a.sellerid
                            join object i1 on i1.id = i.id
                            join PriceTable j on j.ID = a.PriceTableID
                            join object j1 on j1.id = j.id
                            where b1.code = '{0}' and a1.code = '{1}'", _manager.Config.CodLoja, codigoSql);
            var data = this._manager.SqlQuery(sql);
            var reserva = this.ConvertData(data);
            if (reserva != null)
            {
                // The trimmed but unescaped code is passed on, because GetItens does its own quote
                // doubling.
                reserva.Itens = GetItens(codigo);
            }
            return reserva;
        }

        /// <summary>
        /// Returns one item for each consignmentitem row of the consignment, joined to its variant
        /// and product. Preco2 to preco4 and qtde_saida are selected as literal nulls. Valor is the
        /// unit price, not price times quantity.
        /// </summary>
        public List<jalriren.entities.ReservaItem> GetItens(string codigo)
        {
            codigo = codigo.Trim();
            string codigoSql = codigo.Replace("'", "''");
            string sql = string.Format(@"
                    select 
                        e1.code as produto,
                        d.code as cor_produto,
                        d.name as desc_cor_produto,
                        c.unitprice as preco1,
                        null as preco2,
                        null as preco3,
                        null as preco4,
                        null as qtde_saida,
                        c.unitprice as valor
                    from consignment a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    join object b1 on b1.id = b.id
                    join consignmentitem c on c.consignmentid = a.id
                    join productvariant d on d.id = c.productvariantid
                    join product e on e.id = d.productid
                    join object e1 on e1.id = e.id
                    where b1.code = '{0}' and a1.code = '{1}'
                    ", _manager.Config.CodLoja, codigoSql);
            var data = this._manager.SqlQuery(sql);
            List<jalriren.entities.ReservaItem> result = ConvertDataItens(data, codigo);
            return result;
        }

        /// <summary>
        /// Each row triggers a full product load through Produto.Get, plus a size query, so the
        /// query count grows with the number of rows. The empty Tamanhos list set in the
        /// initializer is replaced right after by GetTamanhos.
        /// </summary>
        private List<jalriren.entities.ReservaItem> ConvertDataItens(TableControl data, string codigo)
        {
            List<jalriren.entities.ReservaItem> result = new List<jalriren.entities.ReservaItem>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                jalriren.entities.ReservaItem ptitem = new jalriren.entities.ReservaItem
                {
                    Produto = new nativedata.Produto().Get(item["PRODUTO"].ToString().Trim()),
                    CorProduto = new jalriren.entities.CorProduto
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Preco = item["PRECO1"].ToDecimal(),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Valor = item["VALOR"].ToDecimal(),
                    Tamanhos = new List<jalriren.entities.TamanhoReserva>()
                };
                // Sizes are fetched for this consignment, product code and colour code, so each
                // line carries only its own variant's SKUs.
                ptitem.Tamanhos = GetTamanhos(codigo, ptitem.Produto.Codigo, ptitem.CorProduto.Codigo);
                result.Add(ptitem);
            }
            return result;
        }

        /// <summary>
        /// Returns the stored quantity of each SKU size for one consignment line. Posicao comes
        /// from the grade item's Code, the same value AddItem matches scanned sizes on. Nome is not
        /// trimmed here.
        /// </summary>
        public List<jalriren.entities.TamanhoReserva> GetTamanhos(string codigo, string produto, string cor_produto)
        {
            string sql = @"
                            select 
                                h.Name as nome, h.Code as posicao, c.Quantity as quantidade
                            from 
                                consignment a
                                join object a1 on a1.id = a.id
                                join businessunit b on b.id = a.businessunitid
                                join object b1 on b1.id = b.id
                                join consignmentitem c on c.consignmentid = a.ID
                                join SKU d on d.ID = c.SKUID
                                join ProductVariant e on e.ID = d.ProductVariantID
                                join product f on f.id = d.ProductID
                                join object f1 on f1.ID = f.ID
                                join GridOfProductItem h on h.ID = d.GridOfProductItemID
                            where b1.code = '" + _manager.Config.CodLoja + @"'
                            and a1.Code = '" + codigo?.Replace("'", "''") + @"'		           
                            and f1.code = '" + produto?.Replace("'", "''") + @"'		           
                            and e.Code = '" + cor_produto?.Replace("'", "''") + @"'	
                            ";
            var data = this._manager.SqlQuery(sql);
            List<jalriren.entities.TamanhoReserva> result = new List<jalriren.entities.TamanhoReserva>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                result.Add(new jalriren.entities.TamanhoReserva
                {
                    Tamanho = new jalriren.entities.Tamanho { Nome = item["nome"].ToString(), Posicao = item["posicao"].ToInt32() },
                    Quantidade = item["quantidade"].ToInt32()
                });
            }
            return result;
        }

        /// <summary>
        /// Maps only the first row, or returns null when there are none. Branch, customer and price
        /// table are each loaded in full through their own classes by code, so one call runs three
        /// more lookups.
        /// </summary>
        private jalriren.entities.Reserva ConvertData(TableControl data)
        {
            jalriren.entities.Reserva result = data.DataTable.Select()
                                    .ToList()
                                    .Select(item => new jalriren.entities.Reserva
                                    {
                                        Codigo = item["NUMERO_RESERVA"].ToString().TrimEnd(),
                                        Filial = new nativedata.Filial().Get(item["CODIGO_LOJA"].ToString().TrimEnd()),
                                        Cliente = new nativedata.Cliente().Get(item["CODIGO_CLIENTE"].ToString().TrimEnd()),
                                        Emissao = item["EMISSAO"].ToString().TrimEnd().ToDateTime(),
                                        Retorno = item["PREVISAO_RETORNO"].ToString().TrimEnd().ToDateTimeNullable(),
                                        Encerramento = item["ENCERRAMENTO"].ToString().TrimEnd().ToDateTimeNullable(),
                                        QuantidadeTotal = item["QTDE_TOTAL"].ToString().TrimEnd().ToInt32(),
                                        ValorTotal = item["VALOR_TOTAL"].ToString().TrimEnd().ToDecimal(),
                                        TabelaPreco = new nativedata.TabelaPreco().Get(item["CODIGO_TAB_PRECO"].ToString().TrimEnd()),
                                        TipoReserva = new jalriren.entities.TipoReserva
                                        {
                                            Codigo = item["CODIGO_RESERVA"].ToString().TrimEnd(),
                                            Nome = item["TIPO_RESERVA"].ToString().TrimEnd()
                                        },
                                        Observacao = item["OBS"].ToString().Trim()
                                    })
                                    .FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Appends a dated event block to the consignment's notes and returns the complete new
        /// notes text. The consignment must belong to the configured store, otherwise the id lookup
        /// finds nothing and the call throws.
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
            string sqlWhere = @"select 
	                                    a.id
                                    from consignment a
                                    join object a1 on a1.id = a.id
                                    join businessunit b on b.id = a.businessunitid
                                    join object b1 on b1.id = b.id
                                    where b1.code = '{0}' and a1.code = '{1}'";
            string id = _manager.SqlQueryUniq(string.Format(sqlWhere, this._manager.Config.CodLoja, codigo.Replace("'", "''"))) ?? "";
            if (string.IsNullOrWhiteSpace(id)) throw new Exception("ID inválido");

            string sqlGetNotes = @"select a.notes from consignment a where a.id = '{0}'";
            string notes = _manager.SqlQueryUniq(string.Format(sqlGetNotes, id.Replace("'", "''"))) ?? "";
            // The 40-dash separator is added only when notes already hold text, so the first event
            // has no leading rule. Each block has three lines: date, user name and event text.
            if (!string.IsNullOrWhiteSpace(notes))
            {
                notes += Environment.NewLine + new string('-', 40) + Environment.NewLine;
            }
            // In a custom format, "/" is replaced by the current culture's date separator, and the
            // time is the server's local clock.
            notes += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            notes += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            notes += "Evento: " + textoEvento + Environment.NewLine;

            // Only NOTES is written, so the other consignment columns stay as they are.
            DataQuery dq = new DataQuery("CONSIGNMENT");
            dq.AddColumnItem(new PairColumnValue("NOTES", notes));
            dq.AddWhereItem(new PairColumnValue("ID", id));
            _manager.SqlExecute(dq.UpdateString());
            return notes;
        }

        /// <summary>
        /// Closes a consignment: it appends a fixed "Consignacao Encerrada" event in the same way
        /// as SaveEvent, sets FINISHON to today, and mirrors both changes on the passed entity. The
        /// record is found by store and code, not by reserva.ID.
        /// </summary>
        public jalriren.entities.Reserva EncerrarReserva(jalriren.entities.Reserva reserva)
        {
            var codigo = reserva.Codigo;
            string sqlWhere = @"select 
	                                    a.id
                                    from consignment a
                                    join object a1 on a1.id = a.id
                                    join businessunit b on b.id = a.businessunitid
                                    join object b1 on b1.id = b.id
                                    where b1.code = '{0}' and a1.code = '{1}'";
            string id = _manager.SqlQueryUniq(string.Format(sqlWhere, this._manager.Config.CodLoja, codigo?.Replace("'", "''"))) ?? "";
            if (string.IsNullOrWhiteSpace(id)) throw new Exception("ID inválido");
            
            string sqlGetNotes = @"select a.notes from consignment a where a.id = '{0}'";
            string notes = _manager.SqlQueryUniq(string.Format(sqlGetNotes, id.Replace("'", "''"))) ?? "";
            if (!string.IsNullOrWhiteSpace(notes)) notes += Environment.NewLine + new string('-', 40) + Environment.NewLine;
            notes += "Data: " + DateTime.Now.ToString("dd/MM/yyyy") + Environment.NewLine;
            notes += "Por: " + _manager.Context.User.Identity.Name + Environment.NewLine;
            notes += "Evento: Consignacao Encerrada" + Environment.NewLine;

            DataQuery dq = new DataQuery("CONSIGNMENT");
            dq.AddColumnItem(new PairColumnValue("NOTES", notes));
            // FINISHON uses the eight-digit form, while the entity gets DateTime.Today, so both
            // hold the same calendar day.
            dq.AddColumnItem(new PairColumnValue("FINISHON", DateTime.Now.ToString("yyyyMMdd")));
            dq.AddWhereItem(new PairColumnValue("ID", id));
            _manager.SqlExecute(dq.UpdateString());
            reserva.Observacao = notes;
            reserva.Encerramento = DateTime.Today;
            return reserva;
        }

        /// <summary>
        /// Requires a configured terminal and a code, runs the ConvertConsignment procedure with
        /// the entity's ID, and returns the first value it produces. The consignment is closed only
        /// after that call returns. The terminal setting itself is not passed to the procedure.
        /// </summary>
        public string ConverterReserva(jalriren.entities.Reserva reserva)
        {
            if (string.IsNullOrWhiteSpace(_manager.Config.Terminal))
            {
                throw new Exception("Código do Terminal não configurado.");
            }
            if (string.IsNullOrWhiteSpace(reserva.Codigo))
            {
                throw new Exception("Não foi informado o código da Consignacao");
            }
            var id = string.Format("EXEC ConvertConsignment '{0}'", reserva.ID);
            var notaFiscal = _manager.SqlQueryUniq(id); 
            EncerrarReserva(reserva);
            return notaFiscal;
        }

    }
}
