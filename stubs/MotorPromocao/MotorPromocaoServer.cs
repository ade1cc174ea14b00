/*
 * Stand-in for the outside promotion engine: the store's Config.MotorPromocao.EndPointApi
 * (biz.MotorPromocao: POST /MotorPromocao/SyncMotorPromocao, /MotorPromocao/ConsultaMotorPromocao) and
 * the engine behind the Galgo SDK (POST /Galgo/ConsultarMotorPedido, /Galgo/SincronizarPromocoes,
 * token in the "Token" header). It holds the promotions in a file, in the form the store synchronises
 * (SyncMotorDesconto), and computes each answer from them and the order it is sent:
 * - a promotion applies while active, within ValidadeDe..ValidadeAte, in every store (LojasPermitidasTipo 0)
 *   or in the stores of ListMotorPromocaoLojas;
 * - a rule of the promotion takes the lines whose attribute NomeAtributo1 (CODIGOBARRA, PRODUTO, COR, GRIFE,
 *   GRUPO, SUBGRUPO, LINHA, TIPOPRODUTO, COLECAO) is ValorAtributo1, once they add up to
 *   QuantidadeAtributo1 pieces (else the lines get an alert);
 * - its benefit takes BeneficioValor1 off each piece: percent of the price (TipoDesconto1 0) or value (1).
 * A line takes the first promotion that applies to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.motorpromocao
{
    public class MotorPromocaoServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _arquivo;

        public MotorPromocaoServer(int porta, string arquivo)
        {
            _arquivo = arquivo;
            _listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    Task.Run(() => Atender(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Atender(HttpListenerContext ctx)
        {
            int status = 200;
            string resposta;
            try
            {
                string corpo;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    corpo = reader.ReadToEnd();
                var pedido = string.IsNullOrWhiteSpace(corpo) ? new JObject() : JObject.Parse(corpo);
                var rota = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                var galgo = rota.StartsWith("/Galgo/", StringComparison.OrdinalIgnoreCase);
                if (galgo && string.IsNullOrWhiteSpace(ctx.Request.Headers["Token"]))
                {
                    status = 401;
                    resposta = JsonConvert.SerializeObject("Token não informado");
                }
                else if (rota.Equals("/MotorPromocao/SyncMotorPromocao", StringComparison.OrdinalIgnoreCase))
                    resposta = Sync((string)pedido["Marca"]).ToString(Formatting.None);
                else if (rota.Equals("/MotorPromocao/ConsultaMotorPromocao", StringComparison.OrdinalIgnoreCase))
                    resposta = ConsultaMotorPromocao(pedido).ToString(Formatting.None);
                else if (rota.Equals("/Galgo/ConsultarMotorPedido", StringComparison.OrdinalIgnoreCase))
                    resposta = ConsultarMotorPedido(pedido).ToString(Formatting.None);
                else if (rota.Equals("/Galgo/SincronizarPromocoes", StringComparison.OrdinalIgnoreCase))
                    resposta = JsonConvert.SerializeObject(Promocoes()["ListMotorPromocao"].Any());
                else
                {
                    status = 404;
                    resposta = JsonConvert.SerializeObject("Rota desconhecida: " + rota);
                }
            }
            catch (Exception e)
            {
                status = 500;
                resposta = JsonConvert.SerializeObject(e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(resposta);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>The promotions held, every list present.</summary>
        JObject Promocoes()
        {
            var promocoes = JObject.Parse(File.ReadAllText(_arquivo, Encoding.UTF8));
            foreach (var lista in new[] { "ListCampanhas", "ListMotorPromocao", "ListMotorPromocaoRegras", "ListMotorPromocaoBeneficios", "ListMotorPromocaoConsumidor",
                "ListMotorPromocaoFormaPgto", "ListMotorPromocaoLojas", "ListMotorPromocaoCluster", "ListMotorPromocaoPedido" })
                if (!(promocoes[lista] is JArray))
                    promocoes[lista] = new JArray();
            return promocoes;
        }

        /// <summary>Every promotion held for the brand (Marca) that asks; an error without it.</summary>
        JObject Sync(string marca)
        {
            if (string.IsNullOrWhiteSpace(marca))
                return new JObject { ["StatusSync"] = 1, ["ErrorMessage"] = "Marca não informada" };
            var promocoes = Promocoes();
            promocoes["StatusSync"] = 0;
            return promocoes;
        }

        class Linha
        {
            public JObject Origem;
            public string CodigoBarra;
            public Dictionary<string, string> Atributos;
            public int Qtde;
            public decimal Preco;
            public JObject Promocao;
            public decimal Desconto;
            public List<string> Elegiveis = new List<string>();
            public List<string> Alertas = new List<string>();
            public List<string> AlertasPromocao = new List<string>();
        }

        void Aplicar(string filial, List<Linha> linhas)
        {
            var promocoes = Promocoes();
            var agora = DateTime.Now;
            foreach (JObject promocao in promocoes["ListMotorPromocao"])
            {
                var id = (string)promocao["ID"];
                if (!((bool?)promocao["Ativo"] ?? true) || (DateTime?)promocao["ValidadeDe"] > agora || (DateTime?)promocao["ValidadeAte"] < agora)
                    continue;
                if ((int?)promocao["LojasPermitidasTipo"] > 0 && !promocoes["ListMotorPromocaoLojas"].Any(l => (string)l["MotorPromocaoID"] == id && ((string)l["Filial"])?.Trim() == filial))
                    continue;
                foreach (var regra in promocoes["ListMotorPromocaoRegras"].Where(r => (string)r["MotorPromocaoID"] == id))
                {
                    var nome = ((string)regra["NomeAtributo1"] ?? "").Trim().ToUpperInvariant();
                    var valor = ((string)regra["ValorAtributo1"] ?? "").Trim();
                    var quantidade = (int?)regra["QuantidadeAtributo1"] ?? 1;
                    var casam = linhas.Where(l => l.Atributos.TryGetValue(nome, out var v) && string.Equals(v, valor, StringComparison.OrdinalIgnoreCase)).ToList();
                    casam.ForEach(l => l.Elegiveis.Add((string)promocao["Titulo"]));
                    if (casam.Sum(l => l.Qtde) < quantidade)
                    {
                        casam.ForEach(l => { l.Alertas.Add($"Leve {quantidade} peças: {promocao["Titulo"]}"); l.AlertasPromocao.Add((string)promocao["Codigo"]); });
                        continue;
                    }
                    var beneficio = promocoes["ListMotorPromocaoBeneficios"].FirstOrDefault(b => (string)b["MotorPromocaoRegraID"] == (string)regra["ID"]);
                    if (beneficio == null)
                        continue;
                    var beneficioValor = (decimal?)beneficio["BeneficioValor1"] ?? 0;
                    foreach (var linha in casam.Where(l => l.Promocao == null))
                    {
                        linha.Promocao = promocao;
                        linha.Desconto = (int?)beneficio["TipoDesconto1"] == 1 ? Math.Min(beneficioValor, linha.Preco) : Math.Round(linha.Preco * beneficioValor / 100, 2);
                    }
                }
            }
        }

        static string Texto(JToken token) => token == null || token.Type == JTokenType.Null ? null : ((string)token).Trim();

        /// <summary>biz.MotorPromocao.ConsultarPromocao: a DataApiMotor (Filial, Itens.LojaPedidoProduto) to a RetornoMotorPromocao.</summary>
        JObject ConsultaMotorPromocao(JObject pedido)
        {
            var linhas = (pedido.SelectToken("Itens.LojaPedidoProduto") as JArray ?? new JArray()).OfType<JObject>()
                .Where(i => !((bool?)i["Cancelado"] ?? false))
                .Select(i => new Linha
                {
                    Origem = i,
                    CodigoBarra = Texto(i["CodigoBarra"]),
                    Qtde = (int?)i["Qtde"] ?? 0,
                    Preco = (decimal?)i["PrecoLiquido"] ?? 0,
                    Atributos = new Dictionary<string, string>
                    {
                        ["CODIGOBARRA"] = Texto(i["CodigoBarra"]),
                        ["COR"] = Texto(i["CorProduto"]),
                        ["PRODUTO"] = Texto(i.SelectToken("Produto.Produto")),
                        ["GRIFE"] = Texto(i.SelectToken("Produto.Grife")),
                        ["GRUPO"] = Texto(i.SelectToken("Produto.Grupo")),
                        ["SUBGRUPO"] = Texto(i.SelectToken("Produto.SubGrupo")),
                        ["LINHA"] = Texto(i.SelectToken("Produto.Linha")),
                        ["TIPOPRODUTO"] = Texto(i.SelectToken("Produto.TipoProduto")),
                        ["COLECAO"] = Texto(i.SelectToken("Produto.Colecao.Colecao"))
                    }
                }).ToList();
            Aplicar(Texto(pedido.SelectToken("Filial.CodigoFilial")), linhas);
            var aplicadas = linhas.Where(l => l.Promocao != null).ToList();
            return new JObject
            {
                ["Descricoes"] = new JArray(aplicadas.Select(l => (string)l.Promocao["Titulo"]).Distinct()),
                ["DescontoPedido"] = "",
                ["idPromocao"] = (string)aplicadas.FirstOrDefault()?.Promocao["ID"],
                ["DescontoProdutos"] = new JArray(aplicadas.Select(l => new JObject
                {
                    ["Produto"] = l.CodigoBarra,
                    ["Valor"] = (l.Desconto * l.Qtde).ToString("0.00", CultureInfo.InvariantCulture),
                    ["ValorProduto"] = l.Preco,
                    ["idPromocao"] = (string)l.Promocao["ID"]
                }))
            };
        }

        /// <summary>Galgo ConsultarMotorPedido: the store's order (entities.Pedido) to its lines' unit discounts (RetornoMotor).</summary>
        JObject ConsultarMotorPedido(JObject pedido)
        {
            var linhas = (pedido["Itens"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(i => !((bool?)i["Cancelado"] ?? false))
                .Select(i => new Linha
                {
                    Origem = i,
                    CodigoBarra = Texto(i["CodigoBarras"]),
                    Qtde = (int?)i["Quantidade"] ?? 0,
                    Preco = (decimal?)i["PrecoLiquido"] ?? 0,
                    Atributos = new Dictionary<string, string>
                    {
                        ["CODIGOBARRA"] = Texto(i["CodigoBarras"]),
                        ["COR"] = Texto(i["Cor"]),
                        ["PRODUTO"] = Texto(i.SelectToken("Produto.Codigo")),
                        ["GRIFE"] = Texto(i.SelectToken("Produto.Grife")),
                        ["GRUPO"] = Texto(i.SelectToken("Produto.Grupo")),
                        ["LINHA"] = Texto(i.SelectToken("Produto.Linha")),
                        ["COLECAO"] = Texto(i.SelectToken("Produto.Colecao.Codigo"))
                    }
                }).ToList();
            Aplicar(Texto(pedido.SelectToken("Filial.Codigo")), linhas);
            return new JObject
            {
                ["Pedido"] = new JObject
                {
                    ["Itens"] = new JArray(linhas.Select(l => new JObject
                    {
                        ["ID"] = l.Origem["ID"],
                        ["Item"] = l.Origem["Item"],
                        ["Desconto"] = l.Desconto,
                        ["DescontoAutorizado"] = l.Promocao != null,
                        ["DescontoCodigoRegraVenda"] = (string)l.Promocao?["Codigo"],
                        ["DescontoPromocional"] = l.Desconto,
                        ["DescontoPromocionalAutorizado"] = l.Promocao != null,
                        ["DescontoPromocionalCodigoRegraVenda"] = (string)l.Promocao?["Codigo"],
                        ["PromocoesAlertas"] = new JArray(l.Alertas),
                        ["PromocoesConsiderada"] = (string)l.Promocao?["Titulo"],
                        ["PromocoesElegiveis"] = new JArray(l.Elegiveis),
                        ["PromocoesAlertasPromocao"] = new JArray(l.AlertasPromocao)
                    }))
                }
            };
        }
    }
}
