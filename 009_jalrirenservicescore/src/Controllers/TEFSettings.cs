/*
 * Reads TEF connection and terminal settings from appSettings on every access. TEFCancel.Configura
 * builds the library configuration from Terminal, IPServidor and IDLoja, and Run uses Terminal to
 * select the pending cancellations.
 */
using System;
using System.IO.Ports;
using jalriren.repository;
using jalriren.repository.Helpers;
using System.Configuration;
using jalriren.entities;

namespace jalriren.services.core.Controllers
{
    public class TEFSettings
    {
        public static String Terminal
        {
            get { return ConfigurationManager.AppSettings["Terminal.Codigo"]; }
        }

        
        public static String IPServidor
        {
            get { return ConfigurationManager.AppSettings["SiTef.IPServidor"];  }
        }


        public static String IDLoja
        {
            get { return ConfigurationManager.AppSettings["SiTef.IDLoja"]; }
        }

        public static int NumeroParcelasLoja
        {
            get { return ConfigurationManager.AppSettings["NumeroParcelasLoja"].ToInt32(1); }
        }

        public static String Adiquirente
        {
            get { return ConfigurationManager.AppSettings["TEF.Adiquirente"].ToString(); }
        }

        public static String AdministradorasDePara
        {
            get
            {
                // The context is started before Config.Get on every read, the same order
                // TEFCancel.Start uses, so this property does not depend on Start having run.
                Config.StartContext();

                return jalriren.biz.Config.Get().AdministradorasDePara;
            }
        }

     
    }
}
