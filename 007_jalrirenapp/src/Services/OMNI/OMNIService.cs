/*
 * The omnichannel (OMNI) order of the OMNI screen: a new order, items from this store or from
 * another branch's stock, the client's delivery addresses and the order's discounts, over
 * biz.Pedido, biz.Produto, biz.Estoque and the contact addresses (IContato). Freight is
 * calculated by the e-commerce freight web service (FreteService).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.services.core.OMNI
{
    public class OMNIService
    {
        private readonly Conta conta;

        public OMNIService(Conta conta)
        {
            this.conta = conta;
        }

        /// <summary>A blank OMNI order: the session's order is cleared (biz.Pedido.NewItem).</summary>
        public jalriren.entities.Pedido PreparePedido(jalriren.entities.Pedido pedido)
        {
            return jalriren.biz.Pedido.NewItem();
        }

        /// <summary>
        /// Brings the order's discount and surcharge amounts/percentages and its total in line with
        /// the stored order (biz.Pedido.UpdateDescontoNoPedido); an order not saved yet has none.
        /// </summary>
        public jalriren.entities.Pedido CalcularDescontos(jalriren.entities.Pedido pedido)
        {
            if (pedido == null || string.IsNullOrWhiteSpace(pedido.Numero))
                return pedido;

            jalriren.biz.Pedido.UpdateDescontoNoPedido(pedido);
            return jalriren.biz.Pedido.Get(pedido.Numero);
        }

        /// <summary>Adds the product of the barcode from this store's stock.</summary>
        public jalriren.entities.Pedido AddProduto(jalriren.entities.Pedido pedido, string codigoBarras)
        {
            return jalriren.biz.Pedido.AddItemPedidoOMNI(pedido, codigoBarras, false);
        }

        /// <summary>
        /// Adds the product of the barcode from the stock of another branch (biz.Estoque.GetAllByFilial)
        /// and makes that branch the order's destination branch.
        /// </summary>
        public jalriren.entities.Pedido AddProdutoFilial(jalriren.entities.Pedido pedido, string codigoBarras, string filial)
        {
            var barra = jalriren.biz.Produto.GetCodigoBarra(codigoBarras);

            if (barra == null)
                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarras));

            var estoque = jalriren.biz.Estoque.GetAllByFilial(barra.Produto.Codigo, filial)
                .Where(a => a.CorProduto == barra.CorProduto.Codigo)
                .SelectMany(a => a.EstoqueTamanhos ?? new List<jalriren.entities.EstoqueTamanho>())
                .Where(a => a.Tamanho.Posicao == barra.Tamanho.Posicao)
                .Sum(a => a.Quantidade);

            if (estoque <= 0)
                throw new BusinessException(string.Format("Produto '{0}' sem estoque na filial '{1}'.", codigoBarras, filial));

            var novoPedido = jalriren.biz.Pedido.AddItemPedidoOMNI(pedido, codigoBarras, false);

            if (novoPedido != null)
            {
                jalriren.biz.Pedido.UpdateFilialDestino(novoPedido.Numero, filial);
                novoPedido = jalriren.biz.Pedido.Get(novoPedido.Numero);
            }

            return novoPedido;
        }

        /// <summary>The client with its delivery addresses.</summary>
        public ClienteOMNI ObterCliente(string codigoCliente)
        {
            var cliente = jalriren.biz.Cliente.Get(codigoCliente);

            if (cliente == null)
                throw new BusinessException(string.Format("Cliente '{0}' não encontrado.", codigoCliente));

            return new ClienteOMNI
            {
                Codigo = cliente.Codigo,
                Cliente = cliente,
                Enderecos = jalriren.biz.Interface.CreateContato().GetAll(cliente),
            };
        }

        public List<jalriren.entities.ContatoEndereco> getEnderecosCliente(string codigoCliente)
        {
            // The data layer reads the whole client: its main address is the first delivery address.
            var cliente = jalriren.biz.Cliente.Get(codigoCliente) ?? new jalriren.entities.Cliente { Codigo = codigoCliente };
            return jalriren.biz.Interface.CreateContato().GetAll(cliente);
        }

        /// <summary>Saves the client's addresses (the contact of each address is the client).</summary>
        public void AdicionarEnderecoCliente(ClienteOMNI cliente)
        {
            var contato = jalriren.biz.Interface.CreateContato();

            foreach (var endereco in cliente.Enderecos)
            {
                endereco.CodigoContato = cliente.Codigo;
                contato.Save(endereco);
            }
        }
    }

    /// <summary>A client of an OMNI order with its delivery addresses.</summary>
    public class ClienteOMNI
    {
        public string Codigo { get; set; }
        public jalriren.entities.Cliente Cliente { get; set; }
        public List<jalriren.entities.ContatoEndereco> Enderecos { get; set; }
    }

    /// <summary>
    /// Freight of an OMNI order, calculated by the e-commerce admin web service
    /// (biz.VtexWS.Service.FreightCalculateV3, at appSettings "VtexWS.Service") for the order's
    /// items (their SKU: barcode, else product code, and quantity) and the delivery CEP.
    /// </summary>
    public class FreteService
    {
        private readonly Conta conta;

        public FreteService(Conta conta)
        {
            this.conta = conta;
        }

        public RetornoCalculoFrete CalcularFrete(jalriren.entities.Pedido pedido, string cep)
        {
            var cepNumeros = new string((cep ?? string.Empty).Where(char.IsDigit).ToArray());
            if (cepNumeros.Length != 8)
                throw new BusinessException(string.Format("CEP '{0}' inválido: informe os 8 dígitos do CEP de entrega.", cep));

            var contexto = (pedido?.Itens ?? new List<jalriren.entities.ItemPedido>())
                .Where(i => !i.Cancelado && i.Quantidade > 0 && (!string.IsNullOrWhiteSpace(i.CodigoBarras) || i.Produto?.Codigo != null))
                .GroupBy(i => string.IsNullOrWhiteSpace(i.CodigoBarras) ? i.Produto.Codigo : i.CodigoBarras)
                .Select(g => new jalriren.biz.VtexWS.FreightStockKeepingUnitContextDTO { StockKeepingUnitRefId = g.Key, Quantity = g.Sum(i => i.Quantidade), QuantitySpecified = true })
                .ToArray();
            if (contexto.Length == 0)
                throw new BusinessException("Informe os produtos do pedido para calcular o frete.");

            if (string.IsNullOrWhiteSpace(jalriren.biz.Settings.GetAppSetting("VtexWS.Service")))
                throw new BusinessException("O endereço do serviço de frete do e-commerce (VtexWS.Service) não está configurado.");

            var fretes = new jalriren.biz.VtexWS.Service().FreightCalculateV3(contexto, cepNumeros);
            if (fretes == null || fretes.Length == 0)
                throw new BusinessException(string.Format("O e-commerce não entrega no CEP '{0}'.", cep));

            return new RetornoCalculoFrete
            {
                RetornoFrete = fretes.Select(f => new jalriren.entities.Frete
                {
                    ValorFrete = f.FreightValue ?? 0,
                    TempoEntrega = f.DaysForFreightDelivery ?? 0,
                    TipoFrete = f.FreightName,
                    DadosAdicionais = f.StockKeepingUnitRefId
                }).ToList(),
                DetalhesFrete = string.Join("; ", fretes.GroupBy(f => f.FreightName).Select(g =>
                    string.Format("{0}: R$ {1:N2} em até {2} dias", g.Key, g.Sum(f => f.FreightValue ?? 0), g.Max(f => f.DaysForFreightDelivery ?? 0))))
            };
        }
    }

    public class RetornoCalculoFrete
    {
        /// <summary>Freight options per product.</summary>
        public List<jalriren.entities.Frete> RetornoFrete { get; set; }
        public string DetalhesFrete { get; set; }
    }
}
