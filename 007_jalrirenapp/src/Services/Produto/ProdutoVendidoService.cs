/*
 * Sales of products (biz.Produto): a product's sales per month of the current year, and the
 * products sold per day of a period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.entities.extended;

namespace jalriren.services.service
{
    public class ProdutoVendidoService
    {
        /// <summary>
        /// One point per month of this year with sales of the product: the pieces sold
        /// (biz.Produto.GetVendasChart) and their value (biz.Produto.GetProdutosVendido over the month).
        /// </summary>
        public List<DataChart> GetVendasAno(string produto)
        {
            var ano = DateTime.Now.Year;
            var meses = new[] { "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };
            return jalriren.biz.Produto.GetVendasChart(produto, ano).Select(v =>
            {
                var mes = Array.IndexOf(meses, v.Key) + 1;
                var inicio = new DateTime(ano, mes, 1);
                return new DataChart
                {
                    Mes = mes,
                    StrMes = (string)v.Key,
                    Qtd = v.Value.ToInt32(),
                    Valor = (decimal)jalriren.biz.Produto.GetProdutosVendido(inicio, inicio.AddMonths(1).AddDays(-1), null, null, null, null, produto, null).Sum(p => p.Total)
                };
            }).ToList();
        }

        /// <summary>
        /// The products sold on each day of the period, each marked with its day and as a return
        /// when its quantity is negative.
        /// </summary>
        public List<ProdutoVendido> GetProdutoByFilter(DateTime inicio, DateTime fim, string filial, string grife, string colecao, string grupo, string produto, string terminal)
        {
            var lista = new List<ProdutoVendido>();
            for (var dia = inicio.Date; dia <= fim.Date; dia = dia.AddDays(1))
                foreach (var vendido in jalriren.biz.Produto.GetProdutosVendido(dia, dia, filial, grife, colecao, grupo, produto, terminal))
                {
                    vendido.Data = dia;
                    vendido.VendaDevolucao = vendido.Quantidade < 0;
                    lista.Add(vendido);
                }
            return lista;
        }
    }
}
