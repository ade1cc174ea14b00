/*
 * Data holder for one document with issue and due dates, original and open amounts, owner codes
 * and linked items, Cliente and Pedido; nothing keeps these consistent.
 */
using System.Collections.Generic;

namespace jalriren.entities {
    public class Vouch {
        public string ChaveRetaguarda { get; set; }
        public string NumeroTitulo { get; set; }
        public string Documento { get; set; }
        /// <summary>
        /// Not nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public System.DateTime Emissao { get; set; }
        public System.DateTime Vencimento { get; set; }
        public decimal ValorOriginal { get; set; }
        public decimal ValorAberto { get; set; }
        public decimal ValorAbertoInicial { get; set; }
        public string ChequeCartao { get; set; }
        public string CodigoCliente { get; set; }
        /// <summary>
        /// A plain string here, unlike the Filial object on Vendedor.
        /// </summary>
        public string Filial { get; set; }
        public string CodigoFilial { get; set; }
        /// <summary>
        /// Has no initializer, so Itens is null until assigned.
        /// </summary>
        public List<ItemPedido> Itens { get; set; }
        public Cliente Cliente { get; set; }
        public Pedido Pedido { get; set; }
    }
}
