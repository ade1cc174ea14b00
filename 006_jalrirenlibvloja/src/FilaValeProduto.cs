/*
 * Lists product vouchers waiting to be printed and records their print status.
 * GetAllImpressaoPedido runs a query that unions voucher rows from order items and from negative
 * 'R' payments. ConvertData maps each row to a queue entry carrying terminal, store, client and
 * voucher data. Save writes an entry's Impresso value back to the matching rows of both source
 * tables. The Manager runs the SQL and supplies the store code.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.libvloja
{
    public class FilaValeProduto : IFilaValeProduto
    {
        /// <summary>
        /// Runs every query and update, and its Config provides the store code used by
        /// GetAllImpressaoPedido.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Uses a newly created Manager when none is supplied.
        /// </summary>
        public FilaValeProduto() : this(new Manager())
        {

        }
        public FilaValeProduto(Manager pManager)
        {
            this._manager = pManager;
        }


        /// <summary>
        /// Both branches require an order that is not cancelled and whose entry is closed. The
        /// first branch takes item rows flagged ValeProduto = 1 whose ValeImpresso is 0 or 3. The
        /// second takes payment rows of type R with a negative VALOR and impresso 0, and negates
        /// the value so that -50 is reported as 50. UNION ALL takes column names from the first
        /// branch, so the payment's IMPRESSO and negated VALOR come out as ValeImpresso and
        /// PRECO_LIQUIDO, which ConvertData reads for both kinds. The inner join on CLIENTES_VAREJO
        /// drops orders without a registered customer.
        /// </summary>
        private string GetQuery()
        {
            var query = string.Format(@"select	lp.terminal,
                            lvp.NUMERO_TITULO,
                            lvp.CHAVE_RETAGUARDA,
                            'Vale Produto' as DESCR_PRODUTO,
                            lpp.PEDIDO, 
                            lpp.PRECO_LIQUIDO,
                            lp.DATA,
                            f.FILIAL, 
                            f.MATRIZ,
                            lpp.CODIGO_FILIAL_ORIGEM, 
                            lpp.ValeImpresso,
                            f.CGC_CPF, 
                            lp.CODIGO_CLIENTE, 
                            cv.APELIDO,
                            lt.Impressora,
                            lt.Codigo_Impressora
                        from LOJA_PEDIDO_PRODUTO lpp
                            inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO and lp.CODIGO_FILIAL_ORIGEM = lpp.CODIGO_FILIAL_ORIGEM
                            inner join FILIAIS f on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                            inner join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
                            join LJ_VALE_PRODUTO lvp on lvp.NUMERO_TITULO = lpp.NUMERO_VALE_PRODUTO
                            inner join loja_terminais lt on lt.terminal = lp.terminal and (lt.codigo_filial = lp.codigo_filial_origem or lt.codigo_filial = lp.codigo_filial_retirada)
                        where lpp.ValeProduto = 1 and (lpp.ValeImpresso = 0 or lpp.ValeImpresso = 3)  and lp.CANCELADO = 0 AND lp.DIGITACAO_ENCERRADA = 1
                    UNION ALL
                    SELECT
	                        lp.terminal,
	                        lvp.NUMERO_TITULO,
	                        lvp.CHAVE_RETAGUARDA,
	                        'Vale Produto' as DESCR_PRODUTO,
	                        lpp.PEDIDO, 
	                        lpp.VALOR * -1,
	                        lp.DATA,
	                        f.FILIAL, 
	                        f.MATRIZ,
	                        lpp.CODIGO_FILIAL_ORIGEM, 
	                        lpp.IMPRESSO,
	                        f.CGC_CPF, 
	                        lp.CODIGO_CLIENTE, 
	                        cv.APELIDO,
                            lt.Impressora,
                            lt.Codigo_Impressora
                         FROM LOJA_PEDIDO_PGTO lpp
	                        inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO and lp.CODIGO_FILIAL_ORIGEM = lpp.CODIGO_FILIAL_ORIGEM
                            inner join FILIAIS f on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                            inner join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
                            inner join loja_terminais lt on lt.terminal = lp.terminal and (lt.codigo_filial = lp.codigo_filial_origem or lt.codigo_filial = lp.codigo_filial_retirada)
                            join LJ_VALE_PRODUTO lvp on lvp.NUMERO_TITULO = lpp.NUMERO_TITULO
                        where (TIPO_PGTO='R' AND VALOR < 0 and lpp.impresso = 0) and lp.CANCELADO = 0 AND lp.DIGITACAO_ENCERRADA = 1");
            return query;
        }

        /// <summary>
        /// Builds one entry per row. The voucher key CHAVE_RETAGUARDA fills Identificador, Id and
        /// NovoIdentificador alike, and PRECO_LIQUIDO fills both ValorOriginal and ValorEmAberto.
        /// Impresso is read from ValeImpresso, which for payment rows carries their IMPRESSO value.
        /// </summary>
        private List<entities.FilaValeProduto> ConvertData(TableControl source)
        {

            var listaFilaValeProduto = source
            .DataTable
            .Select().ToList()
            .Select(item => new entities.FilaValeProduto
            {
                DataVenda = item["DATA"].ToDateTime(),
                Impresso = item["ValeImpresso"].ToInt32(0),
                Terminal = item["TERMINAL"].ToString(),
                TerminalValeProduto = new entities.Terminal
                {
                    Codigo = item["TERMINAL"].ToString(),
                    Impressora = item["IMPRESSORA"].ToString(),
                    CodigoImpressora = item["CODIGO_IMPRESSORA"].ToString()
                },
                Filial = new entities.Filial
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
                ValeProduto = new entities.ValeProduto
                {
                    Pedido = item["PEDIDO"].ToString(),
                    NumeroCartao = item["NUMERO_TITULO"].ToString(),
                    Identificador = item["CHAVE_RETAGUARDA"].ToString(),
                    Id = item["CHAVE_RETAGUARDA"].ToString(),
                    NovoIdentificador = item["CHAVE_RETAGUARDA"].ToString(),
                    ValorOriginal = item["PRECO_LIQUIDO"].ToDouble(0d),
                    ValorEmAberto = item["PRECO_LIQUIDO"].ToDouble(0d),
                }
            }).ToList();
            return listaFilaValeProduto;
        }

        /// <summary>
        /// A nonblank terminal adds a filter on the configured store code, but the terminal text
        /// itself does not enter the query. A blank or null terminal adds no store filter.
        /// </summary>
        public List<entities.FilaValeProduto> GetAllImpressaoPedido(string terminal)
        {
            var query = GetQuery();
            if (!string.IsNullOrWhiteSpace(terminal)) query += string.Format(" and lpp.CODIGO_FILIAL_ORIGEM = {0}", _manager.Config.CodLoja);
            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Runs two updates in one batch with the same values: ValeImpresso on voucher item rows
        /// and Impresso on negative R payment rows, each matched by order and voucher number. This
        /// covers entries from either branch of the query. Single quotes in the order and voucher
        /// numbers are doubled before they are inserted.
        /// </summary>
        public void Save(entities.FilaValeProduto Item)
        {
            var query = string.Format(@"UPDATE Loja_Pedido_Produto SET 
                                                    ValeImpresso = '{0}' 
                                                WHERE   Pedido = '{1}' AND 
                                                        ValeProduto = 1 AND
                                                        NUMERO_VALE_PRODUTO = '{2}'
                                             UPDATE LOJA_PEDIDO_PGTO SET 
                                                    Impresso = '{0}' 
                                                WHERE   Pedido = '{1}' AND 
                                                        TIPO_PGTO='R' AND
                                                        VALOR < 0 AND
                                                        NUMERO_TITULO = '{2}'", Item.Impresso, Item.ValeProduto.Pedido?.Replace("'", "''"), Item.ValeProduto.NumeroCartao?.Replace("'", "''"));
            _manager.SqlExecute(query);
        }
    }
}
