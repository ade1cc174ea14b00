/*
 * Looks up promotion-engine data in SQL for a retail store: the IDs of promotions that apply to a
 * store, customer and payment method, and the promotion records tied to a store order or to a
 * fiscal receipt. Each override builds one SQL text with its arguments passed through EscapeSql
 * and placed inside quoted literals. It runs that text through the shared _manager and returns the
 * resulting DataTable as is. The _manager field is set by one of the two constructors, so every
 * query depends on the Manager chosen at construction.
 */
using jalriren.data;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace jalriren.libvloja
{
    public class MotorPromocao : data.Data.MotorPromocao
    {
        /// <summary>
        /// Builds its Manager from the current HTTP request context.
        /// </summary>
        public MotorPromocao()
        {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Lets the caller supply a Manager, so queries can share one it already holds.
        /// </summary>
        public MotorPromocao(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// The result holds only IDs that pass all three filters, because INTERSECT keeps rows
        /// found in every branch and also drops duplicate IDs. For example, a promotion limited to
        /// store A (type 1) that is open to the public and allows every payment method is returned
        /// for store A and for no other store.
        /// </summary>
        protected override DataTable ConsultarPromocoesAtivas(string codigoFilial, string codigoCliente, string formaPagamento)
        {
            // In the store and payment branches, the left join leaves mpl.ID or mpfp.ID null when
            // the item is not listed, which type 1 rejects and type 2 accepts. An unknown store or
            // payment code makes its cross join empty, so the whole result is empty. The consumer
            // branch accepts promotions that list this customer, or promotions with no consumer
            // rows at all.
            string sql = $@"
					 
					select mp.ID
	                from MotorPromocao mp 
	                --cross join Filiais f 
                    cross join LOJAS_VAREJO f 
	                left join MotorPromocaoLojas mpl on mpl.MotorPromocaoID = mp.ID and mpl.Filial = f.codigo_filial
	                --where f.clifor = '{EscapeSql(codigoFilial)}'
                    where f.codigo_filial = '{EscapeSql(codigoFilial)}'
	                and
	                (
		                (mp.LojasPermitidasTipo = 0) or						-- todas
		                (mp.LojasPermitidasTipo = 1 and mpl.ID is not null) or	-- somente
		                (mp.LojasPermitidasTipo = 2 and mpl.ID is null)			-- exceto
	                )
	                and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte

	                INTERSECT	
	                select ID from 
	                (
	                --	-- campanha com identificacao de consumidor
	                	select mp.ID
	                	from MotorPromocaoConsumidor mpc
	                	join MotorPromocao mp on mp.ID = mpc.MotorPromocaoID
	                	where mpc.CodigoCliente = '{EscapeSql(codigoCliente)}'
	                		and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte
		                 union 
		                -- campanha publica
		                select mp.ID
		                from MotorPromocao mp
		                left join MotorPromocaoConsumidor mpc on mp.id = mpc.MotorPromocaoID
		                where mpc.ID is null
			                and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte
	                ) A

	                INTERSECT						

	                select mp.ID 
	                from MotorPromocao mp 
	                cross join Loja_Formas_Pgto p 
	                left join MotorPromocaoFormaPgto mpfp on mpfp.MotorPromocaoID = mp.ID and mpfp.CodFormaPgto = p.cod_forma_pgto
	                where p.cod_forma_pgto ='{EscapeSql(formaPagamento)}'
	                and
	                (
		                (mp.FormasPgtoPermitidasTipo = 0) or						-- todas
		                (mp.FormasPgtoPermitidasTipo = 1 and mpfp.ID is not null) or	-- somente
		                (mp.FormasPgtoPermitidasTipo = 2 and mpfp.ID is null)			-- exceto
	                )
	                and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte
					";
            // The table has a single ID column and has no rows when no promotion matches.
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return dt;
        }

        protected override DataTable ConsultarMotorPromocaoPedido(string codigoFilial, string pedido)
        {
            // The inner join needs a loja_pedido row whose pickup store equals the promotion
            // record's origin store. It puts the order's CANCELADO flag before every
            // PromocaoPedido column.
            string sql = $@"
                        select 
                            LP.CANCELADO, PP.* 
                        from PromocaoPedido pp 
                            join loja_pedido lp on pp.Pedido = lp.pedido and pp.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_RETIRADA
                         where pp.pedido = '{EscapeSql(pedido)}' and pp.CODIGO_FILIAL_ORIGEM = '{EscapeSql(codigoFilial)}'";

            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return dt;
        }

        protected override DataTable ConsultarMotorPromocaoNotaFiscal(string codigoFilial, string nfnumero, string serie)
        {
            // Both UNION ALL branches return the same column list, one found through
            // LOJA_NOTA_FISCAL and one through loja_cf_sat, and UNION ALL keeps duplicate rows.
            // Since every join is inner, a receipt without a linked sale, order, promotion record
            // or customer adds no rows.
            string sql = $@"
                           SELECT 
                            LP.CANCELADO, PP.* , Data = ln.EMISSAO, CPF = c.CPF_CGC
					   FROM LOJA_NOTA_FISCAL ln 
                            JOIN loja_venda_pgto lvp on ln.nf_numero = lvp.numero_fiscal_venda -- arrumar join com serie
							JOIN loja_venda lv on lv.lancamento_caixa = lvp.lancamento_caixa and lv.terminal = lvp.terminal
							JOIN loja_pedido lp on lp.ticket_venda = lv.Ticket
							JOIN PromocaoPedido pp on pp.Pedido = lp.pedido and pp.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_RETIRADA
							JOIN Clientes_varejo c on c.Codigo_cliente = lp.codigo_cliente
					   WHERE 
							ln.nf_numero = '{EscapeSql(nfnumero)}' and ln.serie_nf = '{EscapeSql(serie)}' and ln.codigo_filial = '{EscapeSql(codigoFilial)}'
					    union all
					    SELECT 
                                LP.CANCELADO, PP.* , Data = lcs.EMISSAO, CPF = c.CPF_CGC
					        FROM loja_cf_sat lcs
							    JOIN loja_venda lv on lv.lancamento_caixa = lcs.lancamento_caixa and lv.terminal = lcs.terminal
							    JOIN loja_pedido lp on lp.ticket_venda = lv.Ticket
							    JOIN PromocaoPedido pp on pp.Pedido = lp.pedido and pp.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_RETIRADA
								JOIN Clientes_varejo c on c.Codigo_cliente = lp.codigo_cliente
					        WHERE 
							    lcs.id_loja_cf_sat = '{EscapeSql(nfnumero)}' and lcs.serie_nf = '{EscapeSql(serie)}' and lcs.codigo_filial = '{EscapeSql(codigoFilial)}'";

            // Each row adds the emission date as Data and the customer's CPF_CGC as CPF.
            DataTable dt = _manager.SqlQuery(sql).DataTable;
            return dt;
        }
    }
}
