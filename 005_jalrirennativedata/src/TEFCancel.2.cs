/*
 * Reads the customer's cancellation slip text for one TEF cancel record, matching the record's ID
 * as a 36-character string.
 */
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public partial class TEFCancel
    {
        /// <summary>Comprovante do cliente do cancelamento TEF.</summary>
        public string GetCupomclienteTEFCancel(string id)
        {
            return _manager.SqlQueryUniq("select [CustomerSlipCancel] from [TEFCANCEL] where convert(varchar(36), [ID]) = @id",
                new PairColumnValue("@id", id));
        }
    }
}
