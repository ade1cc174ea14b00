/*
 * Reads tax operation records from the database through a Manager and maps them to
 * NaturezaOperacao objects. Each query method runs fixed SQL with SqlQuery and hands the DataTable
 * to ConvertData, so the column aliases of every query must match the names ConvertData reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.data;
using System.Data;

namespace jalriren.nativedata
{
    public class Naturezas : INaturezas
    {
        private Manager _manager;
        public Naturezas() 
        {
            // Passes HttpContext.Current, which is null outside a web request.
            this._manager = new Manager(System.Web.HttpContext.Current);
        }
        public Naturezas(Manager pManager) 
        {
            this._manager = pManager;
        }

        public List<NaturezaOperacao> GetNaturezasSaidas()
        {
            // Keeps active operations whose active type has IOTypeCode 1, ordered by code. Testing
            // b.Active in the where clause also drops operations without a type, despite the left
            // join.
            string sql = @"select 
									a1.code as natureza_operacao_codigo,
									a1.name as natureza_operacao, 
									~a1.Active as inativo, --inverter bit de active
									b.code as ctb_tipo_operacao, 
									b.name as desc_tipo_operacao, 
									b.IOTypeCode as tipo_operacao
								from taxoperation a  
								join Object a1 on a1.ID = a.id
								left join taxoperationtype b on b.id = a.taxoperationtypeid 
								where a1.active = 1
								and b.Active = 1
								and b.IOTypeCode = 1
								order by a1.code";
            return this.ConvertData(this._manager.SqlQuery(sql).DataTable);
        }

        public List<NaturezaOperacao> ConvertData(System.Data.DataTable dt)
        {
            // DataTable column lookup ignores case, so these upper-case names match the lower-case
            // aliases. Every row is tagged Saida. Both queries require a1.active = 1, so inativo
            // is ~1 = 0 and Ativo always ends up true.
            var lst = (from item in dt.Select().ToList()
                       select new NaturezaOperacao()
                       {
                           CFOP = item["NATUREZA_OPERACAO_CODIGO"]?.ToString()?.TrimEnd(),
                           Nome = item["NATUREZA_OPERACAO"]?.ToString()?.TrimEnd(),
                           TipoMovimentacao = IndicaTipoMovimentacao.Saida,
                           Ativo = !item["Inativo"].ToBoolean(),
                           TipoOperacao = new TipoOperacao()
                           {
                               Codigo = item["CTB_TIPO_OPERACAO"].ToString(),
                               Descricao = item["DESC_TIPO_OPERACAO"].ToString(),
                               Tipo = item["TIPO_OPERACAO"].ToString()
                           }
                       }).ToList();
            return lst;
        }

        public List<NaturezaOperacao> GetNaturezas()
        {
            // There is no IOTypeCode filter here. Only rows with a selfreferencecode that is
            // neither null nor empty are kept.
            string sql = @"select 
									a1.code as natureza_operacao_codigo,
									a1.name as natureza_operacao, 
									~a1.Active as inativo,  --inverter bit de active
									b.code as ctb_tipo_operacao, 
									b.name as desc_tipo_operacao, 
									b.IOTypeCode as tipo_operacao
								from taxoperation a  
								join Object a1 on a1.ID = a.id
								left join taxoperationtype b on b.id = a.taxoperationtypeid 
								where a1.active = 1
								and b.Active = 1 and isnull(selfreferencecode, '') != ''
								order by a1.code";
            return this.ConvertData(this._manager.SqlQuery(sql).DataTable);
        }



    }
}
