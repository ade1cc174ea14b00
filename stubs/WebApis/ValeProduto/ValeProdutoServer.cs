/*
 * Each call needs an issued token and reads the whole card array from the file; only an
 * AtualizarCartao that succeeds writes it back. Refusals of AtualizarCartao come with status 200
 * and only a Mensagem, while an unknown card in ConsultarCartao gives 404. Loading a card without
 * a key reuses a card number only when it has no open value or is past its expiry date; it then
 * resets the key, the value, the issue date, the expiry (today plus validadeDias), the store and
 * the client.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.webapis.ValeProduto
{
    /// <summary>
    /// Gift voucher API stand-in (biz.ValeProduto): the cards are kept in a JSON data file with the
    /// fields of jalriren.entities.ValeProduto. One card, the card search, and AtualizarCartao: with the
    /// card's key it debits a payment from the open value; without it (a sale or a return loads the card)
    /// it gives a card with no open value the amount and the new key.
    /// </summary>
    public class ValeProdutoServer : ApiServer
    {
        readonly int validadeDias;

        public ValeProdutoServer(string arquivo, int validadeDias) : base(arquivo)
        {
            this.validadeDias = validadeDias;
        }

        static bool Vazio(JToken valor) => string.IsNullOrWhiteSpace((string)valor);
        static bool Contem(JToken campo, JToken filtro) => Vazio(filtro) || ((string)campo ?? "").IndexOf(((string)filtro).Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        protected override Resposta Atender(string rota, JToken corpo, string bearer)
        {
            if (!TokenValido(bearer)) return NaoAutorizado();
            var cartoes = (JArray)Ler("[]");
            switch (rota)
            {
                case "/valeproduto/verificarcomunicacao":
                    return Resposta.De(true);
                case "/valeproduto/consultarcartao":
                    {
                        var cartao = cartoes.FirstOrDefault(c => (string)c["NumeroCartao"] == ((string)corpo["numeroCartao"])?.Trim()
                            && (Vazio(corpo["chaveCartao"]) || (string)c["Identificador"] == (string)corpo["chaveCartao"]));
                        return cartao != null ? Resposta.De(cartao) : Resposta.De(new { Mensagem = "Cartão não encontrado." }, 404);
                    }
                case "/valeproduto/consultarcartoes":
                    {
                        DateTime? inicio = (DateTime?)corpo["inicio"], fim = (DateTime?)corpo["fim"];
                        bool? aberto = (bool?)corpo["aberto"];
                        return Resposta.De(cartoes.Where(c =>
                            (inicio == null || (DateTime)c["Emissao"] >= inicio.Value.Date) && (fim == null || (DateTime)c["Emissao"] < fim.Value.Date.AddDays(1))
                            && Contem(c["NumeroCartao"], corpo["numeroCartao"]) && (Vazio(corpo["chaveCartao"]) || (string)c["Identificador"] == (string)corpo["chaveCartao"])
                            && Contem(c["CodigoCliente"], corpo["numeroCliente"]) && Contem(c["NomeCliente"], corpo["nomeCliente"])
                            && (Vazio(corpo["codigoFilial"]) || (string)c["CodigoFilial"] == (string)corpo["codigoFilial"])
                            && (aberto == null || ((double)c["ValorEmAberto"] > 0) == aberto.Value)).ToList());
                    }
                case "/valeproduto/atualizarcartao":
                    {
                        string numero = ((string)corpo["numeroCartao"])?.Trim();
                        var cartao = (JObject)cartoes.FirstOrDefault(c => (string)c["NumeroCartao"] == numero);
                        if (!Vazio(corpo["chaveCartao"]))
                        {
                            if (cartao == null || (string)cartao["Identificador"] != (string)corpo["chaveCartao"])
                                return Resposta.De(new { Mensagem = "Cartão " + numero + " não encontrado com esta chave." });
                            decimal debito = (decimal)corpo["valorDebitar"], aberto = (decimal)cartao["ValorEmAberto"];
                            if ((DateTime)cartao["Vencimento"] < DateTime.Today)
                                return Resposta.De(new { Mensagem = "O cartão " + numero + " está vencido." });
                            if (debito > aberto)
                                return Resposta.De(new { Mensagem = string.Format("O cartão {0} tem {1:0.00} em aberto.", numero, aberto) });
                            cartao["ValorEmAberto"] = aberto - debito;
                            cartao["ValorAbater"] = debito;
                            if (!Vazio(corpo["novoNumeroCartao"])) cartao["Identificador"] = corpo["novoNumeroCartao"];
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(numero) || Vazio(corpo["novoNumeroCartao"]))
                                return Resposta.De(new { Mensagem = "Número e nova chave do cartão são obrigatórios." });
                            if (cartao != null && (double)cartao["ValorEmAberto"] > 0 && (DateTime)cartao["Vencimento"] >= DateTime.Today)
                                return Resposta.De(new { Mensagem = "O cartão " + numero + " já está em uso." });
                            if (cartao == null) cartoes.Add(cartao = new JObject { ["NumeroCartao"] = numero });
                            cartao["Identificador"] = corpo["novoNumeroCartao"];
                            cartao["ValorOriginal"] = cartao["ValorEmAberto"] = corpo["valorInicial"];
                            cartao["Emissao"] = DateTime.Today;
                            cartao["Vencimento"] = DateTime.Today.AddDays(validadeDias);
                            cartao["CodigoFilial"] = corpo["numeroFilial"];
                            cartao["CodigoCliente"] = corpo["numeroCliente"];
                            cartao["NomeCliente"] = corpo["nomeCliente"];
                        }
                        Gravar(cartoes);
                        return Resposta.De(cartao);
                    }
                default:
                    return null;
            }
        }
    }
}
