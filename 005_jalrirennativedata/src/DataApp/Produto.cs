/*
 * Finds a product by a value that may be either a barcode or a product code, and returns its id
 * and code, or null when nothing matches.
 */
using System;
using System.Linq;
using jalriren.entities;
using jalriren.nativedata.DataApp.Data;

namespace jalriren.nativedata.DataApp {
	public class Produto {

        private Connection Connection;

        public Produto()
        {
            this.Connection = new Connection();
        }

		public jalriren.entities.Produto GetProduto(string codigo){

            codigo = codigo?.Replace("'", "''");

			// The union all joins one branch that matches ccodigobarra.codigo and one that matches
			// object.code. top 1 has no order by, so when both branches return rows, which one
			// comes first is up to the server.
			string query = @"select top 1 *
                    from (
                        select
                            a.codigo as CodigoBarra,
                            c.Code as Produto,
                            b.Id
                        from ccodigobarra a
                        join Product b on a.[sku.produto.id] = b.id
                        join object c on c.id = b.id
                        where a.codigo = '"+codigo+ @"'

                        union all

                        select
                            a.codigo,
                            c.Code,
                            b.Id
                        from ccodigobarra a
                        join Product b on a.[sku.produto.id] = b.id
                        join object c on c.id = b.id
                        where c.code = '"+codigo+ @"'
                    ) x";

            var source = Connection.SqlQuery(query);

            // Converte os dados das linhas do DataSet para entidades.
            var lista = source.DataTable.Select().ToList().Select(item => new jalriren.entities.Produto()
            {
                ID = item["id"].ToGuid(),
                Codigo = item["produto"].ToString()
            });
            
            // Only ID and Codigo are filled; the Codigo value is the product code alias, not the
            // barcode.
            return lista.FirstOrDefault();
		}
	}
}
