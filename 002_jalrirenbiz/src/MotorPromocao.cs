/*
 * Joins a remote promotion engine, reached over HTTP at the configured MotorPromocao endpoint,
 * with a local copy kept through IMotorPromocao. Sync downloads engine data keyed by the loyalty
 * client key and writes it locally unless the server reports an error. ConsultarPromocao answers
 * from the local copy when offline mode is on, and asks the API otherwise. Both
 * UpdateMotorPromocaoPedido methods post an order's discount record to the same endpoint and turn
 * the reply text into a bool, while the two Get methods read only local records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using jalriren.entities;
using jalriren.data;

namespace jalriren.biz
{
    public class MotorPromocao
    {
        /// <summary>
        /// Hands the data to the local store's GerarDados.
        /// </summary>
        public static void SaveDados(MotorPromocaoDados dados)
        {
            IManager manager = Interface.CreateManager();
            IMotorPromocao _MotorPromocao = Interface.CreateMotoPromocao();
            _MotorPromocao.GerarDados(dados);
        }

        /// <summary>
        /// Pulls the full promotion-engine data from the API and replaces or merges it into the
        /// local store.
        /// </summary>
        public static void Sync()
        {
            IManager manager = Interface.CreateManager();

            IMotorPromocao _MotorPromocao = Interface.CreateMotoPromocao();
            WebRequest request = WebRequest.Create(manager.Config.MotorPromocao.EndPointApi + "/MotorPromocao/SyncMotorPromocao");
            request.Method = "POST";

            // Config.Get() is read separately from the manager's config; its loyalty client key is
            // sent as Marca.
            jalriren.entities.Config config = Config.Get();

            DataApiMotor motoApi = new DataApiMotor { Marca = config.Fidelidade.ChaveCliente };

            string requestString = Newtonsoft.Json.JsonConvert.SerializeObject(motoApi);

            byte[] byteArray = Encoding.UTF8.GetBytes(requestString);
            // The timeout is 60000 ms (60 s), longer than the 45 s used for a single promotion
            // query.
            request.Timeout = 60000;
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse response = request.GetResponse();

            dataStream = response.GetResponseStream();

            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();



            SyncMotorDesconto sync = Newtonsoft.Json.JsonConvert.DeserializeObject<SyncMotorDesconto>(responseFromServer);

            // An Erro status aborts with the server's message before anything is written locally.
            if (sync.StatusSync == SyncMotorDesconto.StatusSyncMotor.Erro)
                throw new Exception(sync.ErrorMessage);

            _MotorPromocao.SyncMotorPromocao(sync);
        }

        /// <summary>
        /// Returns the promotion result for the given sale data, from the local copy or from the
        /// API.
        /// </summary>
        public static RetornoMotorPromocao ConsultarPromocao(DataApiMotor data)
        {

            IManager manager = Interface.CreateManager();
            // In offline mode no HTTP call is made; the local IMotorPromocao answers instead.
            if (manager.Config.MotorPromocao.OffLine)
            {
                IMotorPromocao _MotorPromocao = Interface.CreateMotoPromocao();
                RetornoMotorPromocao data2 = _MotorPromocao.GetMotorPromocao(data);

                return data2;
            }



            WebRequest request = WebRequest.Create(manager.Config.MotorPromocao.EndPointApi + "/MotorPromocao/ConsultaMotorPromocao");
            request.Method = "POST";

            // The caller's DataApiMotor is serialized as-is as the request body.
            string requestString = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(requestString);
            request.Timeout = 45000;
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse response = request.GetResponse();

            Console.WriteLine(((HttpWebResponse)response).StatusDescription);

            dataStream = response.GetResponseStream();
            // Open the stream using a StreamReader for easy access.
            StreamReader reader = new StreamReader(dataStream);
            // Read the content.
            string responseFromServer = reader.ReadToEnd();
            // Clean up the streams.
            reader.Close();
            dataStream.Close();
            response.Close();



            RetornoMotorPromocao retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<RetornoMotorPromocao>(responseFromServer);

            return retorno;



        }

        /// <summary>
        /// Reports the discount applied to an order to the engine and returns the reply converted
        /// with ToBoolean.
        /// </summary>
        public static bool UpdateMotorPromocaoPedido(entities.Pedido pedido, RetornoMotorPromocao motorpromocao, string marca)
        {
            IManager manager = Interface.CreateManager();
            WebRequest request = WebRequest.Create(manager.Config.MotorPromocao.EndPointApi + "/MotorPromocao/UpdateMotorPromocaoPedido");
            request.Method = "POST";

            // The CPF first turns dots into dashes and then removes all dashes, e.g.
            // "123.456.789-09" becomes "123-456-789-09" and then "12345678909"; slashes are kept.
            // The order date is sent as Data.
            var Data = new { Desconto = motorpromocao.DescontoPedido.ToDecimal(), Filial = pedido.Filial.Codigo, Pedido = pedido.Numero, IdPromocao = motorpromocao.idPromocao, Marca = marca, Data= pedido.CriadoEm, CPF = pedido?.Cliente?.CPF?.Replace(".", "-").Replace("-","") };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(Data);


            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;
            request.ContentType = @"application/json; charset=utf-8";
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();
            return responseFromServer.ToBoolean();
        }

        /// <summary>
        /// Posts to the same endpoint as UpdateMotorPromocaoPedido, but takes every value from a
        /// stored record and adds the Cancelado flag.
        /// </summary>
        public static bool UpdateMotorPromocaoPedidoCancelado(MotorPromocaoPedido motorpromocaopedido, string marca)
        {
            IManager manager = Interface.CreateManager();
            WebRequest request = WebRequest.Create(manager.Config.MotorPromocao.EndPointApi + "/MotorPromocao/UpdateMotorPromocaoPedido");
            request.Method = "POST";

            var Data = new { Desconto = motorpromocaopedido.Desconto.ToDecimal(), Filial = motorpromocaopedido.Filial, Pedido = motorpromocaopedido.Pedido, IdPromocao = motorpromocaopedido.IdPromocao, Marca = marca, Cancelado = motorpromocaopedido.Cancelado,Data= motorpromocaopedido.Data , CPF= motorpromocaopedido.CPF };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(Data);


            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;
            request.ContentType = @"application/json; charset=utf-8";
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();
            return responseFromServer.ToBoolean();
        }

        /// <summary>
        /// Reads the local promotion records for a branch and an order; no API call is made.
        /// </summary>
        public static List<MotorPromocaoPedido> GetMotorPromocaoPedido(string codigoFilial, string pedido)
        {

            IManager manager = Interface.CreateManager();

            IMotorPromocao _MotorPromocao = Interface.CreateMotoPromocao();
            return _MotorPromocao.GetMotorPromocaoPedido(codigoFilial, pedido);

        }

        /// <summary>
        /// Reads the local promotion records for a branch, an invoice number and a series.
        /// </summary>
        public static List<MotorPromocaoPedido> GetMotorPromocaoNotaFiscal(string codigoFilial, string nfnumero, string serie)
        {

            IManager manager = Interface.CreateManager();

            IMotorPromocao _MotorPromocao = Interface.CreateMotoPromocao();
            return _MotorPromocao.GetMotorPromocaoNotaFiscal(codigoFilial, nfnumero, serie);

        }

    }
}
