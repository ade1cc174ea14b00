/*
 * Computes an order's quantity, value and discount totals from the database and keeps them in
 * properties for later reads. SetTotPed works on the open order and SetTotPedTEF on a given order
 * number. Both sum the product lines, read the operation discount, and then work out the
 * payment-form discount in one of two ways: as a percentage of the net total, or by adding
 * per-type discounts over the order's payments plus the current installment. All queries and
 * shared state (order, store config, current payment) go through the Manager passed in or created
 * by default. Some setters write back into Manager.Config, so setting properties has effects
 * outside this object.
 */
using System;
using jalriren.data;
using jalriren.data.Data;
using System.Web;
using jalriren.entities;
using System.Collections.Generic;
using System.Globalization;

namespace jalriren.libvloja
{
    public class PedidoTotal : IPedidoTotal
    {
        /// <summary>
        /// Shared access point to SQL, configuration, the open order and the current payment; every
        /// method here depends on it.
        /// </summary>
        private Manager _manager;

        public PedidoTotal() : this(new Manager())
        {
        }

        #region DefineProps
        private double _mQtdeTotal = 0;
        private double _mValorTotal = 0;
        private double _mQtdeTroca = 0;
        private double _mValorTroca = 0;
        private double _mPercForma = 0;
        private double _mValorDescForma = 0;
        private double _mValorDescOper = 0;
        private double _mValorAcresOper = 0;
        #endregion
        #region SetFunction
        public PedidoTotal(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Does nothing when the manager reports no open order, which leaves the earlier totals in
        /// place. Otherwise it sets quantities and values first, then ValorDescOper, then the
        /// payment discount. That order matters because the PercForma setter reads ValorTotLiq,
        /// which depends on the values set before it.
        /// </summary>
        public void SetTotPed()
        {
            if (!_manager.Pedido.OpenedPed)
                return;

            try
            {
                // Splits the order's non-cancelled lines for this store by sign: positive
                // quantities count as sales and negative ones as exchanges, taken as absolute
                // values. For example, lines of qty 2 at price 10 and qty -1 at price 10 give Qtde
                // 2, QtdeTroca 1, Total 20 and TotalTroca 10. Isnull makes an order with no lines
                // return zeros instead of nulls.
                var sql = @"Set language us_english "
                          +
                          "Select Isnull(Sum(Case when qtde>0 then Qtde else 0 end), 0) as Qtde, Isnull(Sum(Case When qtde<0 then Abs(Qtde) else 0 end), 0) as QtdeTroca, Isnull(Sum(Case when qtde>0 then Qtde*Preco_liquido else 0 end), 0) as Total, Isnull(Sum(Case when qtde<0 then Abs(Qtde)*Preco_liquido else 0 end), 0) as TotalTroca  From Loja_pedido_produto Where  pedido = '" +
                          SqlText(_manager.Pedido.PedNumber) + "' and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) +
                          "' and Cancelado = 0";

                // Sums the discount recorded on the order header. Commas in the returned text
                // become dots, so "12,5" parses as 12.5 under the en-US culture used below.
                var sqlDesc = _manager.SqlQueryUniq(string.Format(@"select Isnull(Sum(desconto), 0) as DESCONTO from LOJA_PEDIDO "
                    + "where PEDIDO='{0}' and codigo_filial_origem='{1}'"
                    , SqlText(_manager.Pedido.PedNumber.Trim())
                    , SqlText(_manager.Config.CodLoja.Trim()))).Replace(",", ".");

                _manager.SqlExecute("Set language us_english");

                var ci = new CultureInfo("en-US");

                var jsonTotal = _manager.SqlQuery(sql);

                QtdeTotal = Convert.ToDouble(jsonTotal.GetColumn("Qtde"));
                QtdeTroca = Convert.ToDouble(jsonTotal.GetColumn("QtdeTroca"));
                ValorTotal = Convert.ToDouble(jsonTotal.GetColumn("Total"));
                ValorTroca = Convert.ToDouble(jsonTotal.GetColumn("TotalTroca"));
                ValorDescOper = double.Parse(sqlDesc,
                                    NumberStyles.Currency, ci);

                try
                {
                    string sqlForma = string.Empty;
                    // With a concrete payment-form code (anything other than "##"), the form's
                    // percentage for the store operation is assigned through PercForma, whose
                    // setter also computes ValorDescForma. With "##", the discount is built
                    // instead from every payment of the order plus the current installment. When
                    // there is no current installment, neither branch runs and PercForma and
                    // ValorDescForma keep their earlier values.
                    if (_manager.Payment.CodPgto != "##" && _manager.Payment.CurrentParcel !=null)
                    {
                        sqlForma = "Select Desconto_pgto From Loja_operacoes_pgtos Where cod_forma_pgto = '" + SqlText(_manager.Payment.CodPgto) + "' and Operacao_venda = '" + SqlText(_manager.Config.CodOperacao) + "'";
                        PercForma = Convert.ToDouble(_manager.SqlQueryUniq(sqlForma));
                    }
                    else if (_manager.Payment.CurrentParcel != null)
                    {
                        List<entities.Pagamento> pagtosPedido = _manager.Payment.GetAllByPedido(_manager.Pedido.PedNumber);
                        entities.Pagamento pagamentoAtual = new entities.Pagamento();
                        AddCurrentParcel(pagtosPedido, pagamentoAtual, (ValorTotal - ValorTroca));
                        ValorDescForma = (double)GetDiscountWithParcels(pagtosPedido);
                    }
                }
                catch (Exception exOutside)
                {
                    // Only the message is carried over. The outer handler then wraps it again as a
                    // DataAccessLayerException, so callers see that type with the original
                    // message.
                    throw new Exception(exOutside.Message);
                }
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }

        }

        /// <summary>
        /// Same computation as SetTotPed, but for an order number given explicitly and with no
        /// open-order check. The payment-form branch still uses the manager's current payment code
        /// and installment.
        /// </summary>
        public void SetTotPedTEF(string pedido)
        {
            try
            {
                var sql = @"Set language us_english "
                          +
                          "Select Isnull(Sum(Case when qtde>0 then Qtde else 0 end), 0) as Qtde, Isnull(Sum(Case When qtde<0 then Abs(Qtde) else 0 end), 0) as QtdeTroca, Isnull(Sum(Case when qtde>0 then Qtde*Preco_liquido else 0 end), 0) as Total, Isnull(Sum(Case when qtde<0 then Abs(Qtde)*Preco_liquido else 0 end), 0) as TotalTroca  From Loja_pedido_produto Where  pedido = '" +
                          SqlText(pedido) + "' and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) +
                          "' and Cancelado = 0";

                var sqlDesc = _manager.SqlQueryUniq(string.Format(@"select Isnull(Sum(desconto), 0) as DESCONTO from LOJA_PEDIDO "
                    + "where PEDIDO='{0}' and codigo_filial_origem='{1}'"
                    , SqlText(pedido.Trim())
                    , SqlText(_manager.Config.CodLoja.Trim()))).Replace(",", ".");

                _manager.SqlExecute("Set language us_english");

                var ci = new CultureInfo("en-US");

                var jsonTotal = _manager.SqlQuery(sql);

                QtdeTotal = Convert.ToDouble(jsonTotal.GetColumn("Qtde"));
                QtdeTroca = Convert.ToDouble(jsonTotal.GetColumn("QtdeTroca"));
                ValorTotal = Convert.ToDouble(jsonTotal.GetColumn("Total"));
                ValorTroca = Convert.ToDouble(jsonTotal.GetColumn("TotalTroca"));
                ValorDescOper = double.Parse(sqlDesc,
                                    NumberStyles.Currency, ci);

                try
                {
                    string sqlForma = string.Empty;
                    if (_manager.Payment.CodPgto != "##" && _manager.Payment.CurrentParcel != null)
                    {
                        sqlForma = "Select Desconto_pgto From Loja_operacoes_pgtos Where cod_forma_pgto = '" + SqlText(_manager.Payment.CodPgto) + "' and Operacao_venda = '" + SqlText(_manager.Config.CodOperacao) + "'";
                        PercForma = Convert.ToDouble(_manager.SqlQueryUniq(sqlForma));
                    }
                    else if (_manager.Payment.CurrentParcel != null)
                    {
                        List<entities.Pagamento> pagtosPedido = _manager.Payment.GetAllByPedido(pedido);
                        entities.Pagamento pagamentoAtual = new entities.Pagamento();
                        AddCurrentParcel(pagtosPedido, pagamentoAtual, (ValorTotal - ValorTroca));
                        ValorDescForma = (double)GetDiscountWithParcels(pagtosPedido);
                    }
                }
                catch (Exception exOutside)
                {
                    throw new Exception(exOutside.Message);
                }
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }

        }


        /// <summary>
        /// Builds a new Pagamento from the manager's current installment and appends it to the
        /// caller's list, which is changed in place. The installment's Type goes into both
        /// Tipo.Codigo and Parcela, and its Value is converted to decimal. Callers reach this only
        /// after checking that CurrentParcel is not null.
        /// </summary>
        private void AddCurrentParcel(List<entities.Pagamento> pagamentos, entities.Pagamento pagamento, double total)
        {
            decimal valSum = 0;

            foreach (var p in pagamentos)
            {
                valSum = p.Valor;
            }

            pagamento.Tipo = new TipoPagamento();
            pagamento.Tipo.Codigo = _manager.Payment.CurrentParcel.Type;
            pagamento.Valor = (decimal)_manager.Payment.CurrentParcel.Value;
            pagamento.Parcela = _manager.Payment.CurrentParcel.Type;

            pagamentos.Add(pagamento);
        }


        /// <summary>
        /// For each payment, takes the largest positive discount percentage d configured for the
        /// store operation and that payment type (0 when none). It adds d × Valor / (100 − d),
        /// rounded to 2 places. For example, d = 10 and Valor 90 add 10.00: the discount off a
        /// gross 100 that leaves 90 to pay. An empty list returns 0.
        /// </summary>
        private decimal GetDiscountWithParcels(List<entities.Pagamento> pagamentos)
        {
            decimal ret = 0;

            var query = string.Empty;

            foreach (var p in pagamentos)
            {
                query = string.Format(@"select case when (max(desconto) is null) then
                                                0 else max(desconto) end as desconto
                                            from LOJA_OPERACOES_TIPOS_PGTOS 
                                                where DESCONTO > 0  and 
                                                    OPERACAO_VENDA = '{0}' and 
                                                    COD_TIPO_PGTO = '{1}'", SqlText(_manager.Config.CodOperacao), SqlText(p.Tipo.Codigo));

                ret += Math.Round(Convert.ToDecimal(_manager.SqlQueryUniq(query)) * p.Valor / (100 - Convert.ToDecimal(_manager.SqlQueryUniq(query))), 2);
            }

            return (ret);
        }
        #endregion



        public double QtdeTotal { get { return _mQtdeTotal; } set { _mQtdeTotal = value; } }
        public double ValorTotal { get { return _mValorTotal; } set { _mValorTotal = value; } }

        /// <summary>
        /// Setting computes ValorDescForma from the unrounded percentage and the current
        /// ValorTotLiq, then stores the percentage rounded to 2 places; e.g. ValorTotLiq 200 and a
        /// value of 5 give a discount of 10. The totals must already be loaded when this is set.
        /// </summary>
        public double PercForma
        {
            get
            {
                return _mPercForma;
            }

            set
            {
                ValorDescForma = ValorTotLiq * value / 100;
                _mPercForma = Math.Round(value, 2);
            }
        }

        /// <summary>
        /// Reads 0 whenever sales minus exchanges is zero or negative, whatever was stored, so an
        /// exchange-only order never shows a form discount.
        /// </summary>
        public double ValorDescForma
        {
            get
            {
                if ((ValorTotal - ValorTroca) <= 0)
                    return 0;
                else
                    return _mValorDescForma;
            }

            set
            {
                _mValorDescForma = value;
            }
        }

        /// <summary>
        /// Keeps no local state: it reads and writes the operation discount held in the shared
        /// configuration.
        /// </summary>
        public double PercOper
        {
            get
            {
                return _manager.Config.DescOperacao;
            }

            set
            {
                _manager.Config.DescOperacao = value;
            }
        }

        public double ValorDescOper
        {
            get
            {
                return _mValorDescOper;
            }

            set
            {
                _mValorDescOper = value;
            }
        }

        public double QtdeTroca { get { return _mQtdeTroca; } set { _mQtdeTroca = value; } }
        public double ValorTroca { get { return Math.Round(_mValorTroca, 2); } set { _mValorTroca = value; } }
        /// <summary>
        /// Net value, computed on each read as sales minus exchanges minus the operation discount
        /// plus the surcharge, rounded to 2 places; e.g. 100 − 10 − 5 + 2 gives 87. The form
        /// discount is not subtracted here.
        /// </summary>
        public double ValorTotLiq { get { return Math.Round((ValorTotal - ValorTroca - ValorDescOper + ValorAcresOper), 2); } }
        /// <summary>
        /// Write-only; passes the HTTP context on to the manager.
        /// </summary>
        public HttpContext Context { set { _manager.Context = value; } }

        /// <summary>
        /// Like ValorDescForma, this reads 0 when sales minus exchanges is not positive.
        /// </summary>
        public double ValorAcresOper
        {
            get
            {
                if ((ValorTotal - ValorTroca) <= 0)
                    return 0;
                else
                    return _mValorAcresOper;
            }

            set
            {
                // Also records the surcharge in the shared config as a percentage of sales minus
                // exchanges, rounded to 8 places; e.g. 10 on a net of 200 stores 5. A zero net
                // divides by 1 instead, so the stored figure is then 100 times the value.
                _manager.Config.AcresOperacao = Math.Round((value / ((ValorTotal - ValorTroca) == 0 ? 1 : (ValorTotal - ValorTroca)) * 100), 8);
                _mValorAcresOper = value;
            }
        }
    }
}
