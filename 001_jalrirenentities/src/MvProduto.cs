/*
 * Plain data holder of string fields plus two nested objects, MvColecao and MvRedeLojas.
 */
namespace jalriren.entities
{
    public class MvProduto
    {
        public string Produto { get; set; }

        public string ClassifFiscal { get; set; }

        public string TipoProduto { get; set; }

        public string DescProduto { get; set; }

        public string Grupo { get; set; }

        public string SubGrupo { get; set; }

        /// <summary>
        /// Holds the whole object, not a code, and is null until assigned; callers must null-check
        /// before reading Colecao.Colecao.
        /// </summary>
        public MvColecao Colecao { get; set; }

        public string Grade { get; set; }

        public string Grife { get; set; }

        public MvRedeLojas RedeLoja { get; set; }

        public string Linha { get; set; }


    }
}
