/*
 * Loads active operation natures with their accounting operation type and maps them to
 * NaturezaOperacao entities. GetNaturezas and GetNaturezasSaidas share one mapper and differ only
 * in that the latter keeps just the types flagged as outgoing ('S').
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using System.Data.SqlClient;
using jalriren.entities;



namespace jalriren.libvloja
{
    public class Naturezas : INaturezas
    {
        private Manager _manager;

        /// <summary>
        /// Passes the current ASP.NET request context, HttpContext.Current, to the Manager it
        /// builds.
        /// </summary>
        public Naturezas() 
        {
            _manager = new Manager(HttpContext.Current);
        }

        public Naturezas(Manager pManager)
        {
            _manager = pManager;
        }

        public List<NaturezaOperacao> GetNaturezasSaidas()
        {
            // B is LEFT JOINed, but the WHERE conditions on B.INATIVO and B.TIPO_OPERACAO drop
            // natures without a matching active type. Only type codes D, E, N, O, R, T and V pass,
            // and rows are ordered by nature code.
            string strSQLGetNaturezas = $@"select a.*, b.desc_tipo_operacao, b.tipo_operacao
                            FROM LOJAS_NATUREZA_OPERACAO A
                            (NOLOCK) LEFT JOIN CTB_LX_TIPO_OPERACAO B (NOLOCK)ON A.CTB_TIPO_OPERACAO = B.CTB_TIPO_OPERACAO WHERE A.INATIVO = 0
                            AND B.INATIVO = 0 AND B.TIPO_OPERACAO IN('D', 'E', 'N', 'O', 'R', 'T', 'V') AND B.INDICA_ENTRADA_SAIDA = 'S' ORDER BY A.NATUREZA_OPERACAO_CODIGO";
            TableControl tab = _manager.SqlQuery(strSQLGetNaturezas);
            return ConvertData(tab.DataTable);
        }
        public List<NaturezaOperacao> ConvertData(System.Data.DataTable dt)
        {
            // TipoMovimentacao is TRANSFERENCIA for every row, and Ativo is the negation of the
            // Inativo column.
            List<NaturezaOperacao> lista = dt.Select().ToList().Select(item => new NaturezaOperacao()
            {
                CFOP= item["NATUREZA_OPERACAO_CODIGO"]?.ToString().TrimEnd(),
                Nome = item["NATUREZA_OPERACAO"]?.ToString().TrimEnd(),
                TipoMovimentacao = IndicaTipoMovimentacao.TRANSFERENCIA,
                Ativo = !item["Inativo"].ToBoolean(),
                TipoOperacao= new TipoOperacao() { Codigo = item["CTB_TIPO_OPERACAO"].ToString(), Descricao = item["DESC_TIPO_OPERACAO"].ToString(), Tipo = item["TIPO_OPERACAO"].ToString() },

            }).ToList();

            return lista;
        }
        public List<NaturezaOperacao> GetNaturezas()
        {
            string strSQLGetNaturezas = $@"select a.*, b.desc_tipo_operacao, b.tipo_operacao
                            FROM LOJAS_NATUREZA_OPERACAO A
                            (NOLOCK) LEFT JOIN CTB_LX_TIPO_OPERACAO B (NOLOCK)ON A.CTB_TIPO_OPERACAO = B.CTB_TIPO_OPERACAO WHERE A.INATIVO = 0
                            AND B.INATIVO = 0 AND B.TIPO_OPERACAO IN('D', 'E', 'N', 'O', 'R', 'T', 'V') ORDER BY A.NATUREZA_OPERACAO_CODIGO";
            TableControl tab = _manager.SqlQuery(strSQLGetNaturezas);
            return ConvertData(tab.DataTable);
        }
    }
}
