/*
 * Looks up a product item by barcode, or by product, color and size codes, through the manager's
 * SQL queries, and fills this object's public properties with the item's codes, descriptions,
 * variation flags, price and cost. Each lookup overload first rejects inactive products, then
 * builds one select over CCodigoBarra and hands it to GetProd, which copies the result into the
 * properties, or resets them with ClearItem when nothing matches. When a size is known, GetProd
 * goes on to GetPrecoProd and GetCustoProd, which read Produto, CorProduto, TamProduto, Ponteiro
 * and the cost flags that GetProd has just set, so they must run after it. Failures surface as
 * DataAccessLayerException carrying only the original message.
 */
namespace jalriren.nativedata
{
    using System;
    using System.Linq;
    using jalriren.data;    

    [Serializable]
    public class PedidoProduto : IPedidoProduto
    {
        /// <summary>
        /// Runs every query in this class; it is not serialized, so a deserialized copy holds null
        /// here while every query method dereferences it.
        /// </summary>
        [NonSerialized]
        private jalriren.nativedata.Manager _manager;

        /// <summary>
        /// Uses a fresh Manager when the caller supplies none.
        /// </summary>
        public PedidoProduto() : this(new Manager())
        {

        }

        public PedidoProduto(Manager pManager)
        {
            _manager = pManager;
            
            // Replaces the null defaults of the backing fields with empty strings, which
            // GetProdBipado() compares against string.Empty to choose a lookup.
            ClearItem();
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null and interpolates as an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Resets the item fields to empty or zero; CustoProduto, DescPrecoItem, VariaCustoCor,
        /// VariaCustoTam and ValeProduto keep their current values.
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

        public bool GetProdBipado()
        {
            // Picks the most specific lookup the current fields allow: product+color+size, then
            // product+color; with only Produto set, the one-argument overload treats Produto as a
            // barcode. With no Produto it returns false and queries nothing.
            if(Produto != string.Empty && CorProduto != string.Empty && TamProduto != string.Empty)
                return GetProdBipado(Produto, CorProduto, TamProduto);
            else if(Produto != string.Empty && CorProduto != string.Empty)
                return GetProdBipado(Produto, CorProduto);
            else if(Produto != string.Empty)
                return GetProdBipado(Produto);
            
            return false;
        }

        /// <summary>
        /// Returns true when the product's Ativo column converts to false; a null code returns
        /// false, so the caller goes on to the lookup.
        /// </summary>
        public bool VerificaInatividadeProduto(string produto)
        {
            if (produto == null) return false;

            string query = 
                $@"select 
	                    [Ativo]
                        from [CProduto] a (nolock)
                        where a.[Codigo] = '{EscapeSql(produto)}'";

            return !_manager.SqlQueryUniq(query).ToBoolean();
        }

        public bool GetProdBipado(string pBarra)
        { 
            try
            {
                // Resolves the barcode to its product code first and checks that product; if the
                // barcode is unknown and the lookup yields null, the check passes and the main
                // query simply finds no row.
                if(VerificaInatividadeProduto(_manager.SqlQueryUniq($@"select 
	                        a.[SKU.Produto.Codigo]
                            from [CCodigoBarra] a (nolock)
                                where a.[Codigo] = '{EscapeSql(pBarra)}'")))
                {
                    // Thrown inside the try, so the catch below rewraps it in a new
                    // DataAccessLayerException with the same message.
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }

                // The variation columns unpack one code into two flags: 1 means by color, 2 by
                // size, 3 both; e.g. VariacaoPreco 3 gives VARIA_PRECO_COR 1 and VARIA_PRECO_TAM
                // 1. TAMANHO converts the position code to int, so a code of 05 comes back as 5.
                string query =
                    $@"select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from[CCodigoBarra] a (nolock)
                            where a.[Codigo] = '{EscapeSql(pBarra)}'";
                
                // GetProd fills the properties and returns whether any row matched.
                return GetProd(query);
            }
            catch (Exception e)
            {
                // Only the message survives; the original exception type and stack are not kept.
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Matches every barcode of the product in the given color, across all sizes.
        /// </summary>
        public bool GetProdBipado(string pProd, string pCor)
        {
            try
            {
                if(VerificaInatividadeProduto(pProd))
                {
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }

                string query =
                    $@"select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from [CCodigoBarra] a (nolock)
                            where a.[SKU.Produto.Codigo] = '{EscapeSql(pProd)}'
                                and a.[SKU.Variante.Codigo] = '{EscapeSql(pCor)}'
                            ";
                
                return GetProd(query);
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        public bool GetProdBipado(string pProd, string pCor, string pTam)
        {
            try
            {
                if(VerificaInatividadeProduto(pProd))
                {
                    throw new DataAccessLayerException("O produto está inativo e/ou cancelado");
                }
                // Narrows the match to one size; pTam is compared as text against the stored
                // position code.
                string query =
                    $@"select 
	                        [ID] = a.ID,	
	                        [CODIGO_BARRA] = a.[Codigo], 
	                        [PRODUTO_ID] = a.[SKU.Produto.ID],
	                        [PRODUTO] = a.[SKU.Produto.Codigo], 
	                        [DESC_PRODUTO] = a.[SKU.Produto.Nome], 
                            [VARIA_PRECO_COR] = case when a.[SKU.Produto.VariacaoPreco] in (1, 3) then 1 else 0 end,
                            [VARIA_PRECO_TAM] = case when a.[SKU.Produto.VariacaoPreco] in (2, 3) then 1 else 0 end,
                            [VARIA_CUSTO_COR] = case when a.[SKU.Produto.VariacaoCusto] in (1, 3) then 1 else 0 end,
                            [VARIA_CUSTO_TAM] = case when a.[SKU.Produto.VariacaoCusto] in (2, 3) then 1 else 0 end,
                            [PONTEIRO_PRECO_TAM] = a.[SKU.Produto.MapaPrecoPosicao],
	                        [COR_PRODUTO_ID] = a.[SKU.Variante.ID],
	                        [COR_PRODUTO] = a.[SKU.Variante.Codigo], 
	                        [DESC_COR_PRODUTO] = a.[SKU.Variante.Nome], 
	                        [POSICAO_ID] = a.[SKU.Posicao.ID],
	                        [GRADE] = a.[SKU.Posicao.Codigo], 
                            [DESC_GRADE] = a.[SKU.Posicao.Nome],
	                        [TAMANHO] = convert(int, a.[SKU.Posicao.Codigo]), 
	                        [INATIVO] = ~a.Ativo
                            from [CCodigoBarra] a (nolock)
                            where a.[SKU.Produto.Codigo] = '{EscapeSql(pProd)}'
                                and a.[SKU.Variante.Codigo] = '{EscapeSql(pCor)}'
                                and a.[SKU.Posicao.Codigo] = '{EscapeSql(pTam)}'
                            ";
                
                return GetProd(query);
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Runs the query and maps its columns onto the properties; any select with the same
        /// aliases can be passed in.
        /// </summary>
        public bool GetProd(string pQuery)
        {
            try
            {
                var tbl = _manager.SqlQuery(pQuery);

                // A match overwrites every lookup field; no match clears them so stale data from a
                // previous item is not left behind.
                if (tbl.RecCount > 0)
                {
                    Produto = tbl.GetColumn(@"Produto")?.TrimEnd();
                    CorProduto = tbl.GetColumn(@"Cor_produto")?.TrimEnd();
                    // Holds the integer-converted size, used later as a 1-based index into the
                    // price and cost position maps.
                    TamProduto = tbl.GetColumn(@"Tamanho")?.TrimEnd();
                    GrdProduto = tbl.GetColumn(@"Grade")?.TrimEnd();
                    GradeProduto = tbl.GetColumn(@"Desc_Grade")?.TrimEnd();
                    DescProd = tbl.GetColumn(@"Desc_produto")?.TrimEnd();
                    DescCorProd = tbl.GetColumn(@"Desc_cor_produto")?.TrimEnd();
                    string tempVariaCor = tbl.GetColumn(@"Varia_preco_cor");
                    // A missing column counts as false rather than being converted.
                    VariaCor = tempVariaCor == null ? false : tempVariaCor.ToBoolean();
                    string tempVariaTam = tbl.GetColumn(@"Varia_preco_tam");
                    VariaTam = tempVariaTam == null ? false : tempVariaTam.ToBoolean();
                    string tempVariaCustoCor = tbl.GetColumn(@"Varia_Custo_Cor");
                    VariaCustoCor = tempVariaCustoCor == null ? false : tempVariaCustoCor.ToBoolean();
                    string tempVariaCustoTam = tbl.GetColumn(@"Varia_Custo_Tam");
                    VariaCustoTam = tempVariaCustoTam == null ? false : tempVariaCustoTam.ToBoolean();
                    Ponteiro = tbl.GetColumn(@"Ponteiro_preco_tam")?.TrimEnd();
                    Barra = tbl.GetColumn(@"Codigo_Barra")?.TrimEnd();
                    string tempInativo = tbl.GetColumn(@"Inativo");
                    Inativo = tempInativo == null ? false : tempInativo.ToBoolean();

                    // Price and cost depend on the size; without one they are not fetched and
                    // PrecoProduto and CustoProduto keep their values.
                    if (TamProduto != string.Empty)
                    {
                        //Informa o preço
                        GetPrecoProd();
                        GetCustoProd();
                    }

                    return true;
                }
                else
                {
                    // Clears before returning false so callers never see a half-filled item.
                    ClearItem();


                    return false;
                }
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// True when the product code exists in CProduto, judged by a non-null unique result.
        /// </summary>
        public bool ValidProduto(string pProduto)
        {
            string query =
                $@"select 
	                a.Codigo as Produto
                    from [CProduto] a
                    where a.Codigo = '{EscapeSql(pProduto)}'
                    ";

            return _manager.SqlQueryUniq(query) != null;
        }

        public void GetPrecoProd()
        {
            // Needs a configured price table; the code of that table selects the price rows.
            if (_manager.Config.TabPreco == null)
                throw new ApplicationException("Tabela de preços não pôde ser determinada.");

            GetPrecoProd(_manager.Config.TabPreco.Codigo);
        }

        /// <summary>
        /// Reads the product's price rows in the given table, one row possibly per color, and sets
        /// PrecoProduto and DescPrecoItem from the matching row.
        /// </summary>
        public void GetPrecoProd(string tabPreco)
        {
            try
            {
                string query =
                    $@"select 
	                    [PRECO1] = a.[Preco1],
	                    [PRECO2] = a.[Preco2],
	                    [PRECO3] = a.[Preco3],
	                    [PRECO4] = a.[Preco4],
                        [MAPA_POSICAO_PRECO] = a.[Produto.MapaPrecoPosicao],
                        [VARIACAO_PRECO] = a.[Produto.VariacaoPreco],
                        [VARIACAO_CUSTO] = a.[Produto.VariacaoCusto],
	                    [DESCONTO] = a.[Promocao.PercentualDesconto],
                        [COR_PRODUTO] = a.[Variante.Codigo]
                        from [CPrecoProduto] a (nolock)
                        where a.[Produto.Codigo] = '{EscapeSql(Produto)}'
                            and a.[TabelaPreco.Codigo] = '{EscapeSql(tabPreco)}'
                        ";

                var tbl = _manager.SqlQuery(query);

                // A product with no row in this table is an error rather than a zero price.
                if (tbl.HasRows.Equals(false))
                {
                    throw new ApplicationException("Produto cadastrado sem preço.");
                }

                // Converts every row up front so they can be searched by color below.
                var lista = 
                    from row in tbl.DataTable.Select().ToList()
                    select new
                    {
                        Preco1 = row["Preco1"].ToDecimal(0),
                        Preco2 = row["Preco2"].ToDecimal(0),
                        Preco3 = row["Preco3"].ToDecimal(0),
                        Preco4 = row["Preco4"].ToDecimal(0),
                        MapaPrecoPosicao = row["MAPA_POSICAO_PRECO"].ToString()?.TrimEnd(),
                        VariacaoPreco = row["VARIACAO_PRECO"].ToInt32(0),
                        VariacaoCusto = row["VARIACAO_CUSTO"].ToInt32(0),
                        Desconto = row["DESCONTO"].ToSingle(0),
                        CorProduto = row["COR_PRODUTO"].ToString()?.TrimEnd()
                    };

                var obj = lista.FirstOrDefault();

                // The first row's VariacaoPreco decides the rule; for 1 or 3 the row whose color
                // matches CorProduto, ignoring case, is used instead, and if none matches obj
                // becomes null and the price stays 0.
                if (obj.VariacaoPreco == 1 || obj.VariacaoPreco == 3)
                    obj = lista.FirstOrDefault(a => a.CorProduto.ToUpper() == this.CorProduto.ToUpper());

                // Reset first so a failed match leaves zero, not the previous item's price.
                PrecoProduto = 0;
                DescPrecoItem = 0;

                if (obj != null)
                {
                    // Defaults to the first price column when the price does not vary by size.
                    var tamPreco = "1";

                    DescPrecoItem = obj.Desconto;

                    // For size-varying prices, a 48-character map gives each size a digit naming
                    // its price column; e.g. TamProduto 5 reads the fifth character, and if it is
                    // 3 the price is Preco3.
                    if ((obj.VariacaoPreco == 2 || obj.VariacaoPreco == 3) && obj.MapaPrecoPosicao.Length == 48)
                        tamPreco = obj.MapaPrecoPosicao.Substring(TamProduto.ToInt32(0) - 1, 1);

                    // A map character other than 1 to 4 matches no case and leaves the price at 0.
                    switch (tamPreco)
                    {
                        case "1":
                            PrecoProduto = (double)obj.Preco1;
                            break;
                        case "2":
                            PrecoProduto = (double)obj.Preco2;
                            break;
                        case "3":
                            PrecoProduto = (double)obj.Preco3;
                            break;
                        case "4":
                            PrecoProduto = (double)obj.Preco4;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Reads the cost column chosen by the cost flags and stores it in CustoProduto, reading
        /// from the variant table when cost varies by color and from CProduto otherwise.
        /// </summary>
        public void GetCustoProd()
        {
            string vTabPreco = _manager.Config.TabPreco.Codigo;
            string vSql = "";
            string sField = "";

            // With cost varying by size, the digit at position TamProduto of Ponteiro names the
            // column; e.g. TamProduto 3 and Ponteiro starting 112 give custo2.
            if (VariaCustoTam)
                sField = sField + "custo" + Ponteiro.Substring(Convert.ToInt16(TamProduto) - 1, 1);
            else
                sField += "custo1";


            vSql = vSql + "Select " + sField + " ";

            // The two conditions are complementary, so exactly one FROM clause is appended.
            if (VariaCustoCor) vSql = vSql + " From cvariante Where [produto.codigo] = '" + EscapeSql(Produto) + "' and  codigo = '" + EscapeSql(CorProduto) + "'";
            if (!VariaCustoCor) vSql = vSql + " From CProduto Where codigo = '" + EscapeSql(Produto) + "'";

            try
            {
                var dtSet = _manager.SqlQuery(vSql);
                
                // No row or an empty value both give zero cost.
                if (dtSet.HasRows)
                    if (dtSet.GetColumn(sField) == "")
                        CustoProduto = 0;
                    else
                        CustoProduto = Convert.ToDouble(dtSet.GetColumn(sField));
                else
                    CustoProduto = 0;
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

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

        /// <summary>
        /// Zero until GetPrecoProd finds a matching price row and a map digit from 1 to 4.
        /// </summary>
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

        /// <summary>
        /// The promotion's discount percentage from the chosen price row, zero when no row matched.
        /// </summary>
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

        public bool ValeProduto
        {
            get { return _mValeProduto; }
            set { _mValeProduto = value; }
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
        
        /// <summary>
        /// The per-size map from PONTEIRO_PRECO_TAM; GetCustoProd reads the character at TamProduto
        /// minus one.
        /// </summary>
        public string Ponteiro
        {
            get { return _mPonteiro; }
            set { _mPonteiro = value; }
        }

        /// <summary>
        /// Set from TAMANHO, so it holds the integer form of the position code.
        /// </summary>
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

        /// <summary>
        /// Strings start null and most become empty once the constructor calls ClearItem.
        /// </summary>
        private string _mBarra = null;
        private string _mProduto = null;
        private string _mCorProduto = null;
        private string _mTamProduto = null;
        private string _mGrdProduto = null;
        private string _mGradeProduto = null;
        private double _mPrecoProduto = 0;
        private double _mCustoProduto = 0;
        private double _mDescPrecoItem = 0;
        private string _mPonteiro = null;
        private bool _mVariaTam = false;
        private bool _mVariaCor = false;
        private bool _mVariaCustoTam = false;
        private bool _mVariaCustoCor = false;
        private string _mDescProd = null;
        private string _mDescCorProd = null;
        private bool _mInativo = false;
        private bool _mValeProduto = false;
        private string _mNumeroCartao;
    }
}
