using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    public partial class Config
    {
        /// <summary>Operação de venda dos pedidos OMNI (parâmetro POS.OperacaoVendaOmni).</summary>
        public string PKT_LOJA_OPERACAO_OMNI { get; set; }

        /// <summary>Descrições dos motivos de cancelamento.</summary>
        public List<string> GetAllMotivos()
        {
            var rs = _manager.SqlQuery("select DESC_MOTIVO from LOJA_MOTIVOS_CANCELAMENTOS");
            return rs.DataTable.Select().ToList().Select(item => item["DESC_MOTIVO"].ToString()).ToList();
        }
    }
}
