/*
 * Business rules for outgoing stock movements (saídas): branch transfers, returns to suppliers,
 * and the fiscal notes tied to them. A movement is started by PrepareNew and filled by
 * PrepareNewItem, PrepareNewItemByCodigoBarra, AddItemDevolucao or SaveNewSugestao. Calculate then
 * recomputes every quantity and value, and Save validates the movement, persists it, and reloads
 * it through Get. Each public operation gets its own data-layer object from Interface.CreateSaida,
 * so no state is kept between calls. The shared settings come from Config.Get. SetCancelada and
 * SetEncerrada always load the stored movement first, and SetCancelada settles its fiscal note
 * before it changes the movement.
 */
namespace jalriren.biz
{
    using jalriren.comm;
    using jalriren.data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using Newtonsoft.Json;

    /// <summary>
    /// Static facade over the data layer; callers work on jalriren.entities.Saida objects, which
    /// these methods change in place and usually also return.
    /// </summary>
    public static class Saida
    {
        public static object HttpContext { get; private set; }

        /// <summary>
        /// Returns null when the code does not exist; otherwise it fills both item lists from
        /// separate queries, so callers always see the stored items rather than whatever was in
        /// memory.
        /// </summary>
        public static jalriren.entities.Saida Get(string codigo)
        {
            var data = Interface.CreateSaida();

            var item = data.Get(codigo);

            if (item != null)
            {
                item.Itens = Saida.GetItens(codigo);
                item.ItensOrigem = Saida.GetItensOrigem(codigo);

                // The note loaded with the header only carries number and series; in native mode
                // it is swapped for the full NotaFiscal record, and that record's PDF path is
                // copied onto the movement.
                if (Config.IsNativo && (!string.IsNullOrWhiteSpace(item.NotaFiscal?.Numero)) && (!string.IsNullOrWhiteSpace(item.NotaFiscal?.Serie?.Codigo)))
                {
                    item.NotaFiscal = NotaFiscal.Get(item.NotaFiscal.Numero, item.NotaFiscal.Serie.Codigo);
                    item.PDFFile = item.NotaFiscal.PDFFile;
                }
            }

            return item;
        }

        /// <summary>
        /// Looks a movement up by its fiscal note number and series; used by SetCanceladaByNF to
        /// get from a note back to its movement.
        /// </summary>
        public static jalriren.entities.Saida GetByNF(string numero, string serie)
        {
            var dataVenda = Interface.CreateSaida();

            var item = dataVenda.GetByNF(numero, serie);

            return item;

        }

        public static List<jalriren.entities.Saida> GetAll()
        {
            var data = Interface.CreateSaida();

            var item = data.GetAll();

            return item;
        }

        /// <summary>
        /// Filtered, sorted page of movements; skip and take are passed straight to the data layer,
        /// which applies the paging.
        /// </summary>
        public static List<jalriren.entities.Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var data = Interface.CreateSaida();

            var item = data.GetAll(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);

            return item;
        }

        /// <summary>
        /// Takes the same filters as the paged GetAll but no sort or paging, so the two can be
        /// paired to show a total count next to one page.
        /// </summary>
        public static int Count(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var data = Interface.CreateSaida();

            var item = data.Count(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            return item;
        }

        public static List<jalriren.entities.Saida> GetAllPendente()
        {
            var data = Interface.CreateSaida();

            var item = data.GetAllPendente();

            return item;
        }

        public static List<jalriren.entities.ItemSaida> GetItens(string codigo)
        {
            var data = Interface.CreateSaida();

            var item = data.GetItens(codigo);

            return item;
        }

        public static List<jalriren.entities.ItemSaidaOrigem> GetItensOrigem(string codigo)
        {
            var data = Interface.CreateSaida();

            var item = data.GetItensOrigem(codigo);

            return item;
        }

        /// <summary>
        /// Builds an unsaved movement in Digitada status for the configured branch, dated today,
        /// with an empty code and zero totals.
        /// </summary>
        public static jalriren.entities.Saida PrepareNew()
        {
            var config = Config.Get();

            // Nested objects (destination branch, price table, note with series, species and NFE
            // data, supplier) are created empty so later code can read their Codigo or Nome
            // without first checking for null.
            var item = new jalriren.entities.Saida
            {
                Codigo = string.Empty,
                FatorPreco = decimal.Zero,
                IndicaCancelada = false,
                IndicaDevolucao = false,
                IndicaEncerrada = false,
                Notas = null,
                Quantidade = 0,
                Responsavel = null,
                Status = StatusMovimentacao.Digitada,
                SugestaoTransferencia = null,
                Valor = decimal.Zero,
                Filial = config.Filial,
                FilialDestino = new jalriren.entities.Filial(),
                TabelaPreco = new jalriren.entities.TabelaPreco(),
                TipoMovimentacao = new jalriren.entities.TipoMovimentacao(),
                Emissao = DateTime.Today,
                NotaFiscal = new jalriren.entities.NotaFiscal() { Serie = new jalriren.entities.SerieNF { Especie = new jalriren.entities.EspecieSerie() }, NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal() },
                TerceiroDevolucao = new jalriren.entities.Terceiro(),
                Itens = new List<jalriren.entities.ItemSaida>(),
            };

            return item;
        }

        /// <summary>
        /// Adds one line per colour of the product that the movement does not hold yet, each with
        /// the four prices from the movement's price table and a zeroed grid of all sizes. When a
        /// barcode is given, the matching colour and size start at 1. Throws BusinessException when
        /// the product is missing; the saida passed in is changed and also returned.
        /// </summary>
        public static jalriren.entities.Saida PrepareNewItem(jalriren.entities.Saida saida, string codigoProduto, string codigoBarra)
        {
            bool teveCodBarra = false;
            var produto = Produto.Get(codigoProduto);

            if (produto == null)
                throw new BusinessException("Produto não pôde ser encontrado.");

            // The looked-up barcode entity is appended to the product's list; the checks below
            // only ever look at the first entry of that list, CodigosBarras[0].
            if (codigoBarra != null)
                produto.CodigosBarras.Add(Produto.GetCodigoBarra(codigoBarra));

            if (saida != null && saida.Itens == null)
                saida.Itens = new List<jalriren.entities.ItemSaida>();

            foreach (var corProduto in produto.CoresProdutos)
            {
                // Colours already in the movement are skipped, so scanning the same product again
                // never creates duplicate lines; for those colours the increment happens in
                // AddQuantidade instead.
                if (!saida.Itens.Any(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo == corProduto.Codigo))
                {
                    // GetPrecos returns the table's prices in order; indexes 0 to 3 become Preco1
                    // to Preco4 and are used later by Calculate's per-size pricing.
                    var precos = Preco.GetPrecos(saida.TabelaPreco.Codigo, codigoProduto, corProduto.Codigo);

                    var item = new jalriren.entities.ItemSaida
                    {
                        Produto = produto,
                        CorProduto = corProduto,
                        Preco1 = precos[0],
                        Preco2 = precos[1],
                        Preco3 = precos[2],
                        Preco4 = precos[3],
                        Tamanhos = new List<jalriren.entities.TamanhoSaida>(),
                    };

                    // Carrega grade que veio da tela de produtos
                    if (item.Tamanhos.Count == 0)
                    {
                        // With a known first barcode, exactly one size can get quantity 1. It must
                        // match the barcode's colour name (trimmed), its product and its size
                        // position; every other size, and every other colour, stays at 0.
                        if ((produto.CodigosBarras.Count > 0) && (produto.CodigosBarras[0] != null))
                        {
                            foreach (var tamanho in produto.Grade.Tamanhos)
                            {
                                int qtd = 0;

                                if (produto.CodigosBarras[0].CorProduto.Nome.Trim() == item.CorProduto.Nome.Trim() &&
                                    produto.CodigosBarras[0].Produto.Codigo == item.Produto.Codigo &&
                                    produto.CodigosBarras[0].Tamanho.Posicao == tamanho.Posicao)
                                {
                                    qtd++;
                                    teveCodBarra = true;
                                }

                                item.Tamanhos.Add(new jalriren.entities.TamanhoSaida
                                {
                                    Tamanho = tamanho,
                                    Quantidade = qtd
                                });
                            }
                        }
                        else
                        {
                            foreach (var tamanho in produto.Grade.Tamanhos)
                                item.Tamanhos.Add(new jalriren.entities.TamanhoSaida { Tamanho = tamanho });
                        }
                    }

                    // The line total is always the sum of its size quantities; Calculate enforces
                    // the same rule again later.
                    item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);
                    saida.Itens.Add(item);
                }
            }

            // Runs whenever no new line got the scanned unit, for example when the colour was
            // already present, so that a repeat scan still counts one more piece.
            if (!teveCodBarra)
                AddQuantidade(saida, codigoProduto, produto);

            return saida;
        }

        /// <summary>
        /// Adds one unit to the size of the first barcode on the product, on the existing line with
        /// that product and the barcode's colour. Example: the first scan creates the line with
        /// size M = 1; the next scan of the same barcode skips line creation and raises M to 2
        /// here.
        /// </summary>
        private static void AddQuantidade(jalriren.entities.Saida saida, string codigoProduto, jalriren.entities.Produto produto)
        {
            jalriren.entities.Config config = Config.Get();

            // Only when the entry/exit grid setting is off; with it on, quantities are left for
            // the user to type into the grid.
            if (!config.GradeEntradaSaida)
            {
                if (produto.CodigosBarras.Count > 0 && (produto.CodigosBarras[0] != null))
                {
                    var item = saida.Itens.Where(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo == produto.CodigosBarras[0].CorProduto.Codigo).FirstOrDefault();

                    if (item != null)
                    {
                        // Only increments when the line already has some size above zero, so a
                        // fully zero grid (built without a barcode) is not changed by this path.
                        int haveQntd = item.Tamanhos.Where(a => a.Quantidade > 0).Count();
                        var tq = item.Tamanhos.Where(a => a.Tamanho.Posicao == produto.CodigosBarras[0].Tamanho.Posicao).FirstOrDefault();
                        if (tq != null && haveQntd > 0)
                            tq.Quantidade += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the barcode to its product, then takes the same path as a manual product entry;
        /// throws BusinessException with the code in the message when the barcode is unknown.
        /// </summary>
        public static jalriren.entities.Saida PrepareNewItemByCodigoBarra(jalriren.entities.Saida saida, string codigoBarra)
        {
            var barra = Produto.GetCodigoBarra(codigoBarra);

            if (barra == null)
                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarra));

            return Saida.PrepareNewItem(saida, barra.Produto.Codigo, codigoBarra);
        }

        /// <summary>
        /// Builds a supplier return from incoming-entry items. It records each entry item as an
        /// origin (ItemSaidaOrigem), totals the origins by product and colour, and creates a return
        /// line for each total that has none yet. It finishes with Calculate, so quantities and
        /// values are recomputed before the saida is returned.
        /// </summary>
        public static jalriren.entities.Saida AddItemDevolucao(jalriren.entities.Saida saida, List<jalriren.entities.ItemEntrada> itensDevolucao)
        {
            jalriren.entities.Produto produto = new jalriren.entities.Produto();

            if (saida.Itens == null)
                saida.Itens = new List<jalriren.entities.ItemSaida>();
            if (saida.ItensOrigem == null)
                saida.ItensOrigem = new List<jalriren.entities.ItemSaidaOrigem>();

            List<jalriren.entities.ItemSaidaOrigem> ItensSomados = new List<jalriren.entities.ItemSaidaOrigem>();

            foreach (var item in itensDevolucao)
            {
                // An origin is identified by entry code plus product plus colour, so the same
                // product/colour coming from two different entries gives two separate origins.
                var itemSaidaOrigem = saida.ItensOrigem.FirstOrDefault(a => a.ItemEntrada.Entrada.Codigo == item.Entrada.Codigo && a.ItemEntrada.Produto.Codigo == item.Produto.Codigo && a.ItemEntrada.CorProduto.Codigo == item.CorProduto.Codigo);
                bool IsEdit = itemSaidaOrigem != null;

                // First time this entry item is seen: link it to the movement by code and branch
                // and keep it as an origin.
                if (!IsEdit)
                {
                    itemSaidaOrigem = new jalriren.entities.ItemSaidaOrigem
                    {
                        Saida = new jalriren.entities.Saida { Codigo = saida.Codigo, Filial = saida.Filial },
                        ItemEntrada = item,
                    };

                    saida.ItensOrigem.Add(itemSaidaOrigem);
                }
                else if (saida.Itens.Any(obj => obj.CorProduto.Codigo == item.CorProduto.Codigo))
                {

                    // Origin already present and a line of the same colour exists: the new pieces
                    // are added onto that line, size by size matched on name and position, and
                    // onto the origin's entry sizes, so adding the same entry again accumulates
                    // rather than replaces.
                    jalriren.entities.ItemSaida itemsaida = saida.Itens.FirstOrDefault(obj => obj.CorProduto.Codigo == item.CorProduto.Codigo);
                    itemsaida.Quantidade += item.Quantidade;

                    itemsaida.Produto = item.Produto;

                    itemsaida.Tamanhos.ForEach(obj =>
                        {
                            // Sizes missing from the incoming item add 0, so its grid may be
                            // partial.
                            obj.Quantidade = obj.Quantidade + (item.Tamanhos?.FirstOrDefault(t => t.Tamanho.Nome == obj.Tamanho.Nome && t.Tamanho.Posicao == obj.Tamanho.Posicao)?.Quantidade ?? 0);
                        }
                     );
                    item.Quantidade = itemsaida.Quantidade;
                    itemSaidaOrigem.ItemEntrada.Quantidade = itemsaida.Quantidade;
                    itemSaidaOrigem.ItemEntrada.Tamanhos.ForEach(
                        obj =>
                        {
                            obj.Quantidade += item.Tamanhos.FirstOrDefault(t => t.Tamanho.Nome == obj.Tamanho.Nome && t.Tamanho.Posicao == obj.Tamanho.Posicao).Quantidade;
                        }
                     );
                    itemSaidaOrigem.ItemEntrada.Produto = item.Produto;
                }
                // Totals across entries: the first origin for a product/colour is cloned and every
                // later one is added into that clone. Example: 3 and 2 units with Preco1 10 give
                // Quantidade 5 and Valor 50.
                var itemsomado = ItensSomados.FirstOrDefault(a => a.ItemEntrada.Produto.Codigo == itemSaidaOrigem.ItemEntrada.Produto.Codigo && a.ItemEntrada.CorProduto.Codigo == itemSaidaOrigem.ItemEntrada.CorProduto.Codigo);

                if (itemsomado != null)
                {
                    itemsomado.ItemEntrada.Quantidade += itemSaidaOrigem.ItemEntrada.Quantidade;
                    // Value is always rebuilt as total quantity times Preco1; the other three
                    // prices play no part in the origin value.
                    itemsomado.ItemEntrada.Valor = (decimal)itemsomado.ItemEntrada.Quantidade * itemsomado.ItemEntrada.Preco1;

                    foreach (var tm in itemsomado.ItemEntrada.Tamanhos)
                    {
                        tm.Quantidade = tm.Quantidade + (itemSaidaOrigem.ItemEntrada.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tm.Tamanho.Posicao)?.Quantidade ?? 0);
                    }
                }
                else
                {
                    itemsomado = itemSaidaOrigem.Clone();
                }
                ItensSomados.Add(itemsomado);
            }
            // Only product/colour pairs without a line get a new one; existing lines keep the
            // quantities set in the loop above.
            foreach (var item in ItensSomados)
            {
                var itemsaida = saida.Itens.FirstOrDefault(a => a.Produto.Codigo == item.ItemEntrada.Produto.Codigo && a.CorProduto.Codigo == item.ItemEntrada.CorProduto.Codigo);
                bool isNewitemsaida = itemsaida == null;

                if (isNewitemsaida)
                {
                    // The new line copies prices, value and size grid from the summed entry, and
                    // RomaneioEntrada keeps the code of the entry it was taken from.
                    itemsaida = new jalriren.entities.ItemSaida
                    {
                        Saida = new jalriren.entities.Saida { Codigo = saida.Codigo, Filial = saida.Filial },
                        Produto = item.ItemEntrada.Produto,
                        CorProduto = item.ItemEntrada.CorProduto,
                        Quantidade = item.ItemEntrada.Quantidade,
                        Tamanhos = new List<jalriren.entities.TamanhoSaida>(),
                        Preco1 = item.ItemEntrada.Preco1,
                        Preco2 = item.ItemEntrada.Preco2,
                        Preco3 = item.ItemEntrada.Preco3,
                        Preco4 = item.ItemEntrada.Preco4,
                        Valor = item.ItemEntrada.Valor,
                        RomaneioEntrada = item.ItemEntrada.Entrada.Codigo,
                    };

                    foreach (var i in item.ItemEntrada.Tamanhos)
                    {
                        itemsaida.Tamanhos.Add(new jalriren.entities.TamanhoSaida
                        {
                            Quantidade = i.Quantidade,
                            Tamanho = i.Tamanho,
                        });
                    }
                    saida.Itens.Add(itemsaida);
                }
            }

            // Recomputes quantities and values from the size grids, so totals copied above are
            // replaced by Calculate's results.
            saida = Saida.Calculate(saida);

            return saida;
        }

        /// <summary>
        /// Recomputes a movement in place and returns it; null in gives null out. It reads number,
        /// model and series from an NFe key when one is given, values each line from its sizes,
        /// and, when the setting forbids items without barcodes, zeroes lines whose sizes lack one.
        /// Lines left at zero quantity are then removed and the header totals rebuilt.
        /// </summary>
        public static jalriren.entities.Saida Calculate(jalriren.entities.Saida item)
        {
            var config = Config.Get();

            if (item != null)
            {
                if (!string.IsNullOrWhiteSpace(item.NotaFiscal?.NFE?.Chave))
                {
                    // The access key is split by NotaFiscal.GetInfoChaveNFe; its series and model
                    // then select the matching Serie, or null when no series of that model exists.
                    var dadosChave = NotaFiscal.GetInfoChaveNFe(item.NotaFiscal.NFE.Chave);

                    item.NotaFiscal.Numero = dadosChave["Numero"];
                    item.NotaFiscal.NumeroModeloFiscal = dadosChave["ModeloFiscal"];
                    item.NotaFiscal.Serie = Serie.GetAll(dadosChave["Serie"], null).Where(a => a.Especie.NumeroModeloFiscal == dadosChave["ModeloFiscal"]).FirstOrDefault();
                }

                if (item.Itens == null)
                    item.Itens = new List<jalriren.entities.ItemSaida>();

                string msg = "";

                foreach (var i in item.Itens)
                {
                    // Each line gets a copy of the header with its own Itens cleared, so the
                    // line's back reference does not carry the whole item list.
                    i.Saida = item.Clone();
                    i.Saida.Itens = null;
                    i.Quantidade = i.Tamanhos.Sum(a => a.Quantidade);

                    // Per-size pricing: Ponteiro holds one digit per size position, and the digit
                    // chooses which of Preco1 to Preco4 applies to that size. Only sizes with
                    // quantity above zero are priced.
                    if (i.Produto.PrecoPorTamanho)
                    {
                        var tamanhos = i.Tamanhos.Where(a => a.Quantidade > 0).ToList();
                        decimal resultValor = 0, valor = 0;

                        foreach (var grade in tamanhos.Select(a => a.Tamanho.Posicao).ToList())
                        {
                            int PrecoPorTamanho = 0;

                            if (i.Produto != null && i.Produto.Ponteiro != null)
                                PrecoPorTamanho = i.Produto.Ponteiro.Substring(grade - 1, 1).ToInt32(0);

                            // Example: Preco2 25 and 2 pieces at that size add 50 to the line's
                            // value; a size missing from the grid gives 0 through the ?? fallback.
                            if (PrecoPorTamanho == 1)
                                valor = i.Preco1 * i.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == grade)?.Quantidade ?? 0;
                            else if (PrecoPorTamanho == 2)
                                valor = i.Preco2 * i.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == grade)?.Quantidade ?? 0;
                            else if (PrecoPorTamanho == 3)
                                valor = i.Preco3 * i.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == grade)?.Quantidade ?? 0;
                            else if (PrecoPorTamanho == 4)
                                valor = i.Preco4 * i.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == grade)?.Quantidade ?? 0;

                            resultValor = resultValor + valor;
                        }
                        // A zero per-size total leaves the line's previous Valor unchanged.
                        if (resultValor > 0)
                            i.Valor = resultValor;
                    }
                    else
                        i.Valor = i.Preco1 * i.Quantidade;

                    if (!config.PermiteProdSemCodBarraES)
                    {
                        // Barcodes are loaded once per line and matched on trimmed product and
                        // colour codes and on size position.
                        var codigoBarras = Produto.GetCodigosBarras(i.Produto.Codigo);

                        foreach (var tamanho in i.Tamanhos)
                        {
                            if (tamanho.Quantidade > 0)
                            {
                                var TemCodBarra = codigoBarras.Where(a => a.Produto.Codigo.Trim() == i.Produto.Codigo.Trim() &&
                                    a.CorProduto.Codigo.Trim() == i.CorProduto.Codigo.Trim() && a.Tamanho.Posicao == tamanho.Tamanho.Posicao).ToList();

                                // One size without a barcode zeroes that size and also the whole
                                // line's quantity, so RemoveAll below drops the entire colour
                                // line. The message keeps only the last such case.
                                if (!TemCodBarra.Any())
                                {
                                    tamanho.Quantidade = 0;
                                    i.Quantidade = 0;
                                    msg = "O produto " + i.Produto.Codigo + " cor " + i.CorProduto.Codigo + " e tamanho " + tamanho.Tamanho.Nome + " não possui codigo de barras cadastrado e não pode ser inserido";
                                }
                            }
                        }
                    }
                }

                // Zero-quantity lines are dropped here, whether they were never filled or were
                // cleared by the barcode rule above.
                item.Itens.RemoveAll(a => a.Quantidade == 0);

                item.Quantidade = item.Itens.Sum(a => a.Quantidade);
                item.Valor = item.Itens.Sum(a => a.Valor);

                // The message goes to errorInfo so the caller can show why lines disappeared; an
                // empty string means none were removed.
                if (!config.PermiteProdSemCodBarraES)
                    item.errorInfo = msg;
            }

            return item;
        }

        /// <summary>
        /// Validates and persists a movement, replacing its stored items and origins, and returns a
        /// fresh copy from Get. Required: a movement type and a price table, plus a destination
        /// branch for transfers or a supplier name for returns. The responsible name must be at
        /// most 25 characters after trimming.
        /// </summary>
        public static jalriren.entities.Saida Save(jalriren.entities.Saida item)
        {
            var config = Config.Get();

            var data = Interface.CreateSaida();

            if (string.IsNullOrWhiteSpace(item.TipoMovimentacao?.Codigo))
                throw new BusinessException("Não é possível gravar a saída, porque o tipo de movimentação não foi informado.");

            if (string.IsNullOrWhiteSpace(item.TabelaPreco.Codigo))
                throw new BusinessException("Não é possível gravar a saída, porque a tabela de preços não foi informada.");

            if (!item.IndicaDevolucao)
            {
                if (string.IsNullOrWhiteSpace(item.FilialDestino?.Codigo))
                    throw new BusinessException("Não é possível gravar a saída, porque a filial de destino não foi informada.");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(item.TerceiroDevolucao?.Nome))
                    throw new BusinessException("Não é possível gravar a saída, porque o fornecedor não foi informado.");
            }

            // A blank responsible is filled with the current Vendedor's name before the length
            // check.
            if (string.IsNullOrWhiteSpace(item.Responsavel))
            {
                jalriren.entities.Vendedor responsavel = Vendedor.Get();
                item.Responsavel = responsavel.Nome;
            }

            if (item.Responsavel.Trim().Length > 25)
                throw new BusinessException("O campo 'Responsável' não deve possuir mais que 25 caracteres");

            String msg = string.Empty;

            // Returns must have origins. These are totalled by product and colour in the same way
            // as in AddItemDevolucao, and each return line's size quantities are then compared
            // with the origin totals for the same size position.
            if (item.IndicaDevolucao)
            {
                if (item.ItensOrigem == null)
                    throw new BusinessException("A saída de devolução não possui itens de origem.");

                List<jalriren.entities.ItemSaidaOrigem> ItensSomados = new List<jalriren.entities.ItemSaidaOrigem>();

                foreach (var i in item.ItensOrigem)
                {
                    var itemsomado = ItensSomados.FirstOrDefault(a => a.ItemEntrada.Produto.Codigo == i.ItemEntrada.Produto.Codigo && a.ItemEntrada.CorProduto.Codigo == i.ItemEntrada.CorProduto.Codigo);

                    if (itemsomado != null)
                    {
                        itemsomado.ItemEntrada.Quantidade += i.ItemEntrada.Quantidade;
                        itemsomado.ItemEntrada.Valor = (decimal)itemsomado.ItemEntrada.Quantidade * itemsomado.ItemEntrada.Preco1;
                        foreach (var tm in itemsomado.ItemEntrada.Tamanhos)
                        {
                            tm.Quantidade = tm.Quantidade + (i.ItemEntrada.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tm.Tamanho.Posicao)?.Quantidade ?? 0);
                        }
                    }
                    else
                    {
                        itemsomado = i.Clone();
                    }

                    ItensSomados.Add(itemsomado);
                }

                if (item.Itens != null)
                {
                    foreach (var i in item.Itens)
                    {
                        var saidaOrigem = ItensSomados.FirstOrDefault(a => a.ItemEntrada.Produto.Codigo == i.Produto.Codigo && a.ItemEntrada.CorProduto.Codigo == i.CorProduto.Codigo);

                        if (saidaOrigem == null)
                            msg += string.Format("Produto {0} da cor {1} não encontrado na origem.\r\n", i.Produto.Codigo, i.CorProduto.Codigo);

                        else
                        {
                            foreach (var t in i.Tamanhos)
                            {
                                var tpOrigem = saidaOrigem.ItemEntrada.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == t.Tamanho.Posicao);

                                if (t.Quantidade > tpOrigem.Quantidade)
                                    msg += string.Format("Produto {0} da cor {1} do tamanho {2} não pode ter quantidade maior que {3} unidades de origem.\r\n", i.Produto.Codigo, i.CorProduto.Codigo, t.Tamanho.Nome, tpOrigem.Quantidade);
                            }
                        }
                    }
                }
            }

            // Every line must already carry a positive Valor before saving; this check runs on the
            // values the caller computed, before Calculate runs again below.
            if (item.Itens != null)
            {
                var v1 = item.Itens.Where(x => x.Valor <= 0);
                if (item.Itens != null && v1.Count() > 0)
                {
                    throw new BusinessException("Não é permitido que existam itens sem valor");
                }
            }

            Calculate(item);
            // The header is written after the final Calculate, so the stored totals match the
            // lines that survive it.
            data.Save(item);

            if (item.Itens == null)
                item.Itens = new List<jalriren.entities.ItemSaida>();

            // Each line is pointed back at the saved header before SaveItemSaida.
            foreach (var i in item.Itens)
            {
                i.Saida = item;
                SaveItemSaida(i);
            }

            if (item.ItensOrigem == null)
                item.ItensOrigem = new List<jalriren.entities.ItemSaidaOrigem>();

            // Stored origins are deleted and all in-memory origins written again, so the database
            // ends with exactly the current set.
            DeleteItensOrigem(item);

            foreach (var i in item.ItensOrigem)
            {
                i.Saida = item;
                Interface.CreateSaida().SaveItemSaidaOrigem(i);
            }

            // Runs after the lines are saved: stored lines whose product and colour no longer
            // appear in memory are deleted.
            DeleteItens(item);

            // Reloads so the caller gets the stored state, including the full note in native mode.
            item = Saida.Get(item.Codigo);

            return item;
        }

        private static void DeleteItensOrigem(jalriren.entities.Saida saida)
        {
            var data = Interface.CreateSaida();

            data.DeleteItensOrigem(saida.Codigo);
        }

        /// <summary>
        /// Compares the stored lines, read again through Get, with newItem.Itens by product and
        /// colour code; matching lines are kept because SaveItemSaida already wrote them.
        /// </summary>
        private static jalriren.entities.Saida DeleteItens(jalriren.entities.Saida newItem)
        {
            var data = Interface.CreateSaida();

            var saida = Get(newItem.Codigo);

            if (saida != null)
            {
                foreach (var item in saida.Itens)
                {
                    int cnt = 0;

                    cnt = newItem.Itens.Where(a => a.Produto.Codigo == item.Produto.Codigo && a.CorProduto.Codigo == item.CorProduto.Codigo).ToList().Count;

                    if (cnt == 0)
                        data.DeleteItens(newItem, item);
                }
            }

            return null;
        }

        public static void SaveItemSaida(jalriren.entities.ItemSaida item)
        {
            var data = Interface.CreateSaida();

            data.SaveItemSaida(item);
        }

        public static void SaveItemSaidaOrigem(jalriren.entities.ItemSaidaOrigem item)
        {
            var data = Interface.CreateSaida();

            data.SaveItemSaidaOrigem(item);
        }

        /// <summary>
        /// Turns chosen transfer-suggestion lines into a saved transfer. Each line is priced at
        /// price 1 of the movement's table. Differences from the suggested quantities are written
        /// into Notas, the movement is saved, and the suggestion is then closed for the destination
        /// branch. Throws BusinessException when the suggestion, destination or movement type is
        /// missing.
        /// </summary>
        public static jalriren.entities.Saida SaveNewSugestao(jalriren.entities.Saida saida,
                                                                List<jalriren.entities.ItemSugestaoTransferencia> itensSugestaoTransferencia)
        {
            var config = Config.Get();

            var sugestao = SugestaoTransferencia.Get(itensSugestaoTransferencia[0].SugestaoTransferencia.Codigo);

            if (itensSugestaoTransferencia == null)
                throw new BusinessException("Não foi possível preparar a saída, porque os itens da sugestão de transferência não foram informados.");

            if (sugestao == null)
                throw new BusinessException("Não foi possível preparar a saída, porque a sugestão de transferência não pôde ser encontrada.");

            if (string.IsNullOrWhiteSpace(saida.FilialDestino?.Codigo))
                throw new BusinessException("Não é possível gravar a saída, porque a filial de destino não foi informada.");

            if (string.IsNullOrWhiteSpace(saida.TipoMovimentacao?.Codigo))
                throw new BusinessException("Não é possível gravar a saída, porque o tipo de movimentação não foi informado.");

            // The note is framed by comment-style rule lines, and it is only kept on the movement
            // when at least one difference was found.
            StringBuilder nota = new StringBuilder();

            nota.AppendLine("/*------------------------------------------------------------------------------*");
            nota.AppendLine("Diferenças da saída:");
            bool dif = false;

            // Branch, date, responsible and items are always overwritten from configuration and
            // the suggestion; the Quantidade set here is recomputed by Calculate.
            saida.Filial = config.Filial;
            saida.Emissao = DateTime.Today;
            saida.Quantidade = itensSugestaoTransferencia.Sum(a => a.Quantidade);
            saida.Responsavel = sugestao.Responsavel;
            saida.Itens = new List<jalriren.entities.ItemSaida>();

            var lastCor = string.Empty;

            foreach (var itemSugestaoTransferencia in itensSugestaoTransferencia)
            {
                var item = sugestao.Itens.FirstOrDefault(a => a.Produto.Codigo == itemSugestaoTransferencia.Produto.Codigo && a.CorProduto.Codigo == itemSugestaoTransferencia.CorProduto.Codigo);

                decimal preco_venda = 0;

                // Without a price table the price stays 0; the resulting zero values are then
                // rejected by Save.
                if (!string.IsNullOrWhiteSpace(saida.TabelaPreco?.Codigo))
                    preco_venda = Preco.GetPreco(saida.TabelaPreco?.Codigo, itemSugestaoTransferencia.Produto?.Codigo, itemSugestaoTransferencia.CorProduto?.Codigo, 1);

                var itemSaida = new jalriren.entities.ItemSaida
                {
                    Saida = saida,
                    Produto = itemSugestaoTransferencia.Produto,
                    CorProduto = itemSugestaoTransferencia.CorProduto,
                    Preco1 = preco_venda,
                    Quantidade = itemSugestaoTransferencia.Quantidade,
                    Valor = preco_venda * itemSugestaoTransferencia.Quantidade,
                    Tamanhos = new List<jalriren.entities.TamanhoSaida>(),
                };

                foreach (var tamanhoSugestaoTransferencia in itemSugestaoTransferencia.Tamanhos)
                {
                    // Sizes are matched to the suggestion by name, not position; a suggestion with
                    // no matching line or size gives a null suggested quantity, which always
                    // counts as a difference.
                    var tam = item?.Tamanhos ?? new List<jalriren.entities.TamanhoSugestaoTransferencia>();
                    var falt = tam.FirstOrDefault(a => a.Tamanho.Nome == tamanhoSugestaoTransferencia.Tamanho.Nome);

                    int? QntdSugestao = falt?.Quantidade;
                    int qntdTransferida = tamanhoSugestaoTransferencia.Quantidade;

                    if (QntdSugestao != qntdTransferida)
                    {
                        // The product and colour header is written only when the key
                        // product|colour changes from the last difference written, so consecutive
                        // sizes of one colour share a single header.
                        if (lastCor != string.Format("{0}|{1}", itemSugestaoTransferencia.Produto?.Codigo, itemSugestaoTransferencia.CorProduto?.Codigo))
                        {
                            dif = true;
                            nota.AppendFormat("Produto: {0}\t\t\tCor: {1}", itemSugestaoTransferencia.Produto.Codigo, itemSugestaoTransferencia.CorProduto.Codigo).AppendLine();
                        }
                        // Difference is transferred minus suggested: 5 transferred against 3
                        // suggested prints 2; with no suggested quantity the arithmetic yields
                        // null and prints blank.
                        nota.AppendFormat("\tTamanho: {0}\t{1}\tpeça(s) de diferença", tamanhoSugestaoTransferencia.Tamanho.Nome, tamanhoSugestaoTransferencia.Quantidade - falt?.Quantidade).AppendLine();
                        lastCor = string.Format("{0}|{1}", itemSugestaoTransferencia.Produto?.Codigo, itemSugestaoTransferencia.CorProduto?.Codigo);
                    }

                    itemSaida.Tamanhos.Add(new jalriren.entities.TamanhoSaida
                    {
                        Tamanho = tamanhoSugestaoTransferencia.Tamanho,
                        Quantidade = tamanhoSugestaoTransferencia.Quantidade,
                    });
                }

                saida.Itens.Add(itemSaida);
            }

            if (dif)
            {
                nota.AppendLine("*------------------------------------------------------------------------------*/");
                saida.Notas = nota.ToString();
            }

            saida.SugestaoTransferencia = sugestao.Codigo;

            // Calculate runs before Save so that the line values are filled in by the time Save
            // checks for positive values.
            Saida.Calculate(saida);
            saida = Saida.Save(saida);
            // The suggestion is closed only after Save has returned, so a failed save leaves it
            // open.
            SugestaoTransferencia.Close(sugestao.Codigo, saida.FilialDestino.Codigo);

            return saida;
        }

        /// <summary>
        /// Builds the single-line cancellation-event XML sent to the fiscal service for a note,
        /// using the NFe or NFCe model name from the nfe flag.
        /// </summary>
        public static string GerarXMLCancelamentoNFCe(jalriren.entities.FilaNotasCancelamento nota, string cnpjFilial, bool nfe)
        {
            // Punctuation and spaces are removed and the CNPJ left-padded to 14 digits, so
            // "12.345.678/0001-90" becomes "12345678000190".
            cnpjFilial = Regex.Replace(cnpjFilial, "[-,./ ]", string.Empty).PadLeft(14, '0');

            // An empty or missing CNPJ pads to all zeros and is rejected here before any XML is
            // built.
            if (cnpjFilial == "00000000000000")
                throw new Exception("CNPJ da Filial não foi informado na chamada do método GerarXMLCancelamentoNFCe");

            string retorno = @"
				<EnvioEvento>
					<ModeloDocumento>{0}</ModeloDocumento>
					<Versao>1.0</Versao>
					<Evento>
						<NtfCnpjEmissor>{1}</NtfCnpjEmissor>
						<NtfNumero>{2}</NtfNumero>
						<NtfSerie>{3}</NtfSerie>
						<tpAmb>{4}</tpAmb>
						<ChaAcesso>{5}</ChaAcesso>
						<EveInf>
							<EveDh>{6}</EveDh>
							<EveFusoHorario>{7}</EveFusoHorario>
							<EveTp>110111</EveTp>
							<EvenSeq>1</EvenSeq>
							<Evedet>
								<EveDesc>Cancelamento</EveDesc>
								<EvenProt>0</EvenProt>
								<EvexJust>{8}</EvexJust>
							</Evedet>
						</EveInf>
					</Evento>
				</EnvioEvento>";

            // The Sintegra series code is used when present, otherwise the note's own series. The
            // environment type is sent as its integer value. Time is local, and the zone is the
            // first six characters of the UTC offset: an offset of -3 hours prints "-03:00:00" and
            // gives "-03:00".
            retorno = string.Format(retorno,
                                    (nfe ? "NFe" : "NFCe"),
                                    cnpjFilial,
                                    nota.NFNumero?.Trim()?.RemoveDiacritical(),
                                    string.IsNullOrEmpty(nota.CodSerieSintegra) ? nota.SerieNF?.Trim()?.RemoveDiacritical() : nota.CodSerieSintegra?.Trim()?.RemoveDiacritical(),
                                    (int)Config.Get().Migrate.TipoAmbiente,
                                    nota.ChaveNFE?.Trim()?.RemoveDiacritical(),
                                    DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                                    TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString().Substring(0, 6),
                                    nota.Justificativa?.Trim()?.RemoveDiacritical());

            // Line breaks and tabs are removed first, then whitespace between tags, giving one
            // compact line.
            retorno = System.Text.RegularExpressions.Regex.Replace(retorno, @"\r\n?|\n|\t", "");
            retorno = new Regex(@">\s*<").Replace(retorno, "><");
            retorno = retorno.RemoveDiacritical();

            return retorno;
        }

        /// <summary>
        /// Cancels a movement by code. Any fiscal note is settled with the fiscal service first,
        /// according to its NFE status, and a failure throws before the movement changes. Then,
        /// unless the movement is Encerrada, it is marked cancelled and its lines are saved with
        /// zero quantities and prices. The reloaded movement is returned.
        /// </summary>
        public static jalriren.entities.Saida SetCancelada(string codigo)
        {
            var data = Interface.CreateSaida();
            var item = Saida.Get(codigo);

            if (item.NotaFiscal != null)
            {
                jalriren.entities.Config config = Config.Get();
                // The full note record is loaded by number and series; when it cannot be found,
                // the status switch is skipped entirely.
                var notaFiscal = NotaFiscal.Get(item.NotaFiscal.Numero, item.NotaFiscal.Serie.Codigo);

                if (notaFiscal != null)
                {
                    switch (item.NotaFiscal.NFE.Status)
                    {
                        // Statuses 4, 0 and 1 take the same path: the note number is voided
                        // through NFeMigrate.InutilizarNota, and the note is then marked Cancelada
                        // with the second value that call returns.
                        case "4":
                            //Inutilizar
                            Tuple<string, string, string> iInformation = NFeMigrate.InutilizarNota(config.Migrate.ChaveCliente, notaFiscal, "Cancelamento do romaneio de saída", "");
                            NotaFiscal.SetStatusNFe(notaFiscal.Numero, notaFiscal.Serie?.Codigo, StatusNFE.Cancelada, iInformation.Item2, "Cancelamento do romaneio de saída");
                            break;

                        case "0":
                            //Danfe Gerada atravez do site
                            iInformation = NFeMigrate.InutilizarNota(config.Migrate.ChaveCliente, notaFiscal, "Cancelamento do romaneio de saída", "");
                            NotaFiscal.SetStatusNFe(notaFiscal.Numero, notaFiscal.Serie?.Codigo, StatusNFE.Cancelada, iInformation.Item2, "Cancelamento do romaneio de saída");
                            break;

                        case "1":
                            //Autorizada
                            iInformation = NFeMigrate.InutilizarNota(config.Migrate.ChaveCliente, notaFiscal, "Cancelamento do romaneio de saída", "");
                            NotaFiscal.SetStatusNFe(notaFiscal.Numero, notaFiscal.Serie?.Codigo, StatusNFE.Cancelada, iInformation.Item2, "Cancelamento do romaneio de saída");
                            break;

                        // Status 5 sends a cancellation event; only the envio/situação pair
                        // 100/101 is taken as success and recorded on the note and in the
                        // cancellation queue.
                        case "5":
                            {
                                //Cancelar pois esta geradao e Autorizada
                                jalriren.entities.FilaNotasCancelamento cancelamento = new jalriren.entities.FilaNotasCancelamento();
                                cancelamento.ChaveNFE = notaFiscal.NFE.Chave;
                                cancelamento.SerieNF = notaFiscal.Serie.Codigo;
                                cancelamento.NFNumero = notaFiscal.Numero;
                                cancelamento.Justificativa = "Cancelamento de romaneio da nota número " + notaFiscal.Numero + " - " + notaFiscal.Serie.Codigo;
                                cancelamento.CodSerieSintegra = notaFiscal.Serie.CodigoSerieSintegra;
                                cancelamento.Terminal = notaFiscal.Terminal.Codigo;
                                // Fiscal model 65 builds the NFCe form of the event; every other
                                // model builds the NFe form.
                                string CancelamentoXML = GerarXMLCancelamentoNFCe(cancelamento, notaFiscal.Filial.CNPJ, (notaFiscal.Serie.Especie.NumeroModeloFiscal == "65" ? false : true));
                                // A note with no terminal is sent under terminal "000".
                                var cancelamentoMigrate = NFeMigrate.SendCancelamentoNFCe(CancelamentoXML, config.Migrate.ChaveCliente, (cancelamento.Terminal ?? "000"), config.Migrate.TipoAmbiente);
                                string iCodigoEnvio = cancelamentoMigrate.CodigoEnvio;
                                string iCodigoSituacao = cancelamentoMigrate.CodigoSituacao;

                                if (iCodigoEnvio == "100" && iCodigoSituacao == "101")
                                {
                                    string protocolo = cancelamentoMigrate.Protocolo;
                                    NotaFiscal.Cancel(cancelamento.NFNumero, cancelamento.SerieNF, "", "", "", cancelamentoMigrate.Protocolo);
                                    FilaNotasCancelamento.ConcluirCancelamento(notaFiscal.Numero, notaFiscal.Serie.Codigo, notaFiscal.Filial.Codigo, "1");
                                }
                                else
                                {
                                    if (iCodigoSituacao == "105")   //Lote em processamento
                                    {
                                        // The note is left in Cancelamento status so a later check
                                        // can finish it, and the throw stops the movement from
                                        // being cancelled in this call.
                                        NotaFiscal.SetStatusNFe(cancelamento.NFNumero, cancelamento.SerieNF, StatusNFE.Cancelamento, "", "");
                                        throw new Exception(string.Format("Ocorreu um problema ao cancelar a nota. {0}-{1}. {2}-{3}", iCodigoEnvio, cancelamentoMigrate.MensagemEnvio, iCodigoSituacao, "Evento de cancelamento pendente na sefaz, consulte novamente para verificar o resultado. "));
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("Ocorreu um problema ao cancelar a nota. {0}-{1}. {2}-{3}", notaFiscal.Numero, notaFiscal.Serie.Codigo, cancelamentoMigrate.MensagemEnvio, iCodigoSituacao));
                                    }
                                }
                            }
                            break;

                        // Status 3 asks the fiscal service for the note's current state first. If
                        // it already reports situação 101, the cancellation is just recorded
                        // locally; if it reports 100, a cancellation event is sent as for status
                        // 5; any other answer throws.
                        case "3":
                            //Atualizar porque esta gerada e provavelmente ja fica autorizada
                            jalriren.entities.NotaFiscal nf = notaFiscal;
                            // Removes every non-digit from the CNPJ on the loaded note object
                            // before it goes into the query.
                            nf.Filial.CNPJ = Regex.Replace(nf.Filial.CNPJ, "[^\\d]", "");

                            // The query covers a one-note range (start and end both the note
                            // number). Without a Sintegra code the series has leading zeros
                            // trimmed, so "001" is sent as "1".
                            string data1 = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento><Versao>4.00</Versao><tpAmb>{1}</tpAmb><CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal><Serie>{5}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>", ((nf.NumeroModeloFiscal == "65") ? "NFCe" : "NFe"), (int)config.Migrate.TipoAmbiente, nf.Filial.CNPJ.Trim(), nf.Numero, nf.Numero, (string.IsNullOrEmpty(nf.Serie.CodigoSerieSintegra) ? nf.Serie.Codigo.TrimStart("0".ToCharArray()) : nf.Serie.CodigoSerieSintegra));

                            RetornoMigrate respostaStatus = NFeMigrate.SendConsultaNota(data1, config.Migrate.ChaveCliente, notaFiscal.Terminal?.Codigo ?? "000", config.Migrate.TipoAmbiente, notaFiscal, config);

                            if (respostaStatus.CodigoSituacao == "101")
                            {
                                string iCodigoEnvio = respostaStatus.CodigoEnvio;
                                string iCodigoSituacao = respostaStatus.CodigoSituacao;
                                if (iCodigoSituacao == "101")
                                {
                                    string protocolo = respostaStatus.Protocolo;
                                    //atualiza a data, protocolo e o status na nota fiscal
                                    NotaFiscal.Cancel(nf.Numero, nf.Serie.Codigo, "", "", "", respostaStatus.Protocolo);
                                    FilaNotasCancelamento.ConcluirCancelamento(notaFiscal.Numero, notaFiscal.Serie.Codigo, notaFiscal.Filial.Codigo, "1");
                                }
                            }
                            else if (respostaStatus.CodigoSituacao == "100")
                            {
                                // Same event flow as status 5, including the pending handling of
                                // situação 105.
                                jalriren.entities.FilaNotasCancelamento cancelamento = new jalriren.entities.FilaNotasCancelamento();
                                cancelamento.ChaveNFE = notaFiscal.NFE.Chave;
                                cancelamento.SerieNF = notaFiscal.Serie.Codigo;
                                cancelamento.NFNumero = notaFiscal.Numero;
                                cancelamento.Justificativa = "Cancelamento de romaneio da nota número " + notaFiscal.Numero + " - " + notaFiscal.Serie.Codigo;
                                cancelamento.CodSerieSintegra = notaFiscal.Serie.CodigoSerieSintegra;
                                cancelamento.Terminal = notaFiscal.Terminal.Codigo;
                                string CancelamentoXML = GerarXMLCancelamentoNFCe(cancelamento, notaFiscal.Filial.CNPJ, (notaFiscal.Serie.Especie.NumeroModeloFiscal == "65" ? false : true));
                                var cancelamentoMigrate = NFeMigrate.SendCancelamentoNFCe(CancelamentoXML, config.Migrate.ChaveCliente, (cancelamento.Terminal ?? "000"), config.Migrate.TipoAmbiente);
                                string iCodigoEnvio = cancelamentoMigrate.CodigoEnvio;
                                string iCodigoSituacao = cancelamentoMigrate.CodigoSituacao;

                                if (iCodigoEnvio == "100" && iCodigoSituacao == "101")
                                {
                                    string protocolo = cancelamentoMigrate.Protocolo;
                                    NotaFiscal.Cancel(cancelamento.NFNumero, cancelamento.SerieNF, "", "", "", cancelamentoMigrate.Protocolo);
                                    FilaNotasCancelamento.ConcluirCancelamento(notaFiscal.Numero, notaFiscal.Serie.Codigo, notaFiscal.Filial.Codigo, "1");
                                }
                                else
                                {
                                    if (iCodigoSituacao == "105")   //Lote em processamento
                                    {
                                        NotaFiscal.SetStatusNFe(cancelamento.NFNumero, cancelamento.SerieNF, StatusNFE.Cancelamento, "", "");
                                        throw new Exception(string.Format("Ocorreu um problema ao cancelar a nota. {0}-{1}. {2}-{3}", iCodigoEnvio, cancelamentoMigrate.MensagemEnvio, iCodigoSituacao, "Evento de cancelamento pendente na sefaz, consulte novamente para verificar o resultado. "));
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("Ocorreu um problema ao cancelar a nota. {0}-{1}. {2}-{3}", notaFiscal.Numero, notaFiscal.Serie.Codigo, cancelamentoMigrate.MensagemEnvio, iCodigoSituacao));
                                    }
                                }
                            }
                            else
                            {
                                // Any other answer leaves both the note and the movement unchanged
                                // and tells the user to check the notes screen.
                                throw new Exception(string.Format("Não foi possivel cancelar a nota. {0}-{1}. Verifique seu estado atual na tela de notas fiscais ", notaFiscal.Numero, notaFiscal.Serie.Codigo));
                            }
                            break;

                        // Statuses 49 and 59 leave the note untouched and go straight on to
                        // cancelling the movement.
                        case "49":
                        case "59":
                            //lote de nota enviando
                            break;

                        // Every other status blocks the cancellation with an exception.
                        default:
                            throw new Exception("Existe uma Nota Fiscal para esse romaneio que não pode ser cancelada.");
                    }
                }
            }

            // A closed (Encerrada) movement keeps its status and lines; only its note handling
            // above applies.
            if (item.Status != StatusMovimentacao.Encerrada)
            {
                data.SetCancelada(codigo);
                item = Saida.Get(codigo);

                // The movement is reloaded after SetCancelada and each line is rewritten with zero
                // quantity, value, prices and sizes, so the stored lines no longer count toward
                // stock or value.
                if (item.Itens != null)
                    item.Itens.ForEach(itemSaida =>
                    {
                        itemSaida.Saida = item;
                        itemSaida.Quantidade = 0;
                        itemSaida.Valor = decimal.Zero;
                        itemSaida.Preco1 = decimal.Zero;
                        itemSaida.Preco2 = decimal.Zero;
                        itemSaida.Preco3 = decimal.Zero;
                        itemSaida.Preco4 = decimal.Zero;
                        itemSaida.Tamanhos.ForEach(tamanhoSaida =>
                        {
                            tamanhoSaida.Quantidade = 0;
                        });

                        data.SaveItemSaida(itemSaida);
                    });
            }
            item = Saida.Get(codigo);

            return item;
        }

        /// <summary>
        /// Cancels the movement tied to a fiscal note, returning null when no movement has that
        /// number and series.
        /// </summary>
        public static jalriren.entities.Saida SetCanceladaByNF(string numero, string serie)
        {
            var item = Saida.GetByNF(numero, serie);

            if (item != null)
            {
                return Saida.SetCancelada(item.Codigo);
            }

            return null;
        }

        /// <summary>
        /// Closes a movement after checks. It must have a note object, with a note number when
        /// configuration makes the note mandatory; it must have at least one line and a price
        /// table. Throws a plain Exception, not BusinessException, when a check fails.
        /// </summary>
        public static jalriren.entities.Saida SetEncerrada(string codigo)
        {
            var data = Interface.CreateSaida();
            var item = Saida.Get(codigo);
            var config = Config.Get();

            if (item.NotaFiscal == null || (string.IsNullOrWhiteSpace(item.NotaFiscal.Numero) && config.NotaObrigatoriaSaida))
                throw new Exception("Para encerrar a saida e necessario gerar a nota fiscal");
            // Itens here is the list loaded by Get from the stored lines, not anything held by the
            // caller.
            if (item.Itens.Count == 0)
                throw new Exception("Não é possível encerrar uma nota sem itens");
            if (string.IsNullOrWhiteSpace(item.TabelaPreco.Codigo))
                throw new Exception("Tabela de preço não encontrada, edite a saida e inclua uma tabela para prosseguir!");
            if (item.Status != StatusMovimentacao.Digitada || item.Status != StatusMovimentacao.Conferida)
                data.SetEncerrada(codigo);

            // Reloads so the returned object shows the stored status.
            item = Saida.Get(codigo);

            if (Config.IsNativo)
            {

            }

            return item;
        }

        /// <summary>
        /// Asks the data layer to generate the fiscal note for a movement (romaneio) with the given
        /// series, nature, carrier, weight, freight and volume. It then stores the departure date
        /// and volume count through the note data layer and returns the reloaded movement.
        /// </summary>
        public static jalriren.entities.Saida GerarNotaSaida(string filial, string romaneio, string serie, string natureza, DateTime dataSaida, string volume, string informacaoAdicional, jalriren.entities.Transportadora transportadora, decimal? peso, string tipoFrete, decimal Frete)
        {
            var data = Interface.CreateSaida();
            var item = Saida.Get(romaneio);
            if (item.Status != StatusMovimentacao.Digitada || item.Status != StatusMovimentacao.Conferida)
                data.GerarNotaSaida(filial, romaneio, serie, natureza, informacaoAdicional, transportadora, peso, tipoFrete, volume, Frete);

            // Reloaded so that NotaFiscal is the note just generated before volume and date are
            // set on it.
            item = Saida.Get(romaneio);
            // The volume text is converted with ToInt32(0), falling back to 0, and the count goes
            // into a new volume object.
            item.NotaFiscal.Volume = new jalriren.entities.NotaFiscal.VolumeNotaFiscal()
            {
                Quantidade = volume.ToInt32(0)
            };
            // The departure date is not part of the data-layer GerarNotaSaida call, so it is
            // written separately together with the volume by SetDataSaidaVolume.
            item.NotaFiscal.DataMovimentacao = dataSaida;
            var dataNF = Interface.CreateNotaFiscal();
            dataNF.SetDataSaidaVolume(item);
            return item;
        }

        /// <summary>
        /// Stores the PDF path for the movement, identified by code (romaneio) and branch.
        /// </summary>
        public static void UpdatePdfSaida(string pdfFile, string romaneio, string filial)
        {
            var data = Interface.CreateSaida();
            data.UpdatePDF(pdfFile, romaneio, filial);
        }

        /// <summary>
        /// Reprices lines in place from price table codigo: indexes 0 to 3 of GetPrecos become
        /// Preco1 to Preco4. The same list is returned, and values are not recomputed until
        /// Calculate runs.
        /// </summary>
        public static List<jalriren.entities.ItemSaida> RecalculaPrecos(string codigo, List<jalriren.entities.ItemSaida> lista)
        {
            foreach (var i in lista)
            {
                var prices = Preco.GetPrecos(codigo, i.Produto.Codigo, i.CorProduto.Codigo);

                i.Preco1 = prices[0];
                i.Preco2 = prices[1];
                i.Preco3 = prices[2];
                i.Preco4 = prices[3];
            }

            return lista;
        }
    }
}
