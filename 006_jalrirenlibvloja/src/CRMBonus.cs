/*
 * Reads the AuthenticationCRM table through a Manager and turns its first row into a CustomerCRM,
 * returning null when the table has no rows.
 */
using System;
using System.Web;
using jalriren.data;
using jalriren.entities;
using System.Text;
using System.Linq;

namespace jalriren.libvloja
{
  public class CRMBonus: ICRMBonus
  {
        private readonly Manager _manager;
        public CRMBonus()
        {
          // The Manager is tied to the HttpContext that is current when this object is
          // constructed.
          _manager = new Manager(HttpContext.Current);
        }
        public CustomerCRM GetAuthentication()
        {
            var query = new StringBuilder();
            // No WHERE or ORDER BY clause, so which row comes first depends on what the query
            // returns.
            query.AppendLine(" SELECT * FROM AuthenticationCRM");
            return ConvertData(_manager.SqlQuery(query.ToString()));
         }

       private CustomerCRM ConvertData(data.Data.TableControl data)
        {
             // FirstOrDefault makes LINQ map only the first row, with text fields trimmed at the
             // end ("ABC  " becomes "ABC").
             var listCRM = data.DataTable.Select().ToList().Select(item => new 
               CustomerCRM
             {
               Authotization = item["Authotization"].ToString().TrimEnd(),
               Codempresa = item["Codempresa"].ToString().TrimEnd(),
               Loja_id = item["Loja_id"].ToString().TrimEnd(),
               IsIdenticationCRM = item["IsIdenticationCRM"].ToBoolean()
             }).FirstOrDefault();
               return listCRM; 
        }
  }
}
