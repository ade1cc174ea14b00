/*
 * Totals of the dashboards: TotalResponse of DashboardController, and the omnichannel orders of
 * OMNIDashboardController (biz.Pedido: the store's orders that carry an OMNI order, with their
 * items), each read as its kind of sale, place, delivery state and the stock each item goes to.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using jalriren.entities;

namespace jalriren.app
{
    public class TotalResponse
    {
        public int NumeroAtendimentos { get; set; }
        public decimal ValorTotalAtendimentos { get; set; }
        public int NumeroCancelamentos { get; set; }
        public decimal ValorTotalCancelamentos { get; set; }
        public decimal TicketMedioAtendimentos { get; set; }
        public int ProdutosPorAtendimento { get; set; }
    }
}

namespace jalriren.app.Models
{
    public enum TipoVenda { PREVENDA, ECOMMERCE, ECOMMERCEX3 }

    public enum LocalPedido { VENDA_FUTURA, TROCA, ACERTO, ASSISTENCIA, CONSERTO, EMPRESTIMO }

    public enum StatusEntrega { PROCESSANDO_RETIRADA, RETIRADO_LOJA, PENDENTE_ENVIO }

    public enum EnviarEstoque { EnviarOutroEstoque, IndisponivelNaLoja, FalhaComunicacaoEstoque, EnviarEstoqueAtacado }

    public static class GlobalConstant
    {
        /// <summary>AppSettings ProcessarPromocoes ("true"): the promotions engine handles the orders.</summary>
        public static bool PROCESSAR_PROMOCOES => ConfigurationManager.AppSettings["ProcessarPromocoes"].ToBoolean();

        public const string MARCA_GRAMADO = "GRAMADO";
    }

    public class MarcaPedidoOMNI
    {
        /// <summary>The brands (Grife) of the order's products.</summary>
        public string marca { get; set; }
    }

    public class ItemPedidoOMNI
    {
        /// <summary>Where the item's stock comes from: another store's (EnviarOutroEstoque), or null from this store.</summary>
        public string enviarEstoque { get; set; }
    }

    public class PedidoOMNI
    {
        public TipoVenda tipoVenda { get; set; }
        public decimal valorFinal { get; set; }
        public StatusPedido status { get; set; }
        public LocalPedido localPedido { get; set; }
        public StatusEntrega statusEntrega { get; set; }
        public List<ItemPedidoOMNI> itensPedidos { get; set; }
        public MarcaPedidoOMNI pedido { get; set; }
    }

    public class dashboardBe
    {
        /// <summary>
        /// The store's OMNI orders: imported from the e-commerce (ECOMMERCE) or made at the store
        /// (PREVENDA); an exchange (TROCA) or a future delivery; taken away when every OMNI item was
        /// picked up, to send when another store delivers (FilialOMNI), else awaiting pick-up.
        /// </summary>
        public Tuple<List<PedidoOMNI>> GetTotaisOMNI()
        {
            var pedidos = biz.Pedido.GetAll(null, null, null, null, null, null, null, null, null, null, TipoOMNI.ativo)
                .Where(p => !string.IsNullOrWhiteSpace(p.PedidoOMNI)).ToList();
            return Tuple.Create(pedidos.Select(p =>
            {
                var itens = biz.Pedido.GetItens(p.Numero) ?? new List<entities.ItemPedido>();
                var itensOMNI = itens.Where(i => i.ItemOMNI && !i.Cancelado).ToList();
                return new PedidoOMNI
                {
                    tipoVenda = p.ImportadoOMNI ? TipoVenda.ECOMMERCE : TipoVenda.PREVENDA,
                    valorFinal = p.Total,
                    status = p.Status,
                    localPedido = p.QtdeTroca > 0 ? LocalPedido.TROCA : LocalPedido.VENDA_FUTURA,
                    statusEntrega = itensOMNI.Count > 0 && itensOMNI.All(i => i.status == StatusOMNI.Retirado) ? StatusEntrega.RETIRADO_LOJA
                        : !string.IsNullOrWhiteSpace(p.FilialOMNI) && p.FilialOMNI != p.Filial?.Codigo ? StatusEntrega.PENDENTE_ENVIO
                        : StatusEntrega.PROCESSANDO_RETIRADA,
                    itensPedidos = itens.Select(i => new ItemPedidoOMNI { enviarEstoque = i.ItemOMNI ? EnviarEstoque.EnviarOutroEstoque.ToString() : null }).ToList(),
                    pedido = new MarcaPedidoOMNI { marca = string.Join(",", itens.Select(i => i.Produto?.Grife).Where(g => !string.IsNullOrEmpty(g))) }
                };
            }).ToList());
        }
    }
}
