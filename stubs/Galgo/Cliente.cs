/*
 * Stand-in for the client of the Galgo promotions SDK (Galgo.WebService.Cliente): posts the order to
 * the promotion engine (POST {url}/Galgo/ConsultarMotorPedido, the order's JSON) and asks it to
 * synchronise its promotions (POST {url}/Galgo/SincronizarPromocoes), with the token in the "Token"
 * header. The engine answers the order with its lines' discounts (RetornoMotor) and the
 * synchronisation with true or false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Galgo.WebService
{
    public class Cliente : IDisposable
    {
        readonly HttpClient _http;

        /// <summary>sincronizacao: the client waits up to a minute (a synchronisation), else 45 seconds.</summary>
        public Cliente(bool sincronizacao, string url)
        {
            _http = new HttpClient
            {
                BaseAddress = new Uri(url.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(sincronizacao ? 60 : 45)
            };
        }

        public async Task<RetornoMotor> ConsultarMotorPedido(string pedidoJson, string token)
        {
            return JsonConvert.DeserializeObject<RetornoMotor>(await Post("Galgo/ConsultarMotorPedido", pedidoJson, token).ConfigureAwait(false));
        }

        public async Task<bool> SincronizarPromocoes(string token)
        {
            return JsonConvert.DeserializeObject<bool>(await Post("Galgo/SincronizarPromocoes", "{}", token).ConfigureAwait(false));
        }

        async Task<string> Post(string rota, string json, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, rota) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("Token", token ?? "");
            using (var response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"Galgo {rota}: {(int)response.StatusCode} {body}");
                return body;
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }

    /// <summary>The engine's answer to an order: the order with its lines' discounts.</summary>
    public class RetornoMotor
    {
        public PedidoMotor Pedido { get; set; }
    }

    public class PedidoMotor
    {
        public List<ItemMotor> Itens { get; set; }
    }

    public class ItemMotor
    {
        public Guid ID { get; set; }
        public int Item { get; set; }
        public decimal Desconto { get; set; }
        public bool DescontoAutorizado { get; set; }
        public string DescontoCodigoRegraVenda { get; set; }
        public decimal DescontoPromocional { get; set; }
        public bool DescontoPromocionalAutorizado { get; set; }
        public string DescontoPromocionalCodigoRegraVenda { get; set; }
        public List<string> PromocoesAlertas { get; set; }
        public string PromocoesConsiderada { get; set; }
        public List<string> PromocoesElegiveis { get; set; }
        public List<string> PromocoesAlertasPromocao { get; set; }
    }
}
