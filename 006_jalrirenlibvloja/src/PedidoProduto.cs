/*
 * Loads a product's details into this object by barcode, by product and color, or by product,
 * color and size, then fills in its sale price and replacement cost. Each GetProdBipado overload
 * first rejects inactive products, builds a SELECT that returns the same set of columns, and
 * passes it to GetProd. GetProd copies the first result into the properties. Only when a size is
 * known does it call GetPrecoProd and then GetCustoProd, which rely on the size, flags and pointer
 * string that GetProd has just set. All SQL runs through the shared Manager, and errors are
 * rethrown as DataAccessLayerException carrying only the message.
 */
using System;
using System.Data.Common;
using System.Linq;
using jalriren.data;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    [Serializable]
    public class PedidoProduto : IPedidoProduto
    {
        /// <summary>
        /// Marked NonSerialized, so the manager is not part of the serialized state. A deserialized
        /// instance has a null _manager, and every query method would fail on it.
        /// </summary>
        [NonSerialized]
        private Manager _manager;

        private string _mBarra;
        private string _mProduto;
        private string _mCorProduto;
        private string _mTamProduto;
        private string _mGrdProduto;
        private string _mGradeProduto;
        private double _mPrecoProduto;
        private double _mCustoProduto;
        private double _mDescPrecoItem;
        /// <summary>
        /// Backs Ponteiro: a string with one character per size position. The character at index
        /// (size number − 1) is appended to "Preco" or "Custo_Reposicao" to choose the column to
        /// read.
        /// </summary>
        private string _mPonteiro;
        private bool _mVariaTam;
        private bool _mValeProduto;
        private bool _mVariaCor;
        private bool _mVariaCustoTam;
        private bool _mVariaCustoCor;
        private string _mDescProd;
        private string _mDescCorProd;
        private bool _mInativo;
        private string _mNumeroCartao;

        #region "Construtores e Destrutores dos objetos"
        /// <summary>
        /// The parameterless constructor creates its own Manager, so the instance does not share a
        /// connection or config with other objects.
        /// </summary>
        public PedidoProduto() : this(new Manager()) { }
        public PedidoProduto(Manager pManager)
        {
            _manager = pManager;
            // Starting from ClearItem makes the string properties empty rather than null. The
            // empty-string comparisons in GetProdBipado() and GetProd depend on that.
            ClearItem();

        }

        #endregion

        #region "Funcoes e Subs"

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null input returns null, and concatenating null adds nothing
        /// to the SQL.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Resets the lookup fields to empty, zero or false. CustoProduto, DescPrecoItem,
        /// VariaCustoCor, VariaCustoTam, ValeProduto, NumeroCartao and the three auto-properties
        /// keep their current values.
        /// </summary>
        public void ClearItem()
        {
            Barra = string.Empty;
            Produto = string.Empty;
            CorProduto = string.Empty;
            GrdProduto = string.Empty;
            TamProduto = string.Empty;
            GradeProduto = string.Empty;
            PrecoProduto = 0;
            Ponteiro = string.Empty;
            VariaTam = false;
            VariaCor = false;
            Inativo = false;
            DescProd = string.Empty;
            DescCorProd = string.Empty;
        }

        /// <summary>
        /// Picks the most specific overload the filled properties allow: product, color and size;
        /// then product and color; then product alone. It returns false without querying when
        /// Produto is empty. Barra is not consulted here.
        /// </summary>
        public bool GetProdBipado()
        {
            if (Produto != string.Empty && (CorProduto != string.Empty && TamProduto != string.Empty))
                return GetProdBipado(Produto, CorProduto, TamProduto);
            else if (Produto != string.Empty && (CorProduto != string.Empty))
                return GetProdBipado(Produto, CorProduto);
            else if ((Produto != string.Empty))
                return GetProdBipado(Produto);
            else return false;
        }

        /// <summary>
        /// Reads the inativo column of the product through SqlQueryUniq and converts it with
        /// Convert.ToBoolean. The conversion only succeeds when the returned text is a boolean
        /// string such as "True" or "False".
        /// </summary>
        public bool VerificaInatividadeProduto(string produto)
        {
            // A null product is treated as active and no query is run.
            if (produto == null) return false;
            return Convert.ToBoolean(_manager.SqlQueryUniq("select inativo from produtos where produto = '" + EscapeSql(produto) + "'"));
        }

        /// <summary>
        /// Barcode lookup: joins the barcode row to its product and color so that one row supplies
        /// every column GetProd reads.
        /// </summary>
        public bool GetProdBipado(string pBarra)
        {
            string sql;

            sql = "Select PB.Codigo_barra, PB.Produto, PB.Cor_produto, PB.Tamanho, PB.Grade, P.Grade as GradeDesc, P.Desc_produto, PC.Desc_cor_produto, P.Varia_preco_cor, Varia_preco_tam, P.Varia_custo_cor,  Varia_custo_tam, Ponteiro_preco_tam, P.Inativo from produtos_barra PB join Produtos P on P.Produto = PB.Produto join Produto_cores PC on Pc.produto = PB.Produto and Pc.Cor_produto = PB.Cor_produto Where PB.Codigo_barra= '" + EscapeSql(pBarra) + "'";

            try
            {
                // Resolves the barcode to its product first. An unknown barcode gives a null
                // product, which VerificaInatividadeProduto treats as active, so execution
                // continues and GetProd returns false.
                if (VerificaInatividadeProduto(_manager.SqlQueryUniq("select top 1 produto from produtos_barra where codigo_barra = '" + EscapeSql(pBarra) + "'")))
                {
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }

                return GetProd(sql);
            }

            catch (Exception ex)
            {
                // The catch also wraps the inactivity exception thrown above. The caller receives
                // a new DataAccessLayerException with the same message, and the inner exception
                // and stack trace are lost.
                throw new DataAccessLayerException(ex.Message);
            }


        }

        /// <summary>
        /// Lookup by product and color. Barcode, size and grade come back as empty strings, so
        /// GetProd leaves TamProduto empty and skips the price and cost lookups.
        /// </summary>
        public bool GetProdBipado(string pProd, string pCor)
        {
            string sql;

            // With a null color the color filter is dropped, and any matching color row of the
            // product may be loaded.
            sql = "Select '' as Codigo_barra, P.Produto, Pc.Cor_produto, '' as Tamanho, '' as Grade, P.Grade as GradeDesc, P.Desc_produto, PC.Desc_cor_produto, P.Varia_preco_cor, Varia_preco_tam, P.Varia_custo_cor,  Varia_custo_tam, Ponteiro_preco_tam, P.Inativo From Produtos P join Produto_cores PC on Pc.produto = P.Produto Where P.produto= '" + EscapeSql(pProd) + "'" + (pCor == null ? "" : " and Pc.Cor_produto = '" + EscapeSql(pCor) + "'");
            try
            {
                if (VerificaInatividadeProduto(pProd))
                {
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }

                return GetProd(sql);
            }

            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Lookup by product, color and size. The size is returned as a literal, and the grade
        /// comes from the Produtos_tamanhos column named after the size.
        /// </summary>
        public bool GetProdBipado(string pProd, string pCor, string pTam)
        {

            string sql;
            // Keeps only letters and digits of the trimmed size to form the column name; for
            // example, " 3 " becomes "3", giving PT.Tamanho_3. A null pTam throws here, before the
            // try block.
            string colunaTamanho = new string(pTam.Trim().Where(char.IsLetterOrDigit).ToArray());
            // The barcode table is left-joined, so a product, color and size with no barcode still
            // returns a row, with Codigo_barra set to '' by Isnull.
            sql = "Select Isnull(Pb.codigo_barra, '') as Codigo_barra, P.Produto, Pc.Cor_produto, '" + EscapeSql(pTam) + "'  as Tamanho, PT.Tamanho_" + colunaTamanho + " as Grade, P.Grade as GradeDesc, P.Desc_produto, PC.Desc_cor_produto, P.Varia_preco_cor, Varia_preco_tam, P.Varia_custo_cor,  Varia_custo_tam, Ponteiro_preco_tam, p.Inativo From Produtos P join Produto_cores PC on Pc.produto = P.Produto Join Produtos_tamanhos PT on P.Grade = Pt.Grade left Join Produtos_barra PB on P.Produto = Pb.Produto and Pc.Cor_produto = Pb.Cor_produto and pb.tamanho = '" + EscapeSql(pTam) + "'Where P.produto= '" + EscapeSql(pProd) + "' and Pc.Cor_produto = '" + EscapeSql(pCor) + "'";
            try
            {
                if (VerificaInatividadeProduto(pProd))
                {
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }

                return GetProd(sql);
            }

            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the given query and copies its columns into the properties. It returns true when at
        /// least one row comes back.
        /// </summary>
        public bool GetProd(string pQuery)
        {
            string sql;
            sql = pQuery;

            try
            {
                Data.TableControl collTmp = _manager.SqlQuery(sql);

                // Every query passed in selects the same column aliases. A new caller must return
                // Produto, Cor_produto, Tamanho, Grade, GradeDesc, Desc_produto, Desc_cor_produto,
                // the four variation flags, Ponteiro_preco_tam, Codigo_barra and Inativo.
                if (collTmp.RecCount > 0)
                {
                    Produto = collTmp.GetColumn("Produto").Trim();
                    CorProduto = collTmp.GetColumn("Cor_produto").Trim();
                    TamProduto = collTmp.GetColumn("Tamanho").Trim();
                    GrdProduto = collTmp.GetColumn("Grade").Trim();
                    GradeProduto = collTmp.GetColumn("GradeDesc").Trim();
                    DescProd = collTmp.GetColumn("Desc_produto").Trim();
                    DescCorProd = collTmp.GetColumn("Desc_cor_produto").Trim();
                    VariaCor = Convert.ToBoolean(collTmp.GetColumn("Varia_preco_cor"));
                    VariaTam = Convert.ToBoolean(collTmp.GetColumn("Varia_preco_tam"));
                    VariaCustoCor = Convert.ToBoolean(collTmp.GetColumn("Varia_Custo_Cor"));
                    VariaCustoTam = Convert.ToBoolean(collTmp.GetColumn("Varia_Custo_Tam"));
                    Ponteiro = collTmp.GetColumn("Ponteiro_preco_tam").Trim();
                    Barra = collTmp.GetColumn("Codigo_Barra").Trim();
                    Inativo = Convert.ToBoolean(collTmp.GetColumn("Inativo").Trim());

                    // Price and cost are only looked up with a size, because both may convert
                    // TamProduto to a number to index Ponteiro. The product and color lookups
                    // therefore leave PrecoProduto unchanged and CustoProduto unset.
                    if (TamProduto != string.Empty)
                    {
                        GetPrecoProd();
                        GetCustoProd();
                    }
                    return true;
                }

                // With no rows the item is cleared, so stale data from an earlier lookup does not
                // remain.
                ClearItem();
                return false;
            }

            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when SqlQueryUniq returns a non-null value for the product, meaning a
        /// Produtos row exists.
        /// </summary>
        public bool ValidProduto(string pProduto)
        {
            string sql;

            sql = "Select 1 From Produtos P Where P.Produto = '" + EscapeSql(pProduto) + "'";

            return _manager.SqlQueryUniq(sql) != null;
        }

        /// <summary>
        /// Rotina que busca o preco do produto quando ele é bipado no caixa
        /// Essa rotina já considera os preços de promoção parametrizados no sistema.
        /// </summary>
        public void GetPrecoProd()
        {
            // Uses the price table code from the manager's configuration.
            GetPrecoProd(this._manager.Config.TabPreco.Codigo);

            return;
        }

        /// <summary>
        /// Rotina que busca o preco do produto quando ele é bipado no caixa
        /// Essa rotina já considera os preços de promoção parametrizados no sistema.
        /// </summary>
        public void GetPrecoProd(string tabPreco)
        {
            // Fills PrecoProduto and DescPrecoItem from the given price table. Produto,
            // CorProduto, TamProduto, Ponteiro, VariaTam and VariaCor must already be set by
            // GetProd.
            string sql = string.Empty;
            string campoPreco = string.Empty;
            string codigoTabPreco = tabPreco;

            // In net-price mode the column is chosen by size variation, then color variation, then
            // the default. For example, with VariaTam true, TamProduto "3" and Ponteiro "1123",
            // index 2 is "2", giving Preco2. A non-numeric size makes Convert.ToInt16 throw.
            if (_manager.Config.UtilizaPrecoLiquido)
            {
                if (VariaTam)
                    campoPreco += "Preco" + Ponteiro.Substring(Convert.ToInt16(TamProduto) - 1, 1);
                else if (VariaCor)
                    campoPreco += "Preco1";
                else
                    campoPreco += "Preco_Liquido1";

                // A promotion counts as active when the current date is within inicio_promocao and
                // Fim_promocao; a null bound is treated as open.
                sql +=
                 "Select " +
                 "case When (Getdate() >= inicio_promocao or inicio_promocao is null) and (GetDate() <= Fim_promocao or Fim_promocao is null) " +
                        "then " + campoPreco + "  " +
                        "else " + campoPreco + " end as Preco_Liquido1, " +
                 " case When (Getdate() >= inicio_promocao or inicio_promocao is null) and (GetDate() <= Fim_promocao or Fim_promocao is null) " +
                        "then " + campoPreco + " * (isnull(promocao_desconto, 0) / 100) " +
                        "else 0 end as DescPreco " +
                 "";
            }
            else
            {
                // In gross-price mode only size variation changes the column; otherwise Preco1 is
                // used.
                if (VariaTam)
                    campoPreco += "Preco" + Ponteiro.Substring(Convert.ToInt16(TamProduto) - 1, 1);
                else
                    campoPreco += "Preco1";

                // The active promotion is applied in SQL. With Preco1 = 100 and promocao_desconto
                // = 10, the result is Preco1 = 100 × (1 − 10/100) = 90 and DescPreco = 100 ×
                // 10/100 = 10. Outside the window the result is 100 and 0.
                sql +=
                 "Select " +
                 "case When (Getdate() >= inicio_promocao or inicio_promocao is null) and (GetDate() <= Fim_promocao or Fim_promocao is null) " +
                        "then " + campoPreco + " * (1 - ( isnull(promocao_desconto, 0)/ 100)) " +
                        "else " + campoPreco + " end as Preco1, " +
                 " case When (Getdate() >= inicio_promocao or inicio_promocao is null) and (GetDate() <= Fim_promocao or Fim_promocao is null) " +
                        "then " + campoPreco + " * (isnull(promocao_desconto, 0) / 100) " +
                        "else 0 end as DescPreco " +
                 "";
            }

            // Per-branch pricing reads produtos_preco_filial, filtered by product, color, table
            // and the configured store name.
            if (_manager.Config.UtilizaPrecoPorFilial)
            {
                sql += " From produtos_preco_filial " +
                         "Where produto = '" + EscapeSql(Produto) + "' " +
                         "and  Cor_produto = '" + EscapeSql(CorProduto) + "' " +
                         "and Codigo_tab_preco = '" + EscapeSql(codigoTabPreco) + "' " +
                         "and cor_produto = '" + EscapeSql(CorProduto) + "' " +
                         "and filial = '" + EscapeSql(_manager.Config.NomeLoja) + "'";
            }
            else
            {
                // Without per-branch pricing, color-varying products read produtos_preco_cor and
                // all others read produtos_precos. Exactly one FROM clause is appended.
                if (VariaCor)
                    sql += " From produtos_preco_cor Where produto = '" + EscapeSql(Produto) + "' and  Cor_produto = '" + EscapeSql(CorProduto) + "' and Codigo_tab_preco = '" + EscapeSql(codigoTabPreco) + "'";

                if (!VariaCor)
                    sql += " From produtos_precos Where produto = '" + EscapeSql(Produto) + "' and Codigo_tab_preco = '" + EscapeSql(codigoTabPreco) + "'";
            }

            try
            {
                Data.TableControl collTmp = _manager.SqlQuery(sql);

                // When the query returns rows, the first is read with GetColumn.
                if (collTmp.HasRows)
                {
                    if (_manager.Config.UtilizaPrecoLiquido)
                    {
                        // Only in per-branch mode is an empty value replaced by "0" before
                        // conversion.
                        PrecoProduto = _manager.Config.UtilizaPrecoPorFilial
                                           ? Convert.ToDouble(string.IsNullOrEmpty(collTmp.GetColumn("Preco_Liquido1")) ? "0" : collTmp.GetColumn("Preco_Liquido1"))
                                           : Convert.ToDouble(collTmp.GetColumn("Preco_Liquido1"));

                        // In net-price mode DescPrecoItem is set to 0, and the DescPreco column
                        // from the query is not read.
                        DescPrecoItem = 0d;
                    }
                    else
                    {
                        PrecoProduto = _manager.Config.UtilizaPrecoPorFilial
                                         ? Convert.ToDouble(string.IsNullOrEmpty(collTmp.GetColumn("Preco1")) ? "0" : collTmp.GetColumn("Preco1"))
                                         : Convert.ToDouble(collTmp.GetColumn("Preco1"));

                        // An empty DescPreco becomes 0.
                        DescPrecoItem = Convert.ToDouble(string.IsNullOrEmpty(collTmp.GetColumn("DescPreco")) ? "0" : collTmp.GetColumn("DescPreco"));
                    }
                }
                else
                {
                    // A product with no price row in the table gets price 0 and discount 0,
                    // without an error.
                    PrecoProduto = 0;
                    DescPrecoItem = 0;
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Fills CustoProduto with the replacement cost, using the same size-to-column scheme as
        /// the price lookup but driven by the cost-variation flags.
        /// </summary>
        public void GetCustoProd()
        {
            string codigoTabPreco = _manager.Config.TabPreco.Codigo;
            string sql = "";
            string campoPreco = "";

            // With VariaCustoTam true, TamProduto "2" and Ponteiro "1123", index 1 is "1", so
            // Custo_Reposicao1 is read.
            if (VariaCustoTam)
                campoPreco += "Custo_Reposicao" + Ponteiro.Substring(Convert.ToInt16(TamProduto) - 1, 1);
            else
                campoPreco += "Custo_Reposicao1";

            sql += "Select " + campoPreco + " ";

            // Color-varying cost comes from produto_cores for the current color; otherwise it
            // comes from produtos. The two conditions are exclusive, so one FROM clause is added.
            if (VariaCustoCor)
                sql += " From produto_cores Where produto = '" + EscapeSql(Produto) + "' and  Cor_produto = '" + EscapeSql(CorProduto) + "'";
            if (!VariaCustoCor)
                sql += " From produtos Where produto = '" + EscapeSql(Produto) + "'";

            try
            {
                Data.TableControl collTmp = _manager.SqlQuery(sql);

                if (collTmp.HasRows)
                {
                    // The result column is read by the same name used in the SELECT. An empty
                    // value or no row gives cost 0.
                    if (collTmp.GetColumn(campoPreco) == "")
                        CustoProduto = 0;
                    else
                        CustoProduto = Convert.ToDouble(collTmp.GetColumn(campoPreco));
                }
                else
                    CustoProduto = 0;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }

        }

        #endregion

        #region "Propriedades"

        public string CorProduto
        {
            get { return _mCorProduto; }
            set { _mCorProduto = value; }
        }

        public bool VariaCor
        {
            get { return _mVariaCor; }
            set { _mVariaCor = value; }
        }

        public bool VariaTam
        {
            get { return _mVariaTam; }
            set { _mVariaTam = value; }
        }

        public bool ValeProduto
        {
            get { return _mValeProduto; }
            set { _mValeProduto = value; }
        }

        public bool VariaCustoCor
        {
            get { return _mVariaCustoCor; }
            set { _mVariaCustoCor = value; }
        }

        public bool VariaCustoTam
        {
            get { return _mVariaCustoTam; }
            set { _mVariaCustoTam = value; }
        }

        public string DescProd
        {
            get { return _mDescProd; }
            set { _mDescProd = value; }
        }

        public double PrecoProduto
        {
            get { return _mPrecoProduto; }
            set { _mPrecoProduto = value; }
        }

        public double CustoProduto
        {
            get { return _mCustoProduto; }
            set { _mCustoProduto = value; }
        }

        public double DescPrecoItem
        {
            get { return _mDescPrecoItem; }
            set { _mDescPrecoItem = value; }
        }

        public string Produto
        {
            get { return _mProduto; }
            set { _mProduto = value; }
        }

        public bool Inativo
        {
            get { return _mInativo; }
            set { _mInativo = value; }
        }

        public string GradeProduto
        {
            get { return _mGradeProduto; }
            set { _mGradeProduto = value; }
        }

        public string GrdProduto
        {
            get { return _mGrdProduto; }
            set { _mGrdProduto = value; }
        }

        public string DescCorProd
        {
            get { return _mDescCorProd; }
            set { _mDescCorProd = value; }
        }

        public string Ponteiro
        {
            get { return _mPonteiro; }
            set { _mPonteiro = value; }
        }

        public string TamProduto
        {
            get { return _mTamProduto; }
            set { _mTamProduto = value; }

        }

        public string Barra
        {
            get { return _mBarra; }
            set { _mBarra = value; }
        }

        public string NumeroCartao
        {
            get { return _mNumeroCartao; }
            set { _mNumeroCartao = value; }
        }

        public string REFNFE { get; set; }

        public string TicketTrocaOrigem { get; set; }

        public string FilialTrocaOrigem { get; set; }
        #endregion
    }
}
