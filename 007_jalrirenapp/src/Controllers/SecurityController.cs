/*
 * Handles sign-in, sign-out, password reset and revocation, identity info and licence endpoints,
 * with anonymous access allowed at class level. SignIn resolves a Filial through AutentificarBiz,
 * clears and restarts the session context, and issues an OWIN application cookie whose claims
 * carry the filial, client and seller data and the raw config JSON. Later actions depend on those
 * claims: GetIdentityInfo reads the Sid claim, while RevokeResetPassword, SaveLicenca and
 * AutomaticLicenseUpdate use User.Identity.Name, both set to the filial code. Config comes either
 * from a licence-backed source (a session cache plus MongoDbConfig) when IsLicence is "1", or from
 * goconfig.json.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using jalriren.entities;
using jalriren.biz;
using jalriren.biz.support;
using jalriren.app.App_Start;
using System.IO;
using Newtonsoft.Json;
using jalriren.comm.o2;
using jalriren.services.core;
using System.Threading;
using static jalriren.entities.support.Enum;

namespace jalriren.app.Controllers
{
    [AllowAnonymous]
    public class SecurityController : Controller
    {
        SynchronizationContext MainThread;
        /// <summary>
        /// OWIN authentication manager used to issue and drop the application cookie.
        /// </summary>
        public IAuthenticationManager Authentication
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return HttpContext.GetOwinContext().Authentication;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Login()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Redefinir()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Revogar()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckForInternetConnection(string url)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Coleta(jalriren.entities.Filial filial, string config)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SignIn(string login, string chaveAcesso, bool? manterConectado)
        {
            AutentificarBiz autentificarBiz = new AutentificarBiz();
            // "001" padded to three characters stays "001", and the login is left-padded with
            // zeros to at least three characters: "7" becomes "001007", and "1234" becomes
            // "0011234".
            login = "001".PadLeft(3, '0') + login.PadLeft(3, '0');
            var filial = autentificarBiz.GetFilial(login, chaveAcesso);

            // goconfig.json is read as raw text. The text is stored on the filial and in the
            // Config claim, while the parsed object is returned to the client.
            string Config = global::System.IO.File.ReadAllText(ConfigurationManager.P + @"goconfig.json");
            var jsonObj = JsonConvert.DeserializeObject<dynamic>(Config);

            filial.config.jalriren_Version = Config;

            this.LicenceUpdate();
            // The login is logged only when the filial has a code.
            if (filial.codigo != null)
            {
                new Logger(filial.codigo).Log("Efetuou login no APP", TraceLevel.Info);
            }

            // The previous user's session values are removed before the context is started again.
            Session.RemoveAll();
            // The store session of Session_Start goes with the user's values: opened again, for the seller signed in.
            MvcApplication.StartContext();
            // The logged-in user id on the manager is set to the seller code.
            jalriren.biz.Interface.CreateManager().UsuarioLogadoId = filial.vendedor.codigo;

            // Any earlier sign-in is dropped before the new identity is issued.
            HttpContext.SignOut();


            // Name, Sid and Filial all hold the filial code. SerialNumber and Surname hold the
            // seller, and DateConfig holds today's date.
            var claims = new List<Claim>{
                new Claim("PostoCliente", filial.cliente.codigo),//local
                new Claim("PostoClienteNome", filial.cliente.nome),
                new Claim(ClaimTypes.Name, filial.codigo),
                new Claim(ClaimTypes.Sid, filial.codigo),
                new Claim(ClaimTypes.SerialNumber, filial.vendedor.codigo),
                new Claim(ClaimTypes.Surname, filial.vendedor.nome),
                new Claim("DateConfig", DateTime.Now.Date.ToString()),
                new Claim("Filial", filial.codigo),
                new Claim("Config", Config)
            };

            var authenticationProperties = new AuthenticationProperties();
            authenticationProperties.AllowRefresh = true;
            // The cookie survives the browser session only when manterConectado converts to true.
            authenticationProperties.IsPersistent = manterConectado.ToBoolean();
            // Expiry is one day after the current time.
            authenticationProperties.ExpiresUtc = DateTime.Now.AddDays(1);

            var claimsIdentity = new ClaimsIdentity(claims, DefaultAuthenticationTypes.ApplicationCookie);

            // Setting HttpContext.User lets the rest of this request see the new identity before
            // the cookie comes back.
            HttpContext.User = new ClaimsPrincipal(claimsIdentity);

            Authentication.SignIn(authenticationProperties, claimsIdentity);

            return Json(new
            {
                success = true,
                codigo = filial.codigo,
                hashReset = filial.hashResetAcesso,
                nome = filial.nome,
                config = jsonObj
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SignOut()
        {
            // Logs the sign-out, clears the session and removes the application cookie; the JSON
            // reply is always success.
            new Logger().Log("Deslogou no APP", TraceLevel.Info);
            Session.RemoveAll();
            this.Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            return Json(new
            {
                success = true
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult ChangeInfoPassword(string hash, string password)
        {
            try
            {
                new SecurityBiz().ChangeInfoPassword(hash, password);
                return Json(new
                {
                    success = true,
                    message = "Conta redefinida com sucesso.<br/><br/>Ao redefinir o acesso, você será desconectado em todos os dispositivos."
                });
            }
            catch (Exception ex)
            {
                Exception outerEx = ex;
                // Walks to the innermost exception so the client gets its message.
                while (outerEx.InnerException != null)
                {
                    outerEx = outerEx.InnerException;
                }
                new Logger(ex.Id()).Page().LogError(ex);
                // success is true in both branches, so the client tells a failure apart by the
                // presence of exError.
                return Json(new
                {
                    success = true,
                    exError = outerEx.Message
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult ResetPassword(string email)
        {
            // Every reset request waits half a second before doing any work.
            Thread.Sleep(500);
            try
            {
                // Sender address handed to SecurityBiz.ResetPassword.
                var fromAddress = "naoresponder@mailer.example";
                new SecurityBiz().ResetPassword(email, fromAddress);
                return Json(new
                {
                    success = true
                });
            }
            catch (Exception ex)
            {
                new Logger().Log(ex, TraceLevel.Error);
                Exception outerEx = ex;
                while (outerEx.InnerException != null)
                {
                    outerEx = outerEx.InnerException;
                }
                return Json(new
                {
                    success = true,
                    exError = outerEx.Message
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult RevokeResetPassword(string hash)
        {
            try
            {
                // User.Identity.Name is the filial code set at SignIn.
                new SecurityBiz().RevokeResetPassword(User.Identity.Name, hash);
                return Json(new
                {
                    success = true,
                    message = "O acesso atual foi revogado."
                });
            }
            catch (Exception ex)
            {
                Exception outerEx = ex;
                while (outerEx.InnerException != null)
                {
                    outerEx = outerEx.InnerException;
                }
                new Logger(ex.Id()).Page().LogError(ex);
                return Json(new
                {
                    success = true,
                    exError = outerEx.Message
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetIdentityInfo()
        {
            var claims = User.Identity as System.Security.Claims.ClaimsIdentity;
            // An identity that is not claims-based gets "Ação inválida" without signing out.
            if (claims == null)
            {
                return Json(new
                {
                    success = false,
                    message = "Ação inválida"
                });
            }
            // The Sid claim holds the filial code from SignIn. If it is missing, or no filial is
            // found for it, the cookie is removed and "Login inválido" is returned.
            var login = claims.Claims.Where(c => c.Type == System.Security.Claims.ClaimTypes.Sid).Select(c => c.Value).FirstOrDefault();
            if (login == null)
            {
                this.Authentication.SignOut(Microsoft.AspNet.Identity.DefaultAuthenticationTypes.ApplicationCookie);
                return Json(new
                {
                    success = false,
                    message = "Login inválido"
                });
            }
            var filial = new SecurityBiz().GetInfo(login);
            if (filial == null)
            {
                this.Authentication.SignOut(Microsoft.AspNet.Identity.DefaultAuthenticationTypes.ApplicationCookie);
                return Json(new
                {
                    success = false,
                    message = "Login inválido"
                });
            }

            var sessao = this.Session;
            var hashConfig = sessao["hashConfig"];
            var estabilizado = sessao["estabilizado"];
            var objEstabilizado = "";

            var configJson = "";

            var isLicence = ConfigurationManager.Get("IsLicence") == "1";
            if (isLicence)
            {
                string configString = "";
                // The session values are used only when both are present; otherwise the config
                // string is fetched and kept in Session["hashConfig"].
                if (hashConfig != null && estabilizado != null)
                {
                    configString = hashConfig as string;
                    objEstabilizado = estabilizado as string;
                }
                else
                {
                    configString = ConfigurationManager.GetConfigString(login);
                    Session["hashConfig"] = configString;
                }

                // The config string is fetched again whatever the branch above did. Its MD5 hash,
                // or "" for an empty string, is compared with the session value.
                configString = ConfigurationManager.GetConfigString(login);
                var hash = String.IsNullOrEmpty(configString) ? "" : ConfigurationManager.hashMD5(configString);

                if (hash != hashConfig)
                {
                    // On a mismatch, config is loaded from MongoDbConfig and waited on
                    // synchronously. An empty result removes the cookie, but the request still
                    // goes on.
                    configJson = new MongoDbConfig().RetornarConfigAsync(login).GetAwaiter().GetResult();

                    if (String.IsNullOrEmpty(configJson))
                        this.Authentication.SignOut(Microsoft.AspNet.Identity.DefaultAuthenticationTypes.ApplicationCookie);
                }
                else
                {
                    configJson = configString;
                }
            }
            else
            {
                // Without licensing, config always comes from goconfig.json.
                string path = ConfigurationManager.P + @"goconfig.json";
                configJson = global::System.IO.File.ReadAllText(path);
            }

            var jsonObj = JsonConvert.DeserializeObject<dynamic>(configJson);
            filial.config.jalriren_Version = configJson;
            // jalriren_Modelo is copied from the parsed config onto the filial.
            filial.config.jalriren_Modelo = jsonObj.jalriren_Modelo;

            return Json(new
            {
                success = true,
                codigo = filial.codigo,
                caixa = filial.caixa.numero.ToString().PadLeft(3, '0'),
                cliente = filial.cliente.nome,
                hashReset = filial.hashResetAcesso,
                matriz = filial.matriz.nome,
                nome = filial.nome,
                vendedor = filial.vendedor.nome,
                config = jsonObj,
                dataServer = DateTime.Now.ToString("dd/MM/yyyy"),
                Estabilizado = objEstabilizado,
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SessionAbandon()
        {
            // Clears the session only; the authentication cookie stays.
            Session.RemoveAll();
            return Json(new
            {
                success = true
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetAllMotivos()
        {
            var biz = new MotivoBiz();
            return Json(biz.GetAll());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetAutorizacao(string chave, string pin, string request, string reason, string motivoPreDefinido)
            => Json(SecurityBiz.GetAutorizacao(chave, pin, request, reason, motivoPreDefinido));

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SaveLicenca(string licenca)
        {
            var biz = new SecurityBiz();

            var hashCurrent = User.Identity.Name;

            // The save call is waited on synchronously, and the config and file steps run only
            // when it returns true.
            if (new BuilderComm().Licence().Save(licenca, hashCurrent).GetAwaiter().GetResult())
            {
                // Config comes from MongoDbConfig, or from jalriren.config when that result is
                // null.
                var configJson = new MongoDbConfig().RetornarConfigAsync(hashCurrent).GetAwaiter().GetResult()
                ?? global::System.IO.File.ReadAllText(ConfigurationManager.RootApp + @"jalriren.config");

                JsonConvert.DeserializeObject<appFilial>(configJson).salvarLicenca(licenca);

                // jalriren.config is rewritten as a dictionary: "key" takes the licence, "data"
                // and "giro" are emptied, and other keys are kept.
                var dic = System.IO.File.ReadAllText(ConfigurationManager.RootApp + @"jalriren.config").ToJsonToObject<System.Collections.Generic.Dictionary<string, object>>();
                dic["key"] = licenca;
                dic["data"] = "";
                dic["giro"] = "";
                System.IO.File.WriteAllText(ConfigurationManager.RootApp + @"jalriren.config", dic.ToJson());

                // When "isLicence" is "0", the licence is also saved as "key" through
                // ConfigurationManager.
                if (ConfigurationManager.Get("isLicence") == "0")
                    ConfigurationManager.Save("key", licenca);
            }

            // Returns success whether or not the licence was saved.
            return Json(new { success = true });

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult CheckLicenca()
        {
            // Without licensing the check reports failure at once.
            if (ConfigurationManager.Get("IsLicence") != "1")
                return Json(new { success = false });

            var licenca = LicenceComm.CheckValidade();
            var dataUltimaAtualizacao = LicenceComm.GetUltimaAtualizacao();

            // Runs the automatic update attempt and ignores its result.
            this.AutomaticLicenseUpdate();

            return Json(new
            {
                success = licenca.log,
                dataValidade = licenca.license?.info.dataLimite,
                dataUltimaAtualizacao,
                config = JsonConvert.SerializeObject(new { Endpoints = licenca.config.Endpoints, URLPath = licenca.config.URLPath }).toEncode(),
                mnLicensa = licenca.config.mnLicensa,
                mxLicensa = licenca.config.mxLicensa,
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AutomaticLicenseUpdate()
        {
            // Anonymous callers get false without an update attempt.
            if (!User.Identity.IsAuthenticated)
                return false;

            // Falls back to Session["Filial"] when the identity name is empty.
            var hashCurrent = string.IsNullOrEmpty(User.Identity.Name) ? Session["Filial"] as string : User.Identity.Name;

            return new Atualizacao().AttemptUpdateFile(hashCurrent);
        }
    }
}
