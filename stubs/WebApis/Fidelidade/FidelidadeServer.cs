/*
 * Serves the loyalty routes on the shared listener: each call needs a token the listener issued,
 * reads the whole state (saldos keyed by an 11-digit CPF, clientes keyed by code), handles one
 * route and writes the state back only when the switch is left by break. A balance query, a
 * refused movement and a client lookup therefore leave the file as it was. Balances change only
 * through Movimentar, which adds the signed amount and logs the movement.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.webapis.Fidelidade
{
    /// <summary>
    /// Loyalty API stand-in (biz.Fidelidade): balance per CPF with its movements (credits of orders,
    /// redemptions against sales, reversals of an order's credits) and the loyalty client records.
    /// A redemption above the balance is refused.
    /// </summary>
    public class FidelidadeServer : ApiServer
    {
        public FidelidadeServer(string arquivo) : base(arquivo) { }

        static string Digitos(JToken valor) => new string(((string)valor ?? "").Where(char.IsDigit).ToArray());

        protected override Resposta Atender(string rota, JToken corpo, string bearer)
        {
            if (!TokenValido(bearer)) return NaoAutorizado();
            var estado = (JObject)Ler("{\"saldos\":{},\"clientes\":{}}");
            var saldos = (JObject)estado["saldos"];
            Resposta resposta;
            switch (rota)
            {
                case "/saldo/obtersaldo":
                    return Resposta.De(Conta(saldos, Digitos(corpo["cpf"])));
                case "/saldo/gerarcreditoparatroco":
                    {
                        var conta = Conta(saldos, Digitos(corpo["CPF"]));
                        decimal valor = (decimal)corpo["VALOR_TROCO"];
                        if (valor <= 0) return Resposta.De(new { sucesso = false, mensagem = "O valor do crédito deve ser maior que zero." });
                        Movimentar(conta, "credito", valor, (string)corpo["PEDIDO"], (string)corpo["CODIGO_LOJA"], (string)corpo["MENSAGEM"]);
                        resposta = Resposta.De(new { sucesso = true, cpf = conta["cpf"], valor, saldo = conta["saldo"] });
                        break;
                    }
                case "/saldo/registrarresgate":
                    {
                        var conta = Conta(saldos, Digitos(corpo["cpf"]));
                        decimal valor = (decimal)corpo["valorResgate"];
                        if (valor <= 0 || valor > (decimal)conta["saldo"])
                            return Resposta.De(new { sucesso = false, mensagem = string.Format("Resgate de {0:0.00} recusado: o saldo do CPF é {1:0.00}.", valor, (decimal)conta["saldo"]), saldo = conta["saldo"] });
                        if (valor > (decimal)corpo["valorVenda"])
                            return Resposta.De(new { sucesso = false, mensagem = "O resgate não pode superar o valor da venda.", saldo = conta["saldo"] });
                        Movimentar(conta, "resgate", -valor, (string)corpo["operacaodecaoId"], null, null);
                        resposta = Resposta.De(new { sucesso = true, cpf = conta["cpf"], valor, saldo = conta["saldo"] });
                        break;
                    }
                case "/saldo/estornarcreditopedido":
                    {
                        // Each credit of the order in that store not reversed yet is taken back.
                        string pedido = (string)corpo["CupomFiscal"], loja = (string)corpo["CodigoFilial"];
                        decimal estornado = 0;
                        foreach (JObject conta in saldos.Properties().Select(p => p.Value))
                            foreach (var credito in conta["movimentos"].Where(m => (string)m["tipo"] == "credito" && (string)m["pedido"] == pedido && (string)m["loja"] == loja && m["estornado"] == null).ToList())
                            {
                                credito["estornado"] = true;
                                Movimentar(conta, "estorno", -(decimal)credito["valor"], pedido, loja, null);
                                estornado += (decimal)credito["valor"];
                            }
                        resposta = Resposta.De(new { sucesso = estornado > 0, pedido, estornado });
                        break;
                    }
                case "/cliente/savecliente":
                    {
                        string codigo = (string)corpo["CodigoCliente"];
                        if (string.IsNullOrWhiteSpace(codigo)) return Resposta.De(new { sucesso = false, mensagem = "CodigoCliente é obrigatório." }, 400);
                        estado["clientes"][codigo] = corpo;
                        resposta = Resposta.De(corpo);
                        break;
                    }
                case "/cliente/getcliente":
                    return Resposta.De(estado["clientes"][(string)corpo] ?? JValue.CreateNull());
                default:
                    return null;
            }
            Gravar(estado);
            return resposta;
        }

        static JObject Conta(JObject saldos, string cpf)
        {
            if (cpf.Length != 11) throw new ArgumentException("CPF inválido: " + cpf);
            if (saldos[cpf] == null) saldos[cpf] = new JObject { ["cpf"] = cpf, ["saldo"] = 0m, ["movimentos"] = new JArray() };
            return (JObject)saldos[cpf];
        }

        static void Movimentar(JObject conta, string tipo, decimal valor, string pedido, string loja, string mensagem)
        {
            conta["saldo"] = (decimal)conta["saldo"] + valor;
            ((JArray)conta["movimentos"]).Add(new JObject { ["tipo"] = tipo, ["valor"] = valor, ["pedido"] = pedido, ["loja"] = loja, ["mensagem"] = mensagem, ["data"] = DateTime.Now });
        }
    }
}
