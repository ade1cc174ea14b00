using jalriren.data.Data;

namespace jalriren.nativedata
{
    public partial class NotaFiscalComplementar
    {
        /// <summary>
        /// Verdadeiro quando não há tabela de tributos (IBPT) em vigência.
        /// </summary>
        public bool GetStatusTributo()
        {
            var query = "select 1 where exists (select 1 from [CTabelaIBPT] (nolock) where [Vigencia.Termino] > getdate())";
            return !_manager.SqlQuery(query).HasRows;
        }

        /// <summary>Grava a informação adicional da nota complementar.</summary>
        public void Save(entities.NotaFiscalComplementar item)
        {
            _manager.SqlExecute("update [LOJA_NF_COMPLEMENTAR] set InformacaoAdicional = @informacaoAdicional where ID = @id",
                new PairColumnValue("@informacaoAdicional", item.InformacaoAdicional),
                new PairColumnValue("@id", item.Id));
        }
    }
}
