/*
 * Reads payment terms joined with their shared object record, and reads or sets the flag exposed
 * as nfe. Query is the base select. GetAll runs it as is, and GetByStatusNFE wraps it in a
 * filtered subselect; both hand the resulting table to ConvertData. UpdateStatusNFE writes the
 * flag through the same join, keyed by the object code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public class FormaPGTO : IFormaPGTO
    {
        private Manager _manager;

        public FormaPGTO()
            : this(new Manager())
        {
        }

        public FormaPGTO(Manager pManager)
        {
            _manager = pManager;
        }

        private string Query
        {
            get
            {
                // isnull turns a missing IsPreSale into 0, so every row gets an nfe value and rows
                // without the flag count as false.
                return @"select 
                     a1.name as forma_pgto, 
                     a1.code as cod_forma_pgto, 
                     isnull(a.isPreSale, 0) as nfe 
                    from PaymentTerm a 
                    join Object a1 on a1.ID = a.ID";
            }
        }

        public List<entities.FormaPGTO> GetByStatusNFE(bool statusnfe)
        {
            // The flag is written as the literal 1 or 0, and filtering on the outer subselect lets
            // the nfe alias from Query be used in the where clause.
            var consulta = String.Format(@"select * from ({0}) as sub
                where nfe = {1}", Query, (statusnfe ? '1' : '0'));

            List<entities.FormaPGTO> resultado = ConvertData(_manager.SqlQuery(consulta));

            return resultado;
        }

        public List<entities.FormaPGTO> ConvertData(TableControl source)
        {
            // bool.Parse only accepts the text True or False, so the nfe column must come back as
            // a boolean; TrimEnd strips trailing padding from the code and name.
            var resultado = source.DataTable.Select().ToList()
                .Select(item => new entities.FormaPGTO
                {
                    Codigo = item["cod_forma_pgto"]?.ToString()?.TrimEnd(),
                    Nome = item["forma_pgto"]?.ToString()?.TrimEnd(),
                    NFe = bool.Parse(item["NFE"]?.ToString()?.TrimEnd())
                }).ToList();

            return resultado;
        }

        public void UpdateStatusNFE(bool statusnfe, string codFormaPgto)
        {
            var consulta = String.Format(@"
                        update a
	                        set IsPreSale = '{0}'
                        from PaymentTerm a 
                        join Object a1 on a1.ID = a.ID
                        where a1.code = '{1}'
                    ", (statusnfe ? '1' : '0'), codFormaPgto?.Replace("'", "''"));

            _manager.SqlExecute(consulta);
        }

        public List<entities.FormaPGTO> GetAll()
        {
            List<entities.FormaPGTO> resultado = ConvertData(_manager.SqlQuery(Query));

            return resultado;
        }
    }
}
