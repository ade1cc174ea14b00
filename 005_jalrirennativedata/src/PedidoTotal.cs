/*
 * Computes running totals for an open retail order and derives discount and surcharge values from
 * them. SetTotPed and SetTotPedTEF run the same aggregate query over the order's non-cancelled
 * items, store quantity and value for regular items and returned items, then read the order's
 * surcharge and the payment discount percentage. Several setters have side effects: ValorAcresOper
 * writes a surcharge percentage into the shared Manager config, and PercForma computes
 * ValorDescForma. The totals must be stored before these setters run, because both setters read
 * them.
 */
using System;
using System.Linq;
using jalriren.data;

namespace jalriren.nativedata
{
    public class PedidoTotal : IPedidoTotal
    {
        public PedidoTotal() : this(new Manager())
        {
        }

        /// <summary>
        /// Backing fields start at zero, so the derived properties read zero until one of the
        /// SetTot methods has loaded an order.
        /// </summary>
        double _mQtdeTotal = 0;
        double _mValorTotal = 0;
        double _mQtdeTroca = 0;
        double _mValorTroca = 0;
        double _mPercForma = 0;
        double _mValorDescForma = 0;
        double _mValorDescOper = 0;
        double _mValorAcresOper = 0;
        Manager _manager;


        public PedidoTotal(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so that the value can sit inside a quoted SQL string literal.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        /// <summary>
        /// Does nothing when no order is open. Any failure is rethrown as DataAccessLayerException,
        /// and only the original message is kept.
        /// </summary>
        public void SetTotPed()
        {
            if (!_manager.Pedido.OpenedPed) return;
            try
            {

                // Items flagged IndicaTroca = 1 are counted as returns through abs(Quantidade), so
                // they add positive amounts even when stored as negatives. Grouping by the order's
                // ValorAcrescimo brings the surcharge back with the sums.
                string sql = @"select
                        Qtde = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade else 0 end), 0), 
	                    QtdeTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) else 0 end), 0), 
	                    Total = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade * a.PrecoLiquido else 0 end), 0),
	                    TotalTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) * a.PrecoLiquido else 0 end), 0),
                        Acrescimo = b.ValorAcrescimo 
                        from [CItemPedidoVarejo] a (nolock)
						   left join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID 
                        where b.Codigo = '" + SqlText(_manager.Pedido.PedNumber) + @"'
                            and b.[Filial.CodigoLoja] = '" + SqlText(_manager.Config.CodLoja) + @"'
                            and a.IndicaCancelado = 0
                        group by  b.ValorAcrescimo";

                _manager.SqlExecute(sql);
                var dataTable = _manager.SqlQuery(sql);

                // The assignment order matters. ValorAcresOper's setter divides by ValorTotal -
                // ValorTroca, so both must be set first. For example, Total 100, TotalTroca 20 and
                // Acrescimo 8 store AcresOperacao = 8 / 80 * 100 = 10.
                if (dataTable.HasRows)
                {
                    
                    QtdeTotal = dataTable.GetColumn("Qtde").ToDouble();
                    QtdeTroca = dataTable.GetColumn("QtdeTroca").ToDouble();
                    ValorTotal = dataTable.GetColumn("Total").ToDouble();
                    ValorTroca = dataTable.GetColumn("TotalTroca").ToDouble();
                    ValorAcresOper = dataTable.GetColumn("Acrescimo").ToDouble();
                }
                else
                {
                    // When the order has no matching items, all totals are reset. ValorAcresOper =
                    // 0 then meets a zero divisor, which is replaced by 1, so AcresOperacao
                    // becomes 0.
                    QtdeTotal = 0;
                    QtdeTroca = 0;
                    ValorTotal = 0;
                    ValorTroca = 0;
                    ValorAcresOper = 0;
                }

                // Set last because the setter uses ValorTotLiq, which needs every total above.
                PercForma = _manager.Payment.DiscountPgto;

            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Runs the same query and assignments as SetTotPed, keyed on the order number held by the
        /// Manager.
        /// </summary>
        public void SetTotPedTEF(string pedido)
        {
            if (!_manager.Pedido.OpenedPed) return;
            try
            {

                string sql = @"select
                        Qtde = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade else 0 end), 0), 
	                    QtdeTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) else 0 end), 0), 
	                    Total = coalesce(sum(case when a.IndicaTroca = 0 then a.Quantidade * a.PrecoLiquido else 0 end), 0),
	                    TotalTroca = coalesce(sum(case when a.IndicaTroca = 1 then abs(a.Quantidade) * a.PrecoLiquido else 0 end), 0),
                        Acrescimo = b.ValorAcrescimo 
                        from [CItemPedidoVarejo] a (nolock)
						   left join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID 
                        where b.Codigo = '" + SqlText(_manager.Pedido.PedNumber) + @"'
                            and b.[Filial.CodigoLoja] = '" + SqlText(_manager.Config.CodLoja) + @"'
                            and a.IndicaCancelado = 0
                        group by  b.ValorAcrescimo";

                _manager.SqlExecute(sql);
                var dataTable = _manager.SqlQuery(sql);

                if (dataTable.HasRows)
                {

                    QtdeTotal = dataTable.GetColumn("Qtde").ToDouble();
                    QtdeTroca = dataTable.GetColumn("QtdeTroca").ToDouble();
                    ValorTotal = dataTable.GetColumn("Total").ToDouble();
                    ValorTroca = dataTable.GetColumn("TotalTroca").ToDouble();
                    ValorAcresOper = dataTable.GetColumn("Acrescimo").ToDouble();
                }
                else
                {
                    QtdeTotal = 0;
                    QtdeTroca = 0;
                    ValorTotal = 0;
                    ValorTroca = 0;
                    ValorAcresOper = 0;
                }

                PercForma = _manager.Payment.DiscountPgto;

            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        public double QtdeTotal
        {
            get { return _mQtdeTotal; }
            set
            {
                _mQtdeTotal = value;
            }
        }

        public double ValorTotal
        {
            get { return _mValorTotal; }
            set
            {
                _mValorTotal = value;
            }
        }

        /// <summary>
        /// Setting the percentage also computes the discount from the current net total. For
        /// example, ValorTotLiq 88 and value 5 give ValorDescForma = round(88 * 5 / 100, 2) = 4.4.
        /// </summary>
        public double PercForma
        {
            get { return _mPercForma; }
            set
            {
                ValorDescForma = Math.Round(ValorTotLiq * value / 100, 2);
                _mPercForma = Math.Round(value, 2);
            }
        }

        public double ValorDescForma
        {
            // Reads as 0 whenever regular items minus returns is zero or negative, whatever value
            // is stored.
            get { return (ValorTotal - ValorTroca) <= 0 ? 0 : _mValorDescForma; }
            set
            {
                _mValorDescForma = value;
            }
        }

        /// <summary>
        /// Has no field of its own; it reads and writes the operation discount in the Manager's
        /// shared config.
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
            get { return _mValorDescOper; }
            set { _mValorDescOper = value; }
        }

        public double QtdeTroca
        {
            get { return _mQtdeTroca; }
            set
            {
                _mQtdeTroca = value;
            }
        }

        public double ValorTroca
        {
            // Rounded to two decimals on read; the raw value is stored unrounded.
            get { return Math.Round(_mValorTroca, 2); }
            set
            {
                _mValorTroca = value;
            }
        }

        public double ValorTotLiq
        {
            // Net total = items - returns - operation discount + surcharge. For example, 100 - (20
            // + 0 - 8) = 88.
            get { return Math.Round(ValorTotal - (ValorTroca + ValorDescOper - ValorAcresOper), 2); }
        }

        public System.Web.HttpContext Context
        {
            set { _manager.Context = value; }
        }

        public double ValorAcresOper
        {
            // Reads as 0 when regular items minus returns is zero or negative, like
            // ValorDescForma.
            get { return (ValorTotal - ValorTroca) <= 0 ? 0 : _mValorAcresOper; }
            set
            {
                // Stores the surcharge as a percentage of items minus returns, rounded to 8
                // decimals. A zero base is replaced by 1 to avoid dividing by zero.
                _manager.Config.AcresOperacao = Math.Round((value / (ValorTotal - ValorTroca == 0 ? 1 : ValorTotal - ValorTroca)) * 100 , 8);
                _mValorAcresOper = value;
            }
        }
    }
}
