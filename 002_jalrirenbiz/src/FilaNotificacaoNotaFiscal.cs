/*
 * Manages the fiscal-note notification queue through the data object from
 * Interface.CreateFilaNotificacaoNotaFiscal. SAT notifications use their own save and get path.
 * The other Save overloads build a notification from a NotaFiscal or a return (NFeDevolucao), and
 * both end in the data layer's Save. SetVisualizada flags one entry as viewed, and SetVisualizadas
 * calls the parameterless data-layer Save.
 */
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;
namespace jalriren.biz
{
    public class FilaNotificacaoNotaFiscal
    {

        public static void SaveSat(jalriren.entities.FilaNotificacaoNotaFiscal notificacao)
        {
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();

            _ifilanotificacao.SaveNotificacaoSat(notificacao);

        }

        public static jalriren.entities.FilaNotificacaoNotaFiscal GetSat()
        {
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();

            return _ifilanotificacao.GetNotificacaoSat();

        }

        public static jalriren.entities.FilaNotificacaoNotaFiscal Save(jalriren.entities.FilaNotificacaoNotaFiscal notificacao)
        {
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();
            return _ifilanotificacao.Save(notificacao);
        }


        /// <summary>
        /// Builds and stores a notification for a note. A note without a number or a series code
        /// yields an empty notification that is never saved.
        /// </summary>
        public static jalriren.entities.FilaNotificacaoNotaFiscal Save(jalriren.entities.NotaFiscal notaFiscal, int status, string motivo)
        {
            // When branch or terminal is missing but a number and a series code are present, the
            // note is reloaded from storage so that the notification gets a full note.
            if ((notaFiscal.Filial == null || notaFiscal.Terminal == null) && notaFiscal.Numero != string.Empty && notaFiscal.Serie != null && notaFiscal.Serie.Codigo != string.Empty)
                notaFiscal = jalriren.biz.NotaFiscal.Get(notaFiscal.Numero, notaFiscal.Serie.Codigo);

            jalriren.entities.FilaNotificacaoNotaFiscal notificacao = new jalriren.entities.FilaNotificacaoNotaFiscal(notaFiscal, status, motivo);
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();
            if (notificacao.NotaFiscal.Numero == string.Empty || notificacao.NotaFiscal.Serie == null || notificacao.NotaFiscal.Serie.Codigo == string.Empty) return new jalriren.entities.FilaNotificacaoNotaFiscal();

            // For model "55" with status 4, the note's print status is set to an empty string
            // before the notification is saved.
            if (notaFiscal.NumeroModeloFiscal == "55" && status == 4)
            {
                jalriren.data.INotaFiscal _inotaFiscal = Interface.CreateNotaFiscal();
                _inotaFiscal.SetStatusImpressao(notaFiscal.Numero, notaFiscal.Serie.Codigo, notificacao.Filial.Codigo, "");
            }

            return _ifilanotificacao.Save(notificacao);
        }

        /// <summary>
        /// Resolves the note from the return's ticket, sale date and item, and sets the terminal
        /// from the return. It saves through the single-argument overload, which skips the number
        /// and series checks above.
        /// </summary>
        public static jalriren.entities.FilaNotificacaoNotaFiscal Save(jalriren.entities.NFeDevolucao troca, int status, string motivo)
        {

            jalriren.entities.NotaFiscal notaFiscal = jalriren.biz.NFeDevolucao.GetNota(troca.Ticket, "", troca.DataVenda, troca.Item);
            jalriren.entities.FilaNotificacaoNotaFiscal notificacao = new jalriren.entities.FilaNotificacaoNotaFiscal(notaFiscal, status, motivo);
            notificacao.Terminal = jalriren.biz.Terminal.Get(troca);
            return Save(notificacao);
        }



        /// <summary>
        /// Mutates the passed object before saving, so the caller's instance also becomes
        /// visualised.
        /// </summary>
        public static jalriren.entities.FilaNotificacaoNotaFiscal SetVisualizada(jalriren.entities.FilaNotificacaoNotaFiscal notificacao)
        {
            notificacao.Visualizada = true;
            return Save(notificacao);
        }

        public static void SetVisualizadas()
        {
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();
            _ifilanotificacao.Save();
        }

        public static System.Collections.Generic.List<jalriren.entities.FilaNotificacaoNotaFiscal> GetAll()
        {
            IFilaNotificacaoNotaFiscal _ifilanotificacao = Interface.CreateFilaNotificacaoNotaFiscal();
            return _ifilanotificacao.GetAll();
        }
    }
}
