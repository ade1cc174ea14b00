/*
 * Operation natures (biz.Naturezas) and invoice series (ISerie) offered when the consignment
 * screens issue an invoice. Each nature carries the purpose of the invoice it issues (FinalidadeNF):
 * a return (operation type 'D', or an incoming movement) is DEVOLUCAO, any other NORMAL.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.app.Models
{
    /// <summary>Purpose of the invoice (finNFe 1 normal, 2 complementary, 3 adjustment, 4 return), and sale for future delivery.</summary>
    public enum FinalidadeNF
    {
        NORMAL = 1,
        COMPLEMENTOIPI = 2,
        AJUSTE = 3,
        DEVOLUCAO = 4,
        FUTURA = 5
    }

    public class NaturezaOperacaoFinalidade
    {
        public NaturezaOperacao natureza { get; set; }
        public FinalidadeNF finalidade { get; set; }

        /// <summary>The nature as the screens post it back (code, CFOP, name).</summary>
        public NaturezaOperacao ToNaturezaOperacaoBasic()
        {
            return natureza;
        }
    }

    public class NaturezaOperacaoBe
    {
        public List<NaturezaOperacaoFinalidade> GetAll(bool incluirInativas)
        {
            return jalriren.biz.Naturezas.GetNaturezas()
                .Where(n => incluirInativas || n.Ativo)
                .Select(n => new NaturezaOperacaoFinalidade
                {
                    natureza = n,
                    finalidade = (n.TipoOperacao?.Tipo?.Trim() == "D" || n.TipoMovimentacao == IndicaTipoMovimentacao.Entrada)
                        ? FinalidadeNF.DEVOLUCAO : FinalidadeNF.NORMAL
                })
                .ToList();
        }
    }

    public class SerieNFBe
    {
        public List<SerieNF> GetAll(bool incluirInativas)
        {
            return jalriren.biz.Interface.CreateSerie().GetAll();
        }
    }
}
