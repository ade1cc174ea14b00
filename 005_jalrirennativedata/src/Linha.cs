/*
 * Reads the active rows of the CLinha table and turns each one into an entities.Linha holding its
 * code and name. GetAll runs the fixed Query text through the Manager and hands the result to
 * ConvertData, which maps it row by row.
 */
namespace jalriren.nativedata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using data;
    using data.Data;

    public class Linha : ILinha
    {
        private Manager _manager;

        public Linha() : this(new Manager()) { }


        public Linha(Manager pManager)
        {
            this._manager = pManager;
        }

        private List<entities.Linha> ConvertData(TableControl source)
        {
            var returnValue = source.DataTable.Select().ToList().Select(item =>
            {
                var e = new entities.Linha();

                // The query returns the aliases Codigo_Linha and Linha, and DataRow lookup falls
                // back to a case-insensitive name match. TrimEnd(null) removes trailing
                // whitespace, such as the padding of fixed-width columns.
                e.Codigo = item["CODIGO_LINHA"]?.ToString()?.TrimEnd(null);
                e.Nome = item["LINHA"]?.ToString()?.TrimEnd(null);

                return e;
            }).ToList();

            return returnValue;
        }


        private string Query
        {
            get
            {
                // Only rows with ATIVO = 1 are returned, and the outer select just wraps the
                // renamed columns.
                return @"
					select * from (
					select 
                         [NOME] as Linha,
							[CODIGO] as Codigo_Linha		
						from  CLinha
                           where ATIVO = 1
					) as Linhas
					";
            }
        }


        public List<entities.Linha> GetAll()
        {
            var query = string.Format(Query);
            var returnValue = ConvertData(this._manager.SqlQuery(query));

            return returnValue;
        }
    }
}
