/* Motor de promoções da base nativa. O cálculo e a sincronização, comuns às duas camadas, estão em
   jalriren.data.Data.MotorPromocao; aqui ficam as consultas que olham loja, forma de pagamento, pedido e
   nota, escritas sobre as tabelas e visões nativas. */
using jalriren.data;
using jalriren.data.Data;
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

namespace jalriren.nativedata
{
    /// <summary>
    /// Both constructors set the base class's _manager field, which every query below goes through.
    /// </summary>
    public class MotorPromocao : jalriren.data.Data.MotorPromocao
    {
        public MotorPromocao()
        {
            // Builds its own Manager from HttpContext.Current, which ties this instance to the
            // current request's context.
            _manager = new Manager(HttpContext.Current);
        }

        public MotorPromocao(Manager pManager)
        {
            _manager = pManager;
        }

        protected override DataTable ConsultarPromocoesAtivas(string codigoFilial, string codigoCliente, string formaPagamento)
        {
            // Returns a promotion only when its ID is in all three INTERSECTed sets: allowed for
            // the store, aimed at this customer or public, and allowed for the payment form. Each
            // set also requires Ativo = 1 and today inside ValidadeDe..ValidadeAte. For stores and
            // payment forms, type 0 admits all, 1 only those listed, and 2 all but those listed.
            // The store and payment codes enter through cross joins, so an unknown code gives an
            // empty set and no promotions at all, even for type 0. A null customer code still gets
            // the public campaigns, which are those with no MotorPromocaoConsumidor row.
            string sql = @"
                    select mp.ID
                    from MotorPromocao mp
                        cross join (select b1.Code as codigo_filial from BusinessUnit b join Object b1 on b1.ID = b.ID where b1.Code = @codigoFilial) f
                        left join MotorPromocaoLojas mpl on mpl.MotorPromocaoID = mp.ID and mpl.Filial = f.codigo_filial
                    where
                    (
                        (mp.LojasPermitidasTipo = 0) or                         -- todas
                        (mp.LojasPermitidasTipo = 1 and mpl.ID is not null) or  -- somente
                        (mp.LojasPermitidasTipo = 2 and mpl.ID is null)         -- exceto
                    )
                    and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte

                    INTERSECT
                    select ID from
                    (
                        -- campanha com identificacao de consumidor
                        select mp.ID
                        from MotorPromocaoConsumidor mpc
                        join MotorPromocao mp on mp.ID = mpc.MotorPromocaoID
                        where mpc.CodigoCliente = @codigoCliente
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
                        cross join (select a1.Code as cod_forma_pgto from PaymentTerm a join Object a1 on a1.ID = a.ID where a1.Code = @formaPagamento) p
                        left join MotorPromocaoFormaPgto mpfp on mpfp.MotorPromocaoID = mp.ID and mpfp.CodFormaPgto = p.cod_forma_pgto
                    where
                    (
                        (mp.FormasPgtoPermitidasTipo = 0) or                          -- todas
                        (mp.FormasPgtoPermitidasTipo = 1 and mpfp.ID is not null) or  -- somente
                        (mp.FormasPgtoPermitidasTipo = 2 and mpfp.ID is null)         -- exceto
                    )
                    and mp.Ativo = 1 and getdate() between mp.ValidadeDe AND mp.ValidadeAte";
            DataTable dt = _manager.SqlQuery(sql,
                new PairColumnValue("@codigoFilial", codigoFilial),
                new PairColumnValue("@codigoCliente", codigoCliente),
                new PairColumnValue("@formaPagamento", formaPagamento)).DataTable;
            return dt;
        }

        protected override DataTable ConsultarMotorPromocaoPedido(string codigoFilial, string pedido)
        {
            // Returns the promotion rows of the order in the given store, with Cancelado = 1 when
            // the order's Status is 2. The inner join drops promotion rows whose order is not in
            // CPedidoVarejo.
            string sql = @"
                        select
                            [Cancelado] = case when b.[Status] = 2 then 1 else 0 end, pp.*
                        from PromocaoPedido pp
                            join [CPedidoVarejo] b (nolock) on b.[Codigo] = pp.PEDIDO and b.[Filial.CodigoLoja] = pp.CODIGO_FILIAL_ORIGEM
                        where pp.PEDIDO = @pedido and pp.CODIGO_FILIAL_ORIGEM = @codigoFilial";

            DataTable dt = _manager.SqlQuery(sql,
                new PairColumnValue("@pedido", pedido),
                new PairColumnValue("@codigoFilial", codigoFilial)).DataTable;
            return dt;
        }

        protected override DataTable ConsultarMotorPromocaoNotaFiscal(string codigoFilial, string nfnumero, string serie)
        {
            // Follows the invoice, found by number, series and issuing store, to its retail sale,
            // then the order, then the order's promotion rows, adding the issue date and the
            // customer's CPF. The left join keeps such rows with a null CPF when the order has no
            // customer.
            string sql = @"
                        select
                            [Cancelado] = case when b.[Status] = 2 then 1 else 0 end, pp.*, [Data] = n.[Emissao], [CPF] = c.[CPF]
                        from [CNotaFiscal] n (nolock)
                            join [CVendaVarejo] v (nolock) on v.[NotaFiscal.ID] = n.[ID]
                            join [CPedidoVarejo] b (nolock) on b.[VendaVarejo.ID] = v.[ID]
                            join PromocaoPedido pp on pp.PEDIDO = b.[Codigo] and pp.CODIGO_FILIAL_ORIGEM = b.[Filial.CodigoLoja]
                            left join [CContato] c (nolock) on c.[ID] = b.[Cliente.Contato.ID]
                        where n.[Codigo] = @numero
                            and n.[Serie.Codigo] = @serie
                            and n.[Emitente.Filial.CodigoLoja] = @codigoFilial";

            DataTable dt = _manager.SqlQuery(sql,
                new PairColumnValue("@numero", nfnumero),
                new PairColumnValue("@serie", serie),
                new PairColumnValue("@codigoFilial", codigoFilial)).DataTable;
            return dt;
        }
    }
}
