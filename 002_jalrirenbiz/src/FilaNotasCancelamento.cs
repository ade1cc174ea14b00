/*
 * Forwards cancellation-queue operations for fiscal notes to an IFilaNotasCancelamento service,
 * which Interface.CreateFilaNotasCancelamento builds anew on every call, so this class keeps no
 * state. Only completion adds logic. When the loyalty setting is active and the note's series has
 * model code "59" or "65", a result of "1" first reverses the customer's loyalty credit for the
 * originating order. Any failure in that step turns the result into "2" before the queue entry is
 * concluded.
 */
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;


namespace jalriren.biz
{
    public class FilaNotasCancelamento
    {
        public static List<jalriren.entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminais, bool todos)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            return service.GetCancelamentoPendente(terminais, todos);
        }

        public static List<jalriren.entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminal)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            return service.GetCancelamentoPendente(terminal);
        }

        /// <summary>
        /// equipamento defaults to null, and the service receives that null as is when callers omit
        /// it.
        /// </summary>
        public static void InserirCancelamento(string NFNumero, string SerieNF, string Justificativa, string terminal, string equipamento = null)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            service.InserirCancelamento(NFNumero, SerieNF, Justificativa, terminal, equipamento);
        }

        /// <summary>
        /// Worked case: loyalty active, series model "65", resultado "1". The note is loaded by nf
        /// and serie, its NFE.Chave finds the source order, credit is reversed, and "1" is passed
        /// on; if any step throws, "2" is passed instead. For model "59", nf itself is used as the
        /// key and no note is loaded. Other models or results skip the reversal.
        /// </summary>
        public static bool ConcluirCancelamento(string nf, string serie, string filial, string resultado, string idEquipamento = null)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();

            if (Config.Get().Fidelidade.Ativo)
            {
                var serieNF = Serie.Get(serie);

                if (serieNF.Especie.NumeroModeloFiscal == "59")
                {
                    if (resultado == "1")
                    {
                        try
                        {
                            var pedido = Venda.GetNumeroPedidoOrigemByChaveNFE(nf);

                            Fidelidade.EstornoCreditoCliente(pedido);
                        }
                        catch
                        {
                            // The exception is swallowed, so ConcluirCancelamento still runs, but
                            // with "2" in place of "1".
                            resultado = "2";
                        }
                    }
                }

                if (serieNF.Especie.NumeroModeloFiscal == "65")
                {
                    if (resultado == "1")
                    {
                        try
                        {
                            var notaFiscal = NotaFiscal.Get(nf, serie);

                            string numeroPedidoControleDeCaixa = Venda.GetNumeroPedidoOrigemByChaveNFE(notaFiscal.NFE.Chave);

                            Fidelidade.EstornoCreditoCliente(numeroPedidoControleDeCaixa);
                        }
                        catch
                        {
                            resultado = "2";
                        }
                    }
                }

                return service.ConcluirCancelamento(nf, serie, filial, resultado, idEquipamento);

            }
            else
            {
                return service.ConcluirCancelamento(nf, serie, filial, resultado, idEquipamento);
            }
        }

        public static jalriren.entities.FilaNotasCancelamento GetCancelamento(string nf, string serie, string chave = null)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            return service.GetCancelamento(nf, serie, chave);
        }

        public static void DeleteCancelamento(string nf, string serie)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento(); ;
            service.DeleteCancelamento(nf, serie);
        }

        public static jalriren.entities.FilaNotasCancelamento SetErro(jalriren.entities.FilaNotasCancelamento nota, string motivo)
        {
            // Only number, series and branch are copied from the queue entry, and the reason
            // travels in Motivo of a new NotaFiscal. The caller gets back its own entry unchanged.
            var notaErro = new jalriren.entities.NotaFiscal(nota.NFNumero, nota.SerieNF, nota.Filial);
            notaErro.Motivo = motivo;

            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            service.SetErro(notaErro);

            return nota;
        }

        public static jalriren.entities.NotaFiscal SetErro(jalriren.entities.NotaFiscal nota)
        {
            IFilaNotasCancelamento service = Interface.CreateFilaNotasCancelamento();
            service.SetErro(nota);

            return nota;
        }
    }
}
