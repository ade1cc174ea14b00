/*
 * Saves a product voucher to the ProductVoucher table through one SQL batch run by the Manager.
 * The batch first updates the remaining amount by ID and, only when no row matched, inserts a new
 * row, looking up the business unit and customer IDs by their codes. Text values are embedded as
 * quoted literals after passing through Sql.
 */
using System;
using System.Linq;
using jalriren.data;

namespace jalriren.nativedata
{
    public partial class ValeProduto : IValeProduto
    {
        private readonly Manager _manager;

        /// <summary>
        /// Builds a Manager from the current web request context, which is null outside a request.
        /// </summary>
        public ValeProduto()
            : this(new Manager(System.Web.HttpContext.Current))
        {
        }

        public ValeProduto(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted literal, e.g. O'Brien
        /// becomes O''Brien.
        /// </summary>
        private static string Sql(object valor)
        {
            string texto = Convert.ToString(valor);
            return texto == null ? null : texto.Replace("'", "''");
        }

        public entities.ValeProduto Save(entities.ValeProduto valeProduto)
        {
            // Format "N" with en-US gives two decimals and comma grouping, e.g. 1234.5 becomes
            // 1,234.50; a code matching no row makes its subselect yield NULL.
            string sql = @"
                update ProductVoucher 
                set RemainingAmount = '" + valeProduto.ValorEmAberto.ToString("N", new System.Globalization.CultureInfo("en-US")) + @"'
                where ID = '" + Sql(valeProduto.Identificador) + @"'
                if(@@ROWCOUNT <= 0)
                begin
	                insert into ProductVoucher
	                (ID, BusinessUnitID, CustomerID, CreatedOn, Code, DueDate, OriginalAmount, RemainingAmount)
	                values
	                ('" + Sql(valeProduto.Identificador) +  @"',
	                (select top 1 a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '" + Sql(valeProduto.Filial.Codigo) +  @"'),
	                (select top 1 a.id from customer a join object a1 on a1.id = a.id where a1.code = '" + Sql(valeProduto.Cliente.Codigo) + @"'),
	                GETDATE(), '" + Sql(valeProduto.NumeroCartao) + @"', '" + DateTime.Today.AddDays(30).ToSqlString() + @"', '" + valeProduto.ValorOriginal.ToString("N", new System.Globalization.CultureInfo("en-US")) + @"', '" + valeProduto.ValorEmAberto.ToString("N", new System.Globalization.CultureInfo("en-US")) + @"')
                end";

            // The caller's object comes back unchanged; nothing from the database is copied into
            // it.
            int retorno = _manager.SqlExecute(sql);

            return valeProduto;
        }

        public entities.ValeProduto Get()
        {
            return null;
        }
    }
}
