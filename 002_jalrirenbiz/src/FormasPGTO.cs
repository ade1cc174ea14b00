/*
 * Passes payment-method queries and NF-e status flag updates straight to an IFormaPGTO service,
 * which Interface creates anew on each call.
 */
using System.Collections.Generic;
using jalriren.data;

namespace jalriren.biz
{
    public static class FormasPGTO
    {
        public static List<entities.FormaPGTO> GetByStatusNFE(bool statusnfe)
        {
            IFormaPGTO service = Interface.CreateFormaPGTO();
            List<jalriren.entities.FormaPGTO> formaspgto = service.GetByStatusNFE(statusnfe);
            return formaspgto;

        }

        public static List<entities.FormaPGTO> GetAll()
        {
            IFormaPGTO service = Interface.CreateFormaPGTO();
            List<jalriren.entities.FormaPGTO> formaspgto = service.GetAll();
            return formaspgto;

        }

        /// <summary>
        /// Goes straight to the service, with no check here that codFormaPgto exists.
        /// </summary>
        public static void UpdateStatusNFE(bool statusnfe, string codFormaPgto)
        {
            IFormaPGTO service = Interface.CreateFormaPGTO();
            service.UpdateStatusNFE(statusnfe, codFormaPgto); 

        }
    }
}
