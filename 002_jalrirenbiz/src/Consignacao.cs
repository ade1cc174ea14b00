/*
 * Consignment printing: it fetches the entries waiting to be printed for some terminals and marks
 * one entry as printed, and each call gets a fresh IConsignacao from Interface.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;

namespace jalriren.biz
{
    /// <summary>
    /// Consignações, sobre a camada de dados escolhida (IConsignacao).
    /// </summary>
    public class Consignacao
    {
        /// <summary>
        /// terminais is a single string passed as is to the data layer.
        /// </summary>
        public static List<ImpressaoConsignacao> GetImpressaoPendente(string terminais)
        {
            data.IConsignacao manager = Interface.CreateConsignacao();
            return manager.GetImpressaoPendente(terminais);
        }

        public static void UpdateImpresso(Guid id)
        {
            data.IConsignacao manager = Interface.CreateConsignacao();
            manager.UpdateImpresso(id);
        }
    }
}
