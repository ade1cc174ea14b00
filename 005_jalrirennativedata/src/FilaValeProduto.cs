/*
 * Reads product-voucher print jobs and records whether each voucher was printed. GetQuery joins
 * retail order items to their order, register, store, back-office partner, customer and the
 * vouchers linked to the order. GetAllImpressaoPedido may append a store filter, then passes the
 * result to ConvertData. Save writes the printed flag back to productvoucherorder by voucher id.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    public class FilaValeProduto : IFilaValeProduto

    {
        private Manager _manager;

        public FilaValeProduto() : this(new Manager())
        {
        }

        public FilaValeProduto(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Items are joined to vouchers on RetailOrderID, so an order with two items and one
        /// voucher yields two rows. VALEIMPRESSO is the constant 0 and the printer columns are
        /// empty strings. MATRIZ is null when the store has no back-office partner. The statement
        /// ends in a where clause so callers can append and-conditions.
        /// </summary>
        private string GetQuery()
        { 
            return @"
                    select
	                    c1.Code AS TERMINAL,
	                    i.Code AS NUMERO_TITULO,
	                    i.id as CHAVE_RETAGUARDA,
	                    'Vale Produto' as DESCR_PRODUTO,
	                    b1.code as PEDIDO, 
	                    a.UnitPrice as PRECO_LIQUIDO,
	                    b1.CreatedOn as DATA,
	                    d1.name as FILIAL, 
	                    f1.Name as MATRIZ,
	                    d1.Code AS CODIGO_FILIAL_ORIGEM, 
	                    0 as VALEIMPRESSO,
	                    e.FederalIdentity as CGC_CPF, 
	                    g1.Code as CODIGO_CLIENTE, 
	                    g1.Name AS APELIDO,
	                    '' as IMPRESSORA,
	                    '' as CODIGO_IMPRESSORA
                    from RetailOrderItem a
                    join RetailOrder b on b.id = a.RetailOrderID
                    join Object b1 on b1.ID = b.id
                    join CashRegister c on c.ID = b.CashRegisterID
                    join Object c1 on c1.ID = c.id
                    join BusinessUnit d on d.ID = b.BusinessUnitID
                    join Object d1 on d1.ID = d.id
                    join BusinessPartner e on e.ID = d.ID
                    left join BusinessPartner f on f.ID = e.BackofficeID
                    left join Object f1 on f1.ID = f.id
                    join Customer g on g.ID = b.CustomerID
                    join Object g1 on g1.ID = g.id
                    join ProductVoucherOrder h on h.RetailOrderID = a.RetailOrderID
                    join ProductVoucher i on i.ID = h.ProductVoucherID 
                    where i.ID is not null
                    ";
        }

        /// <summary>
        /// ValeImpresso differs in casing from the VALEIMPRESSO alias, but DataRow lookup by name
        /// falls back to a case-insensitive match, so it finds that column. The voucher id fills
        /// Identificador, Id and NovoIdentificador. The unit price fills both ValorOriginal and
        /// ValorEmAberto. Null columns such as MATRIZ become empty strings through ToString.
        /// </summary>
        private List<entities.FilaValeProduto> ConvertData(TableControl source)
        {
            var ret = source.DataTable.Select().ToList().Select(item => new entities.FilaValeProduto
            {
                DataVenda = item["DATA"].ToDateTime(),
                Impresso = item["ValeImpresso"].ToInt32(),
                Terminal = item["TERMINAL"].ToString(),
                TerminalValeProduto = new entities.Terminal()
                {
                    Codigo = item["TERMINAL"].ToString(),
                    Impressora = item["IMPRESSORA"].ToString(),
                    CodigoImpressora = item["CODIGO_IMPRESSORA"].ToString()
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["CODIGO_FILIAL_ORIGEM"].ToString(),
                    Nome = item["FILIAL"].ToString(),
                    Matriz = item["MATRIZ"].ToString(),
                    CNPJ = item["CGC_CPF"].ToString()
                },
                Cliente = new entities.Cliente
                {
                    Nome = item["APELIDO"].ToString(),
                    Codigo = item["CODIGO_CLIENTE"].ToString()
                },
                ValeProduto = new entities.ValeProduto()
                {
                    Pedido = item["PEDIDO"].ToString(),
                    NumeroCartao = item["NUMERO_TITULO"].ToString(),
                    Identificador = item["CHAVE_RETAGUARDA"].ToString(),
                    Id = item["CHAVE_RETAGUARDA"].ToString(),
                    NovoIdentificador = item["CHAVE_RETAGUARDA"].ToString(),
                    ValorOriginal = item["PRECO_LIQUIDO"].ToDouble(),
                    ValorEmAberto = item["PRECO_LIQUIDO"].ToDouble(),
                }

            }).ToList();

            return ret;
        }

        public List<entities.FilaValeProduto> GetAllImpressaoPedido(string terminal)
        {
            var query = GetQuery();

            // When terminal is non-blank, rows are limited to the store whose code equals the
            // configured CodLoja. A blank terminal returns rows of every store.
            if (!string.IsNullOrWhiteSpace(terminal))
                query += $" and d1.code = {_manager.Config.CodLoja}";

            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Sets printed on every productvoucherorder row of the voucher to Item.Impresso. Quotes in
        /// the voucher id are doubled, and Item.ValeProduto must be non-null for the id to be read.
        /// </summary>
        public void Save(entities.FilaValeProduto Item)
        {
            var query = $@"update productvoucherorder 
                                                set printed = '{Item.Impresso}' 
                                                where productvoucherid = '{Item.ValeProduto.Id?.Replace("'", "''")}'";

            _manager.SqlExecute(query);
        }
    }
}
