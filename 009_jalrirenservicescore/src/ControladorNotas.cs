/* Controlador de Notas
 * Nesta classe é controlado quantas vezes uma nota fiscal é processada
 * Se for processada uma quantidade de vezes X, não será mais enviada até que se passem Y minutos.
 * Isso permite poupar recursos de processamento de erro de notas fiscais que ficam 'travadas'
 */

using System;
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.services.core
{
    public static class ControladorNotas
    {
        /// <summary>
        /// Shared, process-wide record of send attempts. Each tuple holds the invoice, the time of
        /// its last recorded attempt and the attempt count. Entries are matched by branch code,
        /// number and series code, never by object reference.
        /// </summary>
        public static List<Tuple<NotaFiscal, DateTime, int>> ControleEnvioNotas = new List<Tuple<NotaFiscal, DateTime, int>>();

        /// <summary>
        /// Records one send attempt and returns a message with the new count. With quantidadeEnvios
        /// 3, three calls for the same invoice report counts 1, 2 and 3. A fourth call finds count
        /// 3, drops the entry and returns an empty string, so the next call starts again at 1.
        /// </summary>
        public static string ControlarEnvioNotas(NotaFiscal item, int quantidadeEnvios)
        {
            string retorno = string.Empty;

            int index = ControleEnvioNotas.FindIndex(x => x.Item1.Filial.Codigo == item.Filial.Codigo && x.Item1.Numero == item.Numero && x.Item1.Serie.Codigo == item.Serie.Codigo);

            if (index == -1)
            {
                var item1 = item;
                var item2 = DateTime.Now;
                var item3 = 1;
                var tempNota = new Tuple<NotaFiscal, DateTime, int>(item1, item2, item3);

                ControleEnvioNotas.Add(tempNota);

                retorno = string.Format("Houve {0} tentativa(s) de envio da nota {1}", item3, item.Numero);
            }
            else
            {
                var tempNota = ControleEnvioNotas[index];
                // Tuples are immutable, so the old entry is removed and a new one with a fresh
                // timestamp is appended.
                ControleEnvioNotas.RemoveAt(index);
                if (tempNota.Item3 < quantidadeEnvios)
                {
                    var item1 = item;
                    var item2 = DateTime.Now;
                    var item3 = tempNota.Item3 + 1;
                    tempNota = new Tuple<NotaFiscal, DateTime, int>(item1, item2, item3);
                    ControleEnvioNotas.Add(tempNota);
                    retorno = string.Format("Houve {0} tentativa(s) de envio da nota {1}", item3, item.Numero);
                }
            }

            return retorno;
        }

        /// <summary>
        /// Returns true when the invoice must not be sent: it has reached quantidadeEnvios attempts
        /// and fewer than timeoutEnvios minutes have passed since its last recorded attempt.
        /// </summary>
        public static bool ImpedirEnvioNota(NotaFiscal item, int quantidadeEnvios, int timeoutEnvios)
        {
            int index = ControleEnvioNotas.FindIndex(x => x.Item1.Filial.Codigo == item.Filial.Codigo && x.Item1.Numero == item.Numero && x.Item1.Serie.Codigo == item.Serie.Codigo);

            if (index == -1)
            {
                return false;
            }
            else
            {
                var tempNota = ControleEnvioNotas[index];

                // Expiry is checked before the count and clears the entry, so the count restarts
                // after the wait. With timeout 30 and the last attempt at 10:00, a call at 10:20
                // may block, while a call at 10:30 removes the entry and allows sending.
                if (DateTime.Now.Subtract(tempNota.Item2).TotalMinutes >= timeoutEnvios)
                {
                    ControleEnvioNotas.RemoveAt(index);
                    return false;
                }

                if (tempNota.Item3 < quantidadeEnvios) return false;

                return true;
            }
        }
    }
}
