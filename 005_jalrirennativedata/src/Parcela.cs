/*
 * Holds one installment of the current payment, with defaults set by the constructor and the
 * payment-type name looked up on each read.
 */
using System;
using jalriren.data;

namespace jalriren.nativedata
{
    /// <summary>
    /// Parcela do pagamento corrente do pedido (mantida em sessão por Pagamento.CurrentParcel).
    /// </summary>
    public class Parcela : IParcela
    {
        public Parcela()
        {
            // Date, Key, ReturnMoney, Devolucao and Credito keep their type defaults. Cambio
            // starts as 'R$' and QtdParcels as 1.
            ParcelNum = "";
            Type = "";
            Period = 0;
            Value = 0;
            ChangeDate = false;
            Cambio = "R$";
            Bank = "";
            Agency = "";
            Account = "";
            Title = "";
            CodCmc7 = "";
            AVista = false;
            Approve = null;
            AdminCard = null;
            QtdParcels = 1;
        }

        public string Account { get; set; }
        public string AdminCard { get; set; }
        public string Agency { get; set; }
        public string Approve { get; set; }
        public string Bank { get; set; }
        public string Cambio { get; set; }
        public bool ChangeDate { get; set; }
        public bool AVista { get; set; }
        public string CodCmc7 { get; set; }
        public DateTime Date { get; set; }
        public string ParcelNum { get; set; }
        public int Period { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public double Value { get; set; }
        public double ReturnMoney { get; set; }
        public int Devolucao { get; set; }
        public bool Credito { get; set; }
        public int QtdParcels { get; set; }

        /// <summary>
        /// Nome do tipo de pagamento da parcela, conforme o cadastro [CEnumTipoPagamento].
        /// </summary>
        public string TypeDesc
        {
            get
            {
                // Every read runs a query through a new Manager bound to HttpContext.Current. The
                // result is empty when Type is blank or no [CEnumTipoPagamento] row matches.
                if (string.IsNullOrWhiteSpace(Type))
                    return "";

                return new Manager().SqlQueryUniq("select top 1 [Nome] from [CEnumTipoPagamento] (nolock) where [Codigo] = @codigo",
                    new data.Data.PairColumnValue("@codigo", Type))?.TrimEnd() ?? "";
            }
        }
    }
}
