/*
 * Builds a configuration object for the current web request. The Manager constructor records the
 * user id and client address, then calls ValidProcedures, ValidaParam (skipped when the
 * ServicoEmissaoSAT setting is "1") and SetConfig, in that order. GetIpAddress turns the client
 * address into a terminal identifier: an IPv4 address or a short host name, depending on
 * TipoConfigTerminal.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using jalriren.data;
using DSKLicense;

namespace jalriren.libvloja
{
    public partial class Config : IConfig
    {
        private Manager _manager;

        public Config()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public Config(Manager pManager)
        {

            _manager = pManager;

            UserId = _manager.DataConnection.UserId;
            IP = _manager.Context.Request.UserHostAddress;
            // GetIpAddress reads HttpContext.Current, not the Manager's context, so this value
            // comes from the ambient request.
            IP = GetIpAddress();

            ValidProcedures();

            if (ConfigurationManager.AppSettings["ServicoEmissaoSAT"] != "1")
                ValidaParam();

            SetConfig();
        }

        public String GetIpAddress()
        {
            String ip_externo = HttpContext.Current.Request.UserHostAddress;    
            IPAddress ip;
            String ip_result = "";
            try
            {
                if (ip_externo == null)
                {
                    return null;
                }

                IPAddress.TryParse(ip_externo, out ip);

                String tipoConfig = GetSqlParam("TipoConfigTerminal");

                if (tipoConfig.Trim() == "0")
                {
                    var host = Dns.GetHostEntry(ip);
                    ip = host.AddressList
                    .Where(x => x.AddressFamily == AddressFamily.InterNetwork && x.ToString() != "172.16.0.4")
                    .OrderBy(x => x.ToString())
                    .FirstOrDefault();

                    ip_result = ip.ToString();
                    return ip_result;
                }

                // The name is cut at its first dot, so "caixa01.loja.local" becomes "caixa01".
                String nome = Dns.GetHostEntry(ip_externo).HostName;
                if (nome.Contains('.'))
                {
                    ip_result = nome.Substring(0, nome.IndexOf('.'));
                    return ip_result;
                }
                else
                {
                    ip_result = nome;
                    return ip_result;
                }

            }
            catch
            {
                // Any exception from the DNS lookups or the steps above falls back to the
                // unresolved address.
                return ip_externo;
            }
        }
    }
}
