/*
 * Stand-in for the back-office REST host (ArpApi, appSettings ArpApi.ServicesHost) that the goods-in
 * screen calls over HTTPS: it answers, from the store database and a folder of NF-e files,
 *   GET api/entradas/{codigo}                          the receipt as JSON (header and lines)
 *   GET StoreFull/api/stf/inbound/consult/key/{chave}  the supplier's NF-e (XML) of that access key
 * It listens with plain HTTP; HttpsComoHttp carries the app's https:// requests to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace jalriren.stubs.arpapi
{
    public class ArpApiServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly string connectionString;
        readonly string pastaNFe;

        /// <param name="prefixo">e.g. http://127.0.0.1:8091/</param>
        /// <param name="connectionString">the store database, as the SQL Server stand-in opens it</param>
        /// <param name="pastaNFe">folder of the suppliers' NF-e XML files</param>
        public ArpApiServer(string prefixo, string connectionString, string pastaNFe)
        {
            listener.Prefixes.Add(prefixo);
            this.connectionString = connectionString;
            this.pastaNFe = pastaNFe;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { break; }
                    catch (ObjectDisposedException) { break; }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body, type = "application/json";
            try
            {
                // The app joins the host and the route with one slash too many: "127.0.0.1:8091/" + "/StoreFull/...".
                string[] partes = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                string rota = string.Join("/", partes.Take(partes.Length - 1)).ToLowerInvariant();
                string chave = partes.LastOrDefault();
                if (rota == "api/entradas")
                    body = Entrada(chave);
                else if (rota == "storefull/api/stf/inbound/consult/key")
                {
                    body = NFe(chave);
                    type = "application/xml";
                }
                else
                    body = null;
                if (body == null)
                {
                    status = 404;
                    body = JsonConvert.SerializeObject(new { message = "não encontrado: " + context.Request.Url.AbsolutePath });
                    type = "application/json";
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = JsonConvert.SerializeObject(new { message = ex.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        DataTable Query(DbConnection connection, string sql, string codigo)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                var p = command.CreateParameter();
                p.ParameterName = "@codigo";
                p.Value = codigo;
                command.Parameters.Add(p);
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        static bool TemTabela(DbConnection connection, string tabela)
        {
            using (var command = connection.CreateCommand())
            {
                // sqlite_master is the SQLite catalog; SQL Server has no such table and lists its
                // tables in sys.tables or INFORMATION_SCHEMA.TABLES, so this check only works on a
                // SQLite-backed connection.
                command.CommandText = "select count(0) from sqlite_master where type in ('table', 'view') and name = '" + tabela + "'";
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// The receipt of that code as JSON: from the ERP's tables (LOJA_ENTRADAS and its lines) or else, in a
        /// database of the system's own, from CEntrada; null when there is none.
        /// </summary>
        string Entrada(string codigo)
        {
            using (var connection = jalriren.stubs.sqlserver.SqlServerStandInFactory.Instance.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                object entrada;
                var erp = TemTabela(connection, "LOJA_ENTRADAS") ? Query(connection, "select * from LOJA_ENTRADAS where ROMANEIO_PRODUTO = @codigo", codigo) : null;
                if (erp != null && erp.Rows.Count > 0)
                {
                    var a = erp.Rows[0];
                    var itens = Query(connection, "select PRODUTO, COR_PRODUTO, QTDE_ENTRADA, PRECO1, VALOR from LOJA_ENTRADAS_PRODUTO where ROMANEIO_PRODUTO = @codigo", codigo);
                    entrada = new
                    {
                        Codigo = Texto(a["ROMANEIO_PRODUTO"]),
                        Filial = new { Nome = Texto(a["FILIAL"]) },
                        FilialOrigem = new { Nome = Texto(a["FILIAL_ORIGEM"]) },
                        TabelaPreco = new { Codigo = Texto(a["CODIGO_TAB_PRECO"]) },
                        TipoMovimentacao = new { Codigo = Texto(a["TIPO_ENTRADA_SAIDA"]), Nome = Texto(a["DESC_TIPO_ENTRADA_SAIDA"]) },
                        Emissao = a["EMISSAO"],
                        IndicaCancelada = Bool(a["ENTRADA_CANCELADA"]),
                        IndicaConferida = Bool(a["ENTRADA_CONFERIDA"]),
                        IndicaEncerrada = Bool(a["ENTRADA_ENCERRADA"]),
                        Responsavel = Texto(a["RESPONSAVEL"]),
                        Notas = Texto(a["OBS"]),
                        Quantidade = a["QTDE_TOTAL"],
                        Valor = a["VALOR_TOTAL"],
                        NotaFiscal = new { Numero = Texto(a["NUMERO_NF_TRANSFERENCIA"]), NFE = new { Chave = Texto(a["CHAVE_NFE"]) } },
                        Itens = itens.Rows.Cast<DataRow>().Select(i => new
                        {
                            Produto = new { Codigo = Texto(i["PRODUTO"]) },
                            CorProduto = new { Codigo = Texto(i["COR_PRODUTO"]) },
                            Quantidade = i["QTDE_ENTRADA"],
                            Preco1 = i["PRECO1"],
                            Valor = i["VALOR"]
                        }).ToList()
                    };
                }
                else
                {
                    var cab = TemTabela(connection, "CEntrada") ? Query(connection, "select * from CEntrada where cast(Codigo as varchar(100)) = @codigo", codigo) : null;
                    if (cab == null || cab.Rows.Count == 0)
                        return null;
                    var a = cab.Rows[0];
                    entrada = new
                    {
                        Codigo = Texto(a["Codigo"]),
                        Filial = new { Codigo = Texto(a["Destinatario.Empresa.Codigo"]) },
                        TabelaPreco = new { Codigo = Texto(a["TabelaPreco.Codigo"]) },
                        TipoMovimentacao = new { Codigo = Texto(a["TipoEntradaSaida.Codigo"]) },
                        Emissao = a["EMISSAO"],
                        Responsavel = Texto(a["RESPONSAVEL"]),
                        Notas = Texto(a["Notas"]),
                        Quantidade = a["Quantidade"],
                        Valor = a["ValorTotal"],
                        NotaFiscal = new { Numero = Texto(a["NotaFiscal.Codigo"]) }
                    };
                }
                return JsonConvert.SerializeObject(entrada);
            }
        }

        static string Texto(object valor) => valor == DBNull.Value ? null : Convert.ToString(valor)?.TrimEnd();
        static bool Bool(object valor) => valor != DBNull.Value && Convert.ToBoolean(valor);

        /// <summary>The NF-e (nfeProc or NFe) in the folder whose infNFe Id is NFe + key; null when none.</summary>
        string NFe(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave) || !Directory.Exists(pastaNFe))
                return null;
            foreach (string arquivo in Directory.GetFiles(pastaNFe, "*.xml"))
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(arquivo);
                var nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("a", "http://www.portalfiscal.inf.br/nfe");
                var inf = doc.SelectSingleNode("//a:infNFe", nsmgr) as XmlElement;
                if (inf != null && inf.GetAttribute("Id") == "NFe" + chave)
                    return doc.OuterXml;
            }
            return null;
        }
    }
}
