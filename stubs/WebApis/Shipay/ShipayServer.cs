using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.webapis.Shipay
{
    /// <summary>
    /// Shipay proxy stand-in (biz.Shipay): login of a store with the proxy token, the wallets it takes,
    /// and the orders it is sent, kept with their state: pending when made, approved when paid through
    /// the stand-in's own route POST /pagar/{order_id}, cancelled when a pending order is cancelled,
    /// refunded when a paid one is.
    /// </summary>
    public class ShipayServer : ApiServer
    {
        readonly string[] carteiras;

        public ShipayServer(string arquivo, string[] carteiras) : base(arquivo)
        {
            this.carteiras = carteiras.Select(c => c.Trim().ToLowerInvariant()).ToArray();
        }

        protected override Resposta Atender(string rota, JToken corpo, string bearer)
        {
            var pedidos = (JObject)Ler("{}");
            if (rota.StartsWith("/pagar/"))
                return Mudar(pedidos, rota.Substring(7), s => s == "pending" ? "approved" : null);
            if (!TokenValido(bearer)) return NaoAutorizado();
            switch (rota)
            {
                case "/shipay/login":
                    if (string.IsNullOrWhiteSpace((string)corpo["filial"])) return NaoAutorizado();
                    return Resposta.De(new { access_token = NovoToken(), filial = (string)corpo["filial"] });
                case "/shipay/getwallet":
                    return Resposta.De(carteiras.Select(c => new { wallet = c, administradora = c, active = true }));
                case "/shipay/executeorder":
                    {
                        var order = (JObject)corpo["order"];
                        string wallet = ((string)order?["wallet"])?.ToLowerInvariant();
                        if (!carteiras.Contains(wallet)) return Resposta.De(new { mensagem = "Carteira não aceita: " + wallet }, 400);
                        if ((decimal)order["total"] <= 0) return Resposta.De(new { mensagem = "O total deve ser maior que zero." }, 400);
                        string id = Guid.NewGuid().ToString();
                        pedidos[id] = new JObject { ["order_id"] = id, ["status"] = "pending", ["filial"] = corpo["filial"], ["order"] = order, ["criado"] = DateTime.Now };
                        Gravar(pedidos);
                        return Resposta.De(new { order_id = id, status = "pending", order_ref = order["order_ref"], wallet, total = order["total"] });
                    }
                case "/shipay/getstatusorder":
                    return Estado(pedidos, (string)corpo["order_id"]);
                case "/shipay/cancelorder":
                    return Mudar(pedidos, (string)corpo["order_id"], s => s == "pending" ? "cancelled" : s == "approved" ? "refunded" : null);
                case "/shipay/cancelignoredorder":
                    return Mudar(pedidos, (string)corpo["order_id"], s => s == "pending" ? "cancelled" : null);
                default:
                    return null;
            }
        }

        static Resposta Estado(JObject pedidos, string id)
        {
            var pedido = id == null ? null : pedidos[id];
            if (pedido == null) return Resposta.De(new { mensagem = "Ordem não encontrada: " + id }, 404);
            return Resposta.De(new { order_id = id, status = pedido["status"], total = pedido["order"]["total"], wallet = pedido["order"]["wallet"] });
        }

        /// <summary>Moves the order to the state the change gives for its state; an order it leaves as it is answers its state, 409.</summary>
        Resposta Mudar(JObject pedidos, string id, Func<string, string> mudanca)
        {
            var pedido = id == null ? null : pedidos[id];
            if (pedido == null) return Estado(pedidos, id);
            string novo = mudanca((string)pedido["status"]);
            var resposta = Estado(pedidos, id);
            if (novo == null) { resposta.Status = 409; return resposta; }
            pedido["status"] = novo;
            Gravar(pedidos);
            return Estado(pedidos, id);
        }
    }
}
