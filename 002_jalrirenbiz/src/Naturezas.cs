/*
 * Supplies fiscal operation natures for outbound movements through the data objects created by
 * Interface. GetNaturezasByRomaneioSaida loads an outbound record and its movement type. It then
 * decides whether the movement is interstate by comparing the source branch's state with that of
 * the destination branch or of the third party. It returns the movement type's matching nature
 * when that nature has a name, and otherwise the full outbound list.
 */
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;


namespace jalriren.biz
{
    public static class Naturezas
    {

        public static List<NaturezaOperacao> GetNaturezasSaidas()
        {
            INaturezas naturezas = Interface.CreateNaturezas();
            return naturezas.GetNaturezasSaidas();
        }


        /// <summary>
        /// An unknown romaneio yields an empty list. A found one yields either a single configured
        /// nature or every outbound nature.
        /// </summary>
        public static List<NaturezaOperacao> GetNaturezasByRomaneioSaida(string romaneioSaida)
        {

            List<NaturezaOperacao> retorno = new List<NaturezaOperacao>();

            INaturezas naturezas = Interface.CreateNaturezas();
            ITipoMovimentacao tipoMovimentacao = Interface.CreateTipoMovimentacao();
            ISaida saida = Interface.CreateSaida();
            IFilial filial = Interface.CreateFilial();
            ITerceiro terceiro = Interface.CreateTerceiro();


            entities.Saida romaneio = saida.Get(romaneioSaida);

            if (romaneio != null)
            {
                TipoMovimentacao tipomovimento = tipoMovimentacao.Get(romaneio.TipoMovimentacao.Codigo);


                NaturezaOperacao NatOpInternaOriginal = tipomovimento.NaturezaOperacaoEstadual;
                NaturezaOperacao NatOpInterestadualOriginal = tipomovimento.NaturezaOperacaoInterestadual;


                entities.Filial filialReferencia = filial.Get(romaneio.Filial.Codigo);

                bool interestadual = false;

                // A destination branch takes priority; the third party is consulted only when no
                // destination branch code is set.
                if (!string.IsNullOrWhiteSpace(romaneio.FilialDestino?.Codigo))
                {
                    entities.Filial filialDestino = filial.Get(romaneio.FilialDestino?.Codigo);
                    interestadual = filialReferencia.Endereco.Estado.Sigla != filialDestino.Endereco.Estado.Sigla;
                }

                else
                {
                    // If the third party is not found, interestadual stays false. If it has no
                    // address or state, the null state abbreviation differs from the branch's, so
                    // the movement counts as interstate.
                    Terceiro terceiroLojista = terceiro.Get(romaneio.TerceiroDevolucao?.Codigo);
                    if (terceiroLojista != null)
                        interestadual = filialReferencia.Endereco.Estado.Sigla != terceiroLojista.Endereco?.Estado?.Sigla;

                }

                // Example: source branch "SP" and destination "RJ" is interstate, so the
                // interstate nature is returned alone when its Nome is set. With an empty Nome,
                // the list falls back to GetNaturezasSaidas.
                if (interestadual && !string.IsNullOrEmpty(NatOpInterestadualOriginal.Nome))
                    retorno.Add(NatOpInterestadualOriginal);
                else if (!interestadual && !string.IsNullOrEmpty(NatOpInternaOriginal.Nome))
                    retorno.Add(NatOpInternaOriginal);
                else
                    retorno = naturezas.GetNaturezasSaidas();

            }
            
            return retorno;

        }

        public static List<NaturezaOperacao> GetNaturezas()
        {
            INaturezas naturezas = Interface.CreateNaturezas();
            return naturezas.GetNaturezas();
        }
    }
}
