/*
 * Implements the business rules for stock entry notes on top of the IEntrada data layer, which
 * every method obtains from Interface.CreateEntrada. Entries are built in one of three ways:
 * interactively with PrepareNew and PrepareNewItem, from a transit with SaveNewTransferencia, or
 * from purchase items with SaveNewCompras. Calculate recomputes the item and note totals before
 * either save path writes anything. Save runs the checks, writes the header and then the items,
 * appends purchase notes, deletes stored items no longer present and reloads the note. Status
 * methods cancel, check or close a stored note and reverse purchase quantities or reopen the
 * transit where one is linked.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalriren.biz
{
	public static class Entrada
	{
		#region Cabeçalho

		/// <summary>
		/// Retorna uma Entrada
		/// </summary>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada Get(string codigo)
		{
			// Loads the header first and only then its items with a second query, so a missing
			// note returns null and never triggers the item lookup.
			IEntrada data = Interface.CreateEntrada();
			jalriren.entities.Entrada item = data.Get(codigo);

			if (item != null)
				item.Itens = GetItens(codigo);

			return item;
		}

		/// <summary>
		/// Retorna uma lista de Entradas
		/// Argumentos opcionais, caso não seja passado retorna tudo.
		/// </summary>
		public static List<jalriren.entities.Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
		{
			IEntrada data = Interface.CreateEntrada();
			// All filters are passed straight to the data layer; skip and take page the result in
			// the order given by sortExpression.
			List<jalriren.entities.Entrada> lista = data.GetAll(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);

			return lista;
		}

		/// <summary>
		/// Retorna a lista de Séries usadas nas Entradas
		/// </summary>
		public static List<jalriren.entities.SerieNF> GetAllSeriesEntrada()
		{
			IEntrada data = Interface.CreateEntrada();
			List<jalriren.entities.SerieNF> lista = data.GetAllSeriesEntrada();

			return lista;
		}

		/// <summary>
		/// Retorna a contagem de registros
		/// Argumentos opcionais, caso não seja passado conta tudo
		/// </summary>
		public static int Count(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
		{
			IEntrada data = Interface.CreateEntrada();
			// Takes the same filters as GetAll minus sorting and paging, so it can give the total
			// page count for that listing.
			int nRegistros = data.Count(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

			return nRegistros;
		}

		/// <summary>
		/// Retorna todos os registros Pendentes
		/// </summary>
		public static List<jalriren.entities.Entrada> GetAllPendente()
		{
			IEntrada data = Interface.CreateEntrada();
			List<jalriren.entities.Entrada> lista = data.GetAllPendente();
			return lista;
		}

		#endregion

		#region Itens

		/// <summary>
		/// Retorna uma lista de Itens da Nota de Entrada
		/// </summary>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public static List<jalriren.entities.ItemEntrada> GetItens(string codigo)
		{
			IEntrada data = Interface.CreateEntrada();
			List<jalriren.entities.ItemEntrada> lista = data.GetItens(codigo);
			return lista;
		}

		/// <summary>
		/// Retorna os itens disponíveis para devolução (com quantidade maior que zero).
		/// </summary>
		public static List<jalriren.entities.ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take)
		{
			IEntrada data = Interface.CreateEntrada();
			List<jalriren.entities.ItemEntrada> lista = data.GetItensParaDevolucao(chaves, codigoTerceiro, codigoEntrada, sortExpression, skip, take);
			// The filter runs after the data layer has already applied skip and take, so a page
			// can hold fewer than take items.
			lista = lista.Where(l => l.Quantidade > 0).ToList();

			return lista;
		}

		/// <summary>
		/// Retorna os itens disponíveis para devolução (com quantidade maior que zero) filtrando pelo código de barras.
		/// </summary>
		public static List<jalriren.entities.ItemEntrada> GetItensBarraParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take, CodigoBarra codigoBarra)
		{
			IEntrada data = Interface.CreateEntrada();
			List<jalriren.entities.ItemEntrada> lista = data.GetItensBarraParaDevolucao(chaves, codigoTerceiro, codigoEntrada, sortExpression, skip, take, codigoBarra);
			// As in GetItensParaDevolucao, zero-quantity rows are dropped after paging.
			lista = lista.Where(l => l.Quantidade > 0).ToList();

			return lista;
		}

		public static int CountItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
		{
			IEntrada data = Interface.CreateEntrada();
			// Passes the same filters as the list methods but has no sort or page arguments.
			int total = data.CountItensParaDevolucao(chaves, codigoTerceiro, codigoEntrada);

			return total;
		}

		/// <summary>
		/// Cria uma nova entrada e já prepara a mesma com alguns dados iniciais.
		/// </summary>
		public static jalriren.entities.Entrada PrepareNew()
		{
			// The branch comes from the configuration; every nested reference object is created
			// empty so that paths such as NotaFiscal.Serie.Especie or TabelaPreco.Codigo can be
			// read before the user fills them.
			jalriren.entities.Config config = Config.Get();

			jalriren.entities.Entrada nf = new jalriren.entities.Entrada
			{
				Filial = config.Filial,
				FilialOrigem = new entities.Filial(),
				TabelaPreco = new entities.TabelaPreco(),
				TipoMovimentacao = new TipoMovimentacao(),
				Terceiro = new Terceiro(),
				Emissao = DateTime.Today,
				DataMovimentacao = DateTime.Today,
				NotaFiscal = new entities.NotaFiscal
				{
					Serie = new SerieNF { Especie = new EspecieSerie() },
					NFE = new entities.NotaFiscal.NFENotaFiscal()
				},
				Saida = new entities.Saida(),

				Itens = new List<ItemEntrada>()
			};

			return nf;
		}

		/// <summary>
		/// Adiciona um Novo Item de Entrada
		/// </summary>
		/// <param name="entrada"></param>
		/// <param name="codigoProduto"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada PrepareNewItem(jalriren.entities.Entrada entrada, string codigoProduto, string codigoBarra)
		{
			// Set only when the scanned barcode matches a size of a newly built item; it decides
			// whether AddQuantidade must increment an item that already exists.
			bool achouItem = false;
			jalriren.entities.Produto produto = Produto.Get(codigoProduto);
			// An inactive product is rejected before the missing-product check; both end the call
			// with a BusinessException.
			if (produto != null && !produto.Ativo)
			{
				throw new BusinessException("Produto está inativo");
			}
		   if (produto == null)
					throw new BusinessException("Produto não pôde ser encontrado.");
			CodigoBarra lCodigoBarra = new CodigoBarra();
			if (codigoBarra != null)
			{
				// The barcode found is appended to the product's CodigosBarras, while the size
				// matching below always reads the first entry of that list.
				lCodigoBarra = Produto.GetCodigoBarra(codigoBarra);
				if (lCodigoBarra != null)
					produto.CodigosBarras.Add(lCodigoBarra);
			}
			if (entrada.Itens == null)
				entrada.Itens = new List<ItemEntrada>();
			#region Preenchendo lista a partir das Cores
			// Builds one item per product color that is not yet on the note; colors already
			// present are skipped, with the codes compared after trimming.
			foreach (CorProduto corProduto in produto.CoresProdutos)
			{
				if (!entrada.Itens.Any(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo.Trim() == corProduto.Codigo.Trim()))
				{
					// The list is indexed 0 to 3 for Preco1 to Preco4, so GetPrecos must return at
					// least four values for the note's price table.
					List<decimal> precosProduto = Preco.GetPrecos(entrada.TabelaPreco.Codigo, codigoProduto, corProduto.Codigo);

					ItemEntrada item = new ItemEntrada
					{
						Produto = produto,
						CorProduto = corProduto,
						Preco1 = precosProduto[0],
						Preco2 = precosProduto[1],
						Preco3 = precosProduto[2],
						Preco4 = precosProduto[3],
						Tamanhos = new List<TamanhoEntrada>()
					};

					if (item.Tamanhos.Count == 0)
						if (produto.CodigosBarras.Count > 0 && produto.CodigosBarras[0] != null)
						{
							foreach (var tamanho in produto.Grade.Tamanhos)
							{
								int quantidade = 0;
								if (produto.CodigosBarras[0].CorProduto.Nome.Trim() == item.CorProduto.Nome.Trim() && produto.CodigosBarras[0].Produto.Codigo == item.Produto.Codigo &&
									produto.CodigosBarras[0].Tamanho.Posicao == tamanho.Posicao)
								{
									quantidade++;
									achouItem = true;
								}
								item.Tamanhos.Add(new TamanhoEntrada { Tamanho = tamanho, Quantidade = quantidade });
							}
						}
						else
						{
							// Without a barcode every size starts at the default quantity, which
							// leaves the item at zero until the user types quantities.
							foreach (Tamanho tamanho in produto.Grade.Tamanhos)
								item.Tamanhos.Add(new TamanhoEntrada { Tamanho = tamanho });
						}
					item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);
					entrada.Itens.Add(item);
				}
			}
			#endregion
			// Runs when no new item took the scan, typically because that product and color were
			// already on the note.
			if (!achouItem)
				AddQuantidade(entrada, codigoProduto, produto);

			return entrada;

		}

		/// <summary>
		/// Adds one unit to the barcode's size on the item already present for that product and
		/// color. This happens only when GradeEntradaSaida is off and the item already has at least
		/// one size with a quantity above zero.
		/// </summary>
		private static void AddQuantidade(jalriren.entities.Entrada entrada, string codigoProduto, jalriren.entities.Produto produto)
		{
			jalriren.entities.Config config = Config.Get();
			if (!config.GradeEntradaSaida && produto.CodigosBarras.Count > 0 && produto.CodigosBarras[0] != null)
			{
				ItemEntrada item = entrada.Itens.Where(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo == produto.CodigosBarras[0].CorProduto.Codigo).FirstOrDefault();
				if (item != null)
				{
					// Counts the sizes with quantity, not the units; any count above zero allows
					// the increment.
					int quantidadeEncontrada = item.Tamanhos.Where(a => a.Quantidade > 0).Count();
					TamanhoEntrada tamanho = item.Tamanhos.Where(a => a.Tamanho.Posicao == produto.CodigosBarras[0].Tamanho.Posicao).FirstOrDefault();
					if (tamanho != null && quantidadeEncontrada > 0)
						tamanho.Quantidade += 1;
				}
			}
		}

		public static jalriren.entities.Entrada PrepareNewItemByCodigoBarra(jalriren.entities.Entrada entrada, string codigoBarra)
		{
			// The barcode is resolved here only to find the product; PrepareNewItem receives the
			// same code and looks it up again to fill the size.
			CodigoBarra c = Produto.GetCodigoBarra(codigoBarra);

			if (c == null)
				throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarra));

			return PrepareNewItem(entrada, c.Produto.Codigo, codigoBarra);
		}


		#endregion

		#region Salvar

		/// <summary>
		/// Recalcula os Totais da nota
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada Calculate(jalriren.entities.Entrada item)
		{
			// Recomputes each item's quantity and value from its sizes, then drops items with zero
			// quantity and sets the note totals. The same object is mutated and returned, and a
			// null note is returned unchanged.
			jalriren.entities.Config config = Config.Get();
			if (item != null)
			{
				if (item.Itens == null)
					item.Itens = new List<ItemEntrada>();
				string msgErro = "";
				foreach (ItemEntrada itemEntrada in item.Itens)
				{
					// The item quantity is always rebuilt from the sizes, so quantities typed on
					// the item itself are overwritten.
					itemEntrada.Quantidade = itemEntrada.Tamanhos.Sum(a => a.Quantidade);
					if (itemEntrada.Produto.PrecoPorTamanho)
					{
						List<TamanhoEntrada> tamanhosComQuantidade = itemEntrada.Tamanhos.Where(a => a.Quantidade > 0).ToList();
						decimal totalItem = 0;
						decimal valorPreco = 0;

						foreach (int posicao in tamanhosComQuantidade.Select(a => a.Tamanho.Posicao).ToList())
						{
							int? qtd = 0;

							// The product's Ponteiro string holds one digit per size position and
							// picks which of the four prices applies. Example: with Ponteiro
							// "1122", position 3 with quantity 2 reads '2' and adds Preco2 × 2 to
							// the item total.
							int preco = itemEntrada.Produto.Ponteiro.Substring(posicao - 1, 1).ToInt32();

							if (preco == 1)
							{
								valorPreco = itemEntrada.Preco1;
								qtd = itemEntrada.Tamanhos.Where(a => a.Tamanho.Posicao == posicao).FirstOrDefault()?.Quantidade;

								valorPreco *= qtd ?? default(decimal);
							}
							else if (preco == 2)
							{
								valorPreco = itemEntrada.Preco2;
								qtd = itemEntrada.Tamanhos.Where(a => a.Tamanho.Posicao == posicao).FirstOrDefault()?.Quantidade;

								valorPreco *= qtd ?? default(decimal);
							}
							else if (preco == 3)
							{
								valorPreco = itemEntrada.Preco3;
								qtd = itemEntrada.Tamanhos.Where(a => a.Tamanho.Posicao == posicao).FirstOrDefault()?.Quantidade;

								valorPreco *= qtd ?? default(decimal);
							}
							else if (preco == 4)
							{
								valorPreco = itemEntrada.Preco4;
								qtd = itemEntrada.Tamanhos.Where(a => a.Tamanho.Posicao == posicao).FirstOrDefault()?.Quantidade;

								valorPreco *= qtd ?? default(decimal);
							}

							totalItem += valorPreco;
						}
						itemEntrada.Valor = totalItem;
					}
					else
						itemEntrada.Valor = itemEntrada.Preco1 * itemEntrada.Quantidade;
					// When the configuration forbids products without a barcode, each size with
					// quantity must match a registered barcode by product, color and size
					// position.
					if (!config.PermiteProdSemCodBarraES)
					{
						List<CodigoBarra> ListaCodigoBarra = Produto.GetCodigosBarras(itemEntrada.Produto.Codigo);
						foreach (var tamanho in itemEntrada.Tamanhos)
						{
							if (tamanho.Quantidade > 0)
							{
								List<CodigoBarra> listaCodigo =
									ListaCodigoBarra
									.Where(
									a => a.Produto.Codigo.Trim() == itemEntrada.Produto.Codigo.Trim() &&
										a.CorProduto.Codigo.Trim() == itemEntrada.CorProduto.Codigo.Trim() &&
										a.Tamanho.Posicao == tamanho.Tamanho.Posicao).ToList();
								if (!listaCodigo.Any())
								{
									// Both the size and the whole item are zeroed, so the item is
									// removed below even if its other sizes had barcodes. msgErro
									// keeps only the last such message.
									tamanho.Quantidade = 0;
									itemEntrada.Quantidade = 0;
									msgErro = "O produto " + itemEntrada.Produto.Codigo + " cor " + itemEntrada.CorProduto.Codigo + " e tamanho " + tamanho.Tamanho.Nome + " não possui codigo de barras cadastrado e não pode ser inserido";
								}
							}
						}
					}
				}
				// Items zeroed by the user or by the barcode rule disappear here, before the
				// totals are summed.
				item.Itens.RemoveAll(a => a.Quantidade == 0);
				item.Quantidade = item.Itens.Sum(a => a.Quantidade);
				item.Valor = item.Itens.Sum(a => a.Valor);
				if (!config.PermiteProdSemCodBarraES)
					item.errorInfo = msgErro;
			}
			return item;
		}

		/// <summary>
		/// Salvar uma nota de entrada com seus itens.
		/// </summary>
		public static jalriren.entities.Entrada Save(jalriren.entities.Entrada item)
		{
			IEntrada data = Interface.CreateEntrada();

			jalriren.entities.Config config = Config.Get();

			// Verifica se a chave deve ser obrigatório.
			if (config.ChaveEntradaObrigatoria && (string.IsNullOrWhiteSpace(item.NotaFiscal?.NFE?.Chave)
				|| item.NotaFiscal?.NFE?.Chave.Length != 44))
				throw new BusinessException("A chave deve ser informada e deve possuir 44 caracteres!");
														
			#region "Preenchendo Itens"
			// Totals and the barcode rule are applied before the remaining checks, so the checks
			// below see items already pruned.
			item = Calculate(item);
			#endregion

			//Não permite salvar a entrada caso o usuario não informe a tabelaPreco
			if (String.IsNullOrWhiteSpace(item.TabelaPreco.Codigo) && !string.IsNullOrEmpty(item.Codigo))
				throw new BusinessException("Não é possível salvar a entrada, porque a tabela de preços não foi informada.");

			#region Verifica Diferenças do Trânsito e gera uma string contendo tais diferenças.

			// For a stored note, the transit is found by the linked Saida code and the note
			// number, and the items are compared with it.
			if (item.Codigo != null)
			{
				jalriren.entities.Transito transito = Transito.GetByNF(item.Saida.Codigo, item.NotaFiscal.Numero);
				var transferencias = ConvertListEntradaTransito(item.Itens);

				if (transito != null)
				{
					// An empty transit key is turned into null so that it matches a note whose key
					// was never filled.
					if (transito.Transferencia.NFE.Chave == "") transito.Transferencia.NFE.Chave = null;
					if (item.NotaFiscal.NFE.Chave != transito.Transferencia.NFE.Chave)
						throw new Exception("O número da chave digitado não corresponde à chave de Trânsito.");
					// When a transit exists, Notas is replaced by the difference report, so any
					// earlier text is lost.
					item.Notas = VerificaDiferencas(transito.Itens, transferencias);
				}
				// Every item of a stored note must have a positive Preco1, whether or not a
				// transit was found.
				foreach (ItemEntrada itemEntrada in item.Itens)
				{
					if (itemEntrada.Preco1 <= 0)
						throw new Exception("Todos os itens devem possuir um valor.");
				}
			}
			#endregion
			#region Preenche Responsavel para PDV
			// A blank responsible person defaults to the current seller's name; the 25-character
			// limit below is checked on the trimmed value.
			if (string.IsNullOrWhiteSpace(item.Responsavel))
			{
				jalriren.entities.Vendedor v = Vendedor.Get();
				item.Responsavel = v.Nome;
			}

			if (item.Responsavel.Trim().Length > 25)
				throw new BusinessException("O campo 'Responsável' não deve possuir mais que 25 caracteres");

			#endregion

			// Salvando Entrada
			data.Save(item);

			if (item.Itens == null)
				item.Itens = new List<ItemEntrada>();
			// Items without a purchase order number are saved directly; each one gets a back
			// reference to the note first.
			foreach (ItemEntrada itemEntrada in item.Itens.Where(a => string.IsNullOrWhiteSpace(a.NumeroPedidoCompra)))
			{
				itemEntrada.Entrada = item;
				SaveItemEntrada(itemEntrada);
			}

			// Salvando Itens de Compras relacionados com a Nota de Entrada
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			#region Cabeçalho de Notas da Entrada
			// The header text is written only when Notas is still empty.
			if (item.Notas == null || item.Notas.Length <= 0)
			{
				sb.AppendLine("/*------------------------------------------------------------------------------*");
				sb.AppendLine("Diferenças da entrada:");
			}
			#endregion
			// Items tied to a purchase order go through SaveItemEntradaCompras, and any text it
			// returns is gathered into the notes.
			foreach (ItemEntrada itemEntrada in item.Itens.Where(a => !string.IsNullOrWhiteSpace(a.NumeroPedidoCompra)))
			{
				itemEntrada.Entrada = item;
				string temp = SaveItemEntradaCompras(itemEntrada);
				if (!string.IsNullOrWhiteSpace(temp))
				{
					sb.AppendLine(temp);
				}
			}

			// When text was gathered, the notes are closed and the header is saved a second time
			// to store them.
			if (sb.Length > 0)
			{
				sb.AppendLine("*------------------------------------------------------------------------------*/");
				item.Notas = (item.Notas ?? string.Empty) + sb.ToString();
				data.Save(item);
			}

			// Deletando itens removidos
			DeleteItens(item);

			// The note is reloaded so the caller gets the stored values, including the items.
			item = Get(item.Codigo);

			return item;
		}

		/// <summary>
		/// Deleta os itens da nota de entrada que foram retirados caso exista alteração
		/// </summary>
		/// <param name="newItem"></param>
		private static jalriren.entities.Entrada DeleteItens(jalriren.entities.Entrada newItem)
		{
			IEntrada data = Interface.CreateEntrada();

			var oldItem = Get(newItem.Codigo);

			var ListaOldItem = oldItem?.Itens;
			if (ListaOldItem == null)
			{
				ListaOldItem = new List<ItemEntrada>();
			}
			foreach (var item in ListaOldItem)
			{
				int total = 0;
				total = newItem.Itens.Where(
				a => a.Produto.Codigo == item.Produto.Codigo
				&& a.CorProduto.Codigo == item.CorProduto.Codigo).ToList().Count;
				if (total == 0)
					data.DeleteItens(newItem, item);
			}

			jalriren.entities.Entrada nf = null;
			return nf;
		}

		/// <summary>
		/// Salvar uma nota de entrada sem atualizar os itens de compra.
		/// </summary>
		public static jalriren.entities.Entrada SaveOnlyEntrada(jalriren.entities.Entrada item)
		{
			IEntrada data = Interface.CreateEntrada();

			#region "Preenchendo Itens"
			item = Calculate(item);
			#endregion

			#region Preenche Responsavel para PDV
			if (item.Responsavel == null || item.Responsavel == "")
			{
				jalriren.entities.Vendedor v = Vendedor.Get();
				item.Responsavel = v.Nome;
			}
			#endregion

			if (item.Responsavel.Trim().Length > 25)
				throw new BusinessException("O campo 'Responsável' não deve possuir mais que 25 caracteres");

			data.Save(item);

			if (item.Itens == null)
				item.Itens = new List<ItemEntrada>();
			foreach (ItemEntrada itemEntrada in item.Itens)
			{
				itemEntrada.Entrada = item;
				SaveItemEntrada(itemEntrada);
			}

			item = Get(item.Codigo);

			return item;
		}

		#endregion

		#region Itens

		/// <summary>
		///  Salva um Item de Entrada
		/// </summary>
		/// <param name="item"></param>
		public static void SaveItemEntrada(jalriren.entities.ItemEntrada item)
		{
			IEntrada data = Interface.CreateEntrada();
			data.SaveItemEntrada(item);

		}

		/// <summary>
		/// Salva um Item de Entrada
		/// </summary>
		/// <param name="item"></param>
		public static string SaveItemEntradaCompras(jalriren.entities.ItemEntrada item)
		{
			IEntrada data = Interface.CreateEntrada();

			var itensEntrada = GetItens(item.Entrada.Codigo);
			// itemStatus is null when that line was not yet stored for this note.
			ItemEntrada itemStatus = itensEntrada.FirstOrDefault(
					a => a.Entrada.Codigo == item.Entrada.Codigo &&
					a.Produto.Codigo == item.Produto.Codigo &&
					a.CorProduto.Codigo == item.CorProduto.Codigo &&
					a.ItemPedidoCompraLoja == item.ItemPedidoCompraLoja);

			return data.SaveItemEntradaCompras(item, itemStatus);
		}


		#endregion

		#region Especifico

		/// <summary>
		/// Salvar uma nota de entrada com base em um trânsito
		/// </summary>
		/// <param name="codigoTransito"></param>
		/// <returns></returns>
		/// <param name="itensTransito"></param>
		public static jalriren.entities.Entrada SaveNewTransferencia(string codigoTransito, List<ItemTransito> itensTransito)
		{
			// Builds and saves a transfer entry from a transit and the scanned items, then closes
			// the transit. The checks run in order: scanned list present, transit found, transit
			// belonging to this branch, and transit not yet processed.
			jalriren.entities.Config config = Config.Get();

			jalriren.entities.Transito transito = Transito.Get(codigoTransito);

			if (itensTransito == null)
				throw new BusinessException("Não foram encontrados produtos para este romaneio.");
			if (transito == null)
				throw new BusinessException("Não foi possível preparar a entrada, porque o trânsito não pôde ser encontrado.");
			if (transito.Filial.Codigo != config.Filial.Codigo)
				throw new BusinessException("Não é possível dar entrada com base neste trânsito, pois ele não pertence a esta filial.");
			if (transito.IndicaLancamentoLoja)
				throw new BusinessException("Não é possível dar entrada com base neste trânsito, pois ele já foi processado.");
			if (transito.Responsavel == null || transito.Responsavel == string.Empty)
				transito.Responsavel = config.Vendedor.Nome;

			// The report is built before the entry, comparing the transit's own items with the
			// scanned ones.
			string diferencas = VerificaDiferencas(transito.Itens, itensTransito);
			entities.TabelaPreco tp = new entities.TabelaPreco();

			if (transito.TabelaPreco != null)
				tp = transito.TabelaPreco;

			// Quantity and value are summed over all scanned items, including any that the loop
			// below leaves out.
			jalriren.entities.Entrada nf = new jalriren.entities.Entrada
			{
				FilialOrigem = transito.FilialOrigem,
				TabelaPreco = tp,
				Filial = config.Filial,
				Terceiro = transito.Terceiro,
				Emissao = DateTime.Today,
				DataMovimentacao = DateTime.Today,
				Quantidade = itensTransito.Sum(a => a.Quantidade),
				Responsavel = config.Vendedor.Nome,
				Saida = transito.Saida,
				TipoMovimentacao = GetTransferencia("TRANSFERENCIA"),
				NotaFiscal = transito.Transferencia,
				Valor = itensTransito.Sum(a => a.Preco1 * a.Quantidade),
				ValorNaoConferido = 0,
				QuantidadeNaoConferida = 0,
				Itens = new List<ItemEntrada>()
			};

			ItemEntrada itemEntradaAux;
			foreach (ItemTransito itemTransito in itensTransito)
			{
				// Under ProdutoTransf, scanned items linked to a transit are not added as entry
				// items.
				if (config.ProdutoTransf && itemTransito.Transito != null)
				{
				}
				else
				{
					itemEntradaAux = new ItemEntrada
					{
						Entrada = nf,
						Produto = itemTransito.Produto,
						CorProduto = itemTransito.CorProduto,
						EntregaPedido = itemTransito.EntregaPedido,
						Preco1 = itemTransito.Preco1,
						Preco2 = itemTransito.Preco2,
						Preco3 = itemTransito.Preco3,
						Preco4 = itemTransito.Preco4,
						Quantidade = itemTransito.Quantidade,
						CorSortidaTrocada = string.Empty,
						Valor = itemTransito.Valor,
						Tamanhos = new List<TamanhoEntrada>()
					};

					foreach (TamanhoTransito tamanhoTransito in itemTransito.Tamanhos)
					{
						itemEntradaAux.Tamanhos.Add(new TamanhoEntrada { Tamanho = tamanhoTransito.Tamanho, Quantidade = tamanhoTransito.Quantidade });
					}
					nf.Itens.Add(itemEntradaAux);
				}
			}

			nf.Notas = diferencas;
			// The new note has no Codigo, so Save skips its transit comparison and keeps these
			// notes.
			nf = Save(nf);
			Transito.Close(transito.Codigo);

			return nf;
		}

		/// <summary>
		/// Cria uma string com base na lista original e com base na lista bipada. 
		/// </summary>
		/// <param name="listaRomaneio">A lista de itens do romaneio original.</param>
		/// <param name="listaBipada">A lista de itens bipada durante o processo de Entrada de Mercadoria.</param>
		/// <returns>Uma stirng padronizada com as diferenças encontradas no romaneio e no que foi bipado.</returns>
		public static string VerificaDiferencas(List<ItemTransito> listaRomaneio, List<ItemTransito> listaBipada)
		{
			// The scanned list is cloned so that the differences are worked on the clone rather
			// than on the caller's list.
			List<ItemTransito> novaLista = listaBipada.Clone();

			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.AppendLine("==========================================================================");
			builder.AppendLine("Diferença de Itens: ");
			List<ItemTransito> listaDeDiferencas = MontaListaDiferencas(listaRomaneio, novaLista);

			foreach (ItemTransito item in listaDeDiferencas)
			{
				System.Text.StringBuilder builderAux = new System.Text.StringBuilder();
				bool itemNãoConferido = false;

				builderAux.AppendLine("\n--------------------------------------------------------------------------");
				builderAux.AppendFormat("Produto: {0} \t Cor: {1}", item.Produto.Codigo, item.CorProduto.Codigo).AppendLine();

				foreach (TamanhoTransito tamanho in item.Tamanhos)
				{
					if (tamanho.Quantidade > 0)
					{
						builderAux.AppendFormat(" \t Tamanho: {0} \t Existem {1} a mais em relação ao romaneio.", tamanho.Tamanho.Nome, Math.Abs(tamanho.Quantidade)).AppendLine();
						itemNãoConferido = true;
					}
					else if (tamanho.Quantidade < 0)
					{
						builderAux.AppendFormat(" \t Tamanho: {0} \t Faltam {1} itens em relação ao romaneio.", tamanho.Tamanho.Nome, Math.Abs(tamanho.Quantidade)).AppendLine();
						itemNãoConferido = true;
					}
				}
				builderAux.AppendLine("--------------------------------------------------------------------------");

				// Items whose sizes all differ by zero add no block to the report.
				if (itemNãoConferido)
				{
					builder.AppendLine(builderAux.ToString());
				}
			}
			builder.AppendLine("==========================================================================");

			return builder.ToString();
		}

		/// <summary>
		/// Monta a lista de diferenças entre o romaneio original com a lista bipada.
		/// </summary>
		/// <param name="listaRomaneio"></param>
		/// <param name="novaLista"></param>
		/// <returns></returns>
		public static List<ItemTransito> MontaListaDiferencas(List<ItemTransito> listaRomaneio, List<ItemTransito> novaLista)
		{
			foreach (ItemTransito item in listaRomaneio)
			{
				ItemTransito aux = novaLista.Where(a => a.CorProduto.Codigo == item.CorProduto.Codigo && a.Produto.Codigo == item.Produto.Codigo).FirstOrDefault();
				if (aux != null)
				{
					// The matched item is removed and added again at the end, so each romaneio
					// entry is matched against a scanned item at most once.
					novaLista.Remove(aux);
					foreach (TamanhoTransito tamanho in aux.Tamanhos)
					{
						var tamanhoOriginal = item.Tamanhos.Where(a => a.Tamanho.Nome.Trim() == tamanho.Tamanho.Nome.Trim()).FirstOrDefault();
						// The subtraction is lifted to nullable, so ?? applies to the whole
						// difference: when the romaneio has no size with that trimmed name, the
						// difference becomes 0 rather than the scanned quantity.
						tamanho.Quantidade = tamanho.Quantidade - tamanhoOriginal?.Quantidade ?? 0;
						// The item quantity is reduced by each size difference. Example: scanned
						// quantity 5 with size differences +2 and −1 ends at 4.
						aux.Quantidade = aux.Quantidade - tamanho.Quantidade;
					}
					novaLista.Add(aux);
				}
				else
				{
					foreach (TamanhoTransito tamanho in item.Tamanhos)
					{
						// The negation changes the romaneio item itself, which is then put into
						// the result list.
						tamanho.Quantidade = tamanho.Quantidade * -1;
					}
					novaLista.Add(item);
				}
			}
			return novaLista;
		}

		/// <summary>
		/// Converte uma lista de ItemEntrada para uma lista de ItemTransito
		/// </summary>
		/// <param name="listaEntrada"></param>
		/// <returns></returns>
		public static List<ItemTransito> ConvertListEntradaTransito(List<ItemEntrada> listaEntrada)
		{
			List<ItemTransito> novaLista = new List<ItemTransito>();
			foreach (ItemEntrada ie in listaEntrada)
			{
				ItemTransito it = new ItemTransito();
				it.Produto = ie.Produto;
				it.CorProduto = ie.CorProduto;
				it.Quantidade = ie.Quantidade;
				it.Preco1 = ie.Preco1;
				it.Preco2 = ie.Preco2;
				it.Preco3 = ie.Preco3;
				it.Preco4 = ie.Preco4;
				it.Tamanhos = new List<TamanhoTransito>();
				foreach (TamanhoEntrada ts in ie.Tamanhos)
				{
					TamanhoTransito tt = new TamanhoTransito();
					tt.Tamanho = ts.Tamanho;
					tt.Quantidade = ts.Quantidade;
					it.Tamanhos.Add(tt);
				}
				novaLista.Add(it);
			}
			return novaLista;
		}

		/// <summary>
		/// Salvar um nota de entrada com base em itens de compra
		/// </summary>
		/// <param name="notaFiscal"></param>
		/// <param name="itensCompras"></param>
		public static jalriren.entities.Entrada SaveNewCompras(entities.NotaFiscal notaFiscal, List<ItemCompra> itensCompras)
		{
			// Builds an entry from purchase items of one supplier for this branch, records
			// per-size differences from the stored purchase lines in Notas, saves it with
			// SaveOnlyEntrada and then recalculates the purchases.
			jalriren.entities.Config config = Config.Get();

			#region Regras de Negócio

			if (notaFiscal == null)
				throw new BusinessException("Os dados da nota fiscal não foram informados.");
			if (string.IsNullOrWhiteSpace(notaFiscal.Serie?.Codigo))
				throw new BusinessException("A série informada não pôde ser encontrada.");
			if (notaFiscal.Serie?.Especie?.Codigo == null)
				throw new BusinessException("A espécie de série não pode ser encontrada.");
			if (itensCompras == null)
				throw new BusinessException("A lista de itens de compras não pôde ser lida.");
			if (itensCompras.Count == 0)
				throw new BusinessException("Nenhum item de compra pôde ser encontrado.");
			// All items must share one supplier and belong to the configured branch; an empty list
			// is rejected earlier.
			if (itensCompras.Select(a => a.Compra.Terceiro.Codigo).Distinct().Count() > 1)
				throw new BusinessException("Existe mais de um fornecedor distinto nestas compras. Por favor selecione itens de compras de apenas um fornecedor por vez.");
			if (itensCompras.Any(a => a.Compra.Filial.Codigo != config.Filial?.Codigo))
				throw new BusinessException("Exitem itens destinados a outras filiais nestas compras.");

			#endregion

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("/*------------------------------------------------------------------------------*");
			sb.AppendLine("Diferenças da entrada:");

			bool notasAdicionadas = false;
			jalriren.entities.Compra oneCompra = itensCompras[0].Compra;
			List<ItemCompra> itensCompraOriginais = new List<ItemCompra>();

			// Loads the stored lines of each distinct purchase number once and concatenates them,
			// so each item can be compared with its original line.
			foreach (string numeroCompra in itensCompras.Select(a => a.Compra.Numero).Distinct())
				itensCompraOriginais = itensCompraOriginais.Concat(Compra.GetItens(numeroCompra)).ToList();

			#region Montando Entrada Temporária
			jalriren.entities.Entrada nf = new jalriren.entities.Entrada
			{
				Terceiro = oneCompra.Terceiro,
				Filial = config.Filial,
				FilialOrigem = config.Filial,
				Emissao = DateTime.Today,
				DataMovimentacao = null,
				NotaFiscal = notaFiscal,
				Quantidade = itensCompras.Sum(a => a.QuantidadeEntregar),
				QuantidadeNaoConferida = 0,
				ValorNaoConferido = 0,
				Responsavel = config.Vendedor.Nome,
				TipoMovimentacao = GetTransferencia("COMPRAS"),
				Valor = itensCompras.Sum(a => a.ValorEntregar),
				Itens = new List<ItemEntrada>(),
				Por = 2 //Compras
			};
			#endregion

			ItemCompra itemCompraStatusPriceceDoProdutoOriginal;
			bool diferencaEncontradaNoItem;
			ItemEntrada itemEntradaAux;

			#region Adicinando Itens na Nota
			foreach (ItemCompra itemCompra in itensCompras)
			{
				itemCompraStatusPriceceDoProdutoOriginal = itensCompraOriginais.FirstOrDefault(a => a.Compra.Numero == itemCompra.Compra.Numero && a.Item == itemCompra.Item);

				itemEntradaAux = new ItemEntrada
				{
					Entrada = nf,
					Produto = itemCompra.Produto,
					CorProduto = itemCompra.CorProduto,
					EntregaPedido = itemCompra.Entrega,
					Preco1 = itemCompra.Custo1,
					Preco2 = itemCompra.Custo2,
					Preco3 = itemCompra.Custo3,
					Preco4 = itemCompra.Custo4,
					Quantidade = itemCompra.QuantidadeEntregar,
					Valor = itemCompra.Valor,
					CorSortidaTrocada = string.Empty,
					NumeroPedido = itemCompra.Compra.Numero,
					NumeroPedidoCompra = itemCompra.Compra.Numero,
					ItemPedidoCompraLoja = itemCompra.Item,
					Tamanhos = new List<TamanhoEntrada>()
				};

				diferencaEncontradaNoItem = false;

				#region Montando Tamanhos
				foreach (TamanhoCompra tamanhoCompra in itemCompra.Tamanhos)
				{
					var tamanhoItemOriginal = itemCompraStatusPriceceDoProdutoOriginal?.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanhoCompra.Tamanho.Posicao);
					// A size counts as different when its quantity to deliver differs from the
					// stored line for the same size position; the header for a product is written
					// once per item.
					if (tamanhoCompra.QuantidadeEntregar != tamanhoItemOriginal?.QuantidadeEntregar)
					{
						notasAdicionadas = true;
						if (!diferencaEncontradaNoItem)
						{
							sb.AppendFormat("Produto: {0}\t\t\tCor: {1}", itemCompra.Produto.Codigo, itemCompra.CorProduto.Codigo).AppendLine();
							diferencaEncontradaNoItem = true;
						}

						sb.AppendFormat("\tTamanho: {0}\t{1}\tpeça(s) de diferença", tamanhoCompra.Tamanho.Nome, tamanhoCompra.QuantidadeEntregar - tamanhoItemOriginal.QuantidadeEntregar).AppendLine();
						// On any difference the item value is recomputed as quantity × Preco1
						// instead of the purchase line value.
						itemEntradaAux.Valor = itemEntradaAux.Quantidade * itemEntradaAux.Preco1;
					}

					itemEntradaAux.Tamanhos.Add(new TamanhoEntrada { Tamanho = tamanhoCompra.Tamanho, Quantidade = tamanhoCompra.QuantidadeEntregar });
				}
				#endregion

				//Preenche o VO em memoria para o evento "Calculate" funcionar.
				ItemEntrada itemOriginal = nf.Itens.FirstOrDefault(a => a.Produto.Codigo == itemEntradaAux.Produto.Codigo && a.CorProduto.Codigo == itemEntradaAux.CorProduto.Codigo);
				if (itemOriginal == null)
					nf.Itens.Add(itemEntradaAux);
				else
				{
					itemOriginal.Quantidade += itemEntradaAux.Quantidade;
					itemOriginal.Valor += itemEntradaAux.Valor;
					foreach (TamanhoEntrada tamanho in itemOriginal.Tamanhos)
					{
						TamanhoEntrada tamanhoAux = itemEntradaAux.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao);
						tamanho.Quantidade += tamanhoAux.Quantidade;
					}
					// Preco1 becomes the average unit cost. Example: 2 units worth 20 merged with
					// 3 units worth 60 give Valor 80, Quantidade 5 and Preco1 16.
					itemOriginal.Preco1 = itemOriginal.Valor / itemOriginal.Quantidade;
				}
			}
			#endregion

			#region Preenche campo notas da Entrada
			if (notasAdicionadas)
			{
				sb.AppendLine("*------------------------------------------------------------------------------*/");
				nf.Notas = sb.ToString();
			}
			#endregion

			// The note value is set again from the merged items, as quantity × Preco1 summed over
			// them.
			nf.Valor = nf.Itens.Sum(a => a.Quantidade * a.Preco1);
			nf = SaveOnlyEntrada(nf);
			// Runs only after the entry is saved, so Compra.Calculate sees the purchases with this
			// delivery recorded.
			Close(itensCompras);
			return nf;
		}

		public static void Close(List<ItemCompra> itensCompra)
		{
			foreach (ItemCompra itemCompra in itensCompra)
			{
				Compra.Calculate(itemCompra);
			}
		}

		/// <summary>
		/// Cancela uma Entrada
		/// </summary>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada SetCancelada(string codigo)
		{
			IEntrada data = Interface.CreateEntrada();

			jalriren.entities.Entrada nf = Get(codigo);
			// The purchase reversal runs whatever the note's status is.
			foreach (ItemEntrada itemEntrada in nf.Itens.Where(a => !string.IsNullOrWhiteSpace(a.NumeroPedidoCompra)))
			{
				ItemCompra item = new ItemCompra();
				List<ItemCompra> lstItensCompra = Compra.GetItens(itemEntrada.NumeroPedidoCompra);
				item.Produto = itemEntrada.Produto;
				item.CorProduto = itemEntrada.CorProduto;
				item.Compra = new jalriren.entities.Compra { Numero = itemEntrada.NumeroPedidoCompra };
				// Quantities are negated so that Compra.Calculate subtracts what this entry had
				// delivered. The matching purchase line is found only by product and color.
				item.QuantidadeEntregar = itemEntrada.Quantidade * -1;
				var itemLoja = lstItensCompra.FirstOrDefault(a => a.Produto.Codigo == itemEntrada.Produto.Codigo && a.CorProduto.Codigo == itemEntrada.CorProduto.Codigo);
				item.Custo1 = itemLoja.Custo1;
				item.Item = itemLoja.Item;
				item.Tamanhos = new List<TamanhoCompra>();

				foreach (var tamanho in itemEntrada.Tamanhos)
				{
					int difTamanho = tamanho.Quantidade * -1;
					item.Tamanhos.Add(new TamanhoCompra { QuantidadeEntregar = difTamanho, Tamanho = tamanho.Tamanho });
				}
				Compra.Calculate(item);
			}

			//Se a Entrada está conferida ou encerrada, não cancela nem zera os itens
			if (nf.Status != StatusMovimentacao.Conferido && nf.Status != StatusMovimentacao.Encerrado)
			{
				// The header is cancelled first, then each item is saved with zero quantity,
				// prices and sizes.
				data.SetCancelada(codigo);
				if (nf.Itens != null)
					nf.Itens.ForEach(

						itemEntrada =>
						{
							itemEntrada.Quantidade = 0;
							itemEntrada.Valor = 0;
							itemEntrada.Preco1 = 0;
							itemEntrada.Preco2 = 0;
							itemEntrada.Preco3 = 0;
							itemEntrada.Preco4 = 0;
							itemEntrada.Tamanhos.ForEach(tamanhoEntrada => { tamanhoEntrada.Quantidade = 0; });

							data.SaveItemEntrada(itemEntrada);
						}
						);
			}

			// The transit found for this entry is reopened, so it can be received again.
			jalriren.entities.Transito transito = Transito.GetByCodigoEntrada(codigo);
			if (transito != null)
			{
				Transito.Reopen(transito.Codigo);
			}
			nf = Get(codigo);
			return nf;
		}

		/// <summary>
		/// Conferir a Entrada
		/// </summary> 
		/// <param name="codigo"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada SetConferida(string codigo)
		{
			IEntrada data = Interface.CreateEntrada();

			jalriren.entities.Entrada nf = Get(codigo);
			// A note without a price table cannot be checked; only an open note changes status,
			// and the reloaded note is returned either way.
			if (string.IsNullOrWhiteSpace(nf.TabelaPreco.Codigo))
				throw new Exception("Tabela de preço não encontrada, edite a entrada e inclua uma tabela para prosseguir!");
			if (nf.Status == StatusMovimentacao.Aberto)
				data.SetConferida(codigo);
			nf = Get(codigo);

			return nf;
		}

		/// <summary>
		/// Encerrar a Entrada
		/// </summary>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public static jalriren.entities.Entrada SetEncerrada(string codigo)
		{
			IEntrada data = Interface.CreateEntrada();

			jalriren.entities.Entrada nf = Get(codigo);
			// As in SetConferida, closing requires a price table on the stored note.
			if (string.IsNullOrWhiteSpace(nf.TabelaPreco.Codigo))
				throw new Exception("Tabela de preço não encontrada, edite a entrada e inclua uma tabela para prosseguir!");

			if (nf.Status != StatusMovimentacao.Aberto || nf.Status != StatusMovimentacao.Pendente)
				data.SetEncerrada(codigo);
			nf = Get(codigo);
			return nf;
		}

		/// <summary>
		/// Looks up a movement type by name; this class uses "TRANSFERENCIA" for transits and
		/// "COMPRAS" for purchases.
		/// </summary>
		public static TipoMovimentacao GetTransferencia(string nome)
		{
			IEntrada data = Interface.CreateEntrada();
			return data.GetTransferencia(nome);
		}

		/// <summary>
		/// Adiciona um produto na entrada Cega
		/// </summary>
		/// <param name="codigo"></param>
		/// <param name="cor"></param>
		/// <param name="codigoTabelaPreco"></param>
		/// <param name="listaProdutos"></param>
		/// <returns></returns>
		public static List<ItemTransito> AddProdutoCega(string codigo, string cor, string codigoTabelaPreco, List<ItemTransito> listaProdutos, decimal? precoOriginal)
		{
			jalriren.entities.Config config = Config.Get();

			jalriren.entities.Produto produto = Produto.GetByCodigoProdutoOrCodigoBarra(codigo);

			if (produto == null)
				throw new Exception("Produto não encontrado!");

			// A barcode found on the product overrides the color passed in.
			if (produto.CodigosBarras.Count > 0) cor = produto.CodigosBarras.FirstOrDefault().CorProduto.Codigo;

			List<ItemTransito> lst = new List<ItemTransito>();

			// Without a price table, the default table of the sales operation from the
			// configuration is used.
			if (codigoTabelaPreco == null) codigoTabelaPreco = config.OperacaoVenda.TabelaPadrao.Codigo;

			jalriren.entities.Preco preco = Preco.Get(codigoTabelaPreco, produto.Codigo);

			if (precoOriginal != null)
			{
				if (preco == null)
					preco = new jalriren.entities.Preco();
				// A given original price replaces Preco1, creating an empty price when none was
				// found for the table.
				preco.Preco1 = precoOriginal.Value;
			}

			CorProduto corSelecionada = new CorProduto();
			if (cor == null)
				corSelecionada = produto.CoresProdutos.FirstOrDefault();

			foreach (CorProduto cores in produto.CoresProdutos)
			{
				if (cores.Codigo == cor)
				{
					corSelecionada = cores;
					break;
				}
			}

			// When no color was chosen, the placeholder CorProduto has a null Codigo and the scan
			// is rejected.
			if (corSelecionada.Codigo == null)
				throw new Exception("Cor não encontrada para o produto selecionado.");

			if (listaProdutos.Count == 0)
			{
				ItemTransito itemTransito = BuildItemCega(produto, preco, corSelecionada);
				lst.Add(itemTransito);
			}
			else
			{
				// A non-empty list is changed in place and returned, so the caller's list and the
				// result are the same object.
				lst = listaProdutos;
				ItemTransito itemTransito = lst.Where(a => a.Produto.Codigo == produto.Codigo && a.CorProduto.Codigo == corSelecionada.Codigo).FirstOrDefault();
				if (itemTransito != null)
				{
					// A product scanned without a barcode can appear only once; scans by barcode
					// add one unit to the barcode's size and recompute the value.
					if (produto.CodigosBarras.Count == 0)
						throw new Exception("Esse produto já foi bipado!");
					else
					{
						itemTransito.Quantidade += 1;
						itemTransito.Valor = itemTransito.Quantidade * itemTransito.Preco1;
						CodigoBarra codigoBarras = produto.CodigosBarras.FirstOrDefault();
						TamanhoTransito tamanhoTransito = itemTransito.Tamanhos.Where(a => a.Tamanho.Nome == codigoBarras.Tamanho.Nome).FirstOrDefault();
						tamanhoTransito.Quantidade += 1;
					}
				}
				else
				{
					ItemTransito itemTransitoAux = BuildItemCega(produto, preco, corSelecionada);
					lst.Add(itemTransitoAux);
				}
			}
			return lst;
		}

		/// <summary>
		/// Lists every size of the product's grade at zero. When the product carries a barcode,
		/// that barcode's size starts at 1 and the value equals Preco1; missing prices default to
		/// 0.
		/// </summary>
		private static ItemTransito BuildItemCega(jalriren.entities.Produto produto, jalriren.entities.Preco preco, CorProduto corSelecionada)
		{

			ItemTransito item = new ItemTransito();
			item.Tamanhos = new List<TamanhoTransito>();
			item.Produto = produto;
			item.CorProduto = corSelecionada;
			item.Preco1 = preco?.Preco1 ?? 0;
			item.Preco2 = preco?.Preco2 ?? 0;
			item.Preco3 = preco?.Preco3 ?? 0;
			item.Preco4 = preco?.Preco4 ?? 0;
			foreach (Tamanho tam in produto.Grade.Tamanhos)
			{
				TamanhoTransito tamanhoTransito = new TamanhoTransito();
				tamanhoTransito.Tamanho = tam;
				tamanhoTransito.Quantidade = 0;
				item.Tamanhos.Add(tamanhoTransito);
			}
			if (produto.CodigosBarras.Count > 0)
			{
				item.Quantidade += 1;
				item.Valor = item.Quantidade * item.Preco1;
				CodigoBarra codigoBarras = produto.CodigosBarras.FirstOrDefault();
				TamanhoTransito tamanhoTransito = item.Tamanhos.Where(a => a.Tamanho.Nome == codigoBarras.Tamanho.Nome).FirstOrDefault();
				tamanhoTransito.Quantidade += 1;
			}
			return item;
		}

		/// <summary>
		/// Replaces the four prices of each item with those from the given price table for its
		/// product and color. It changes the items in place without recomputing their values, which
		/// Calculate does later.
		/// </summary>
		public static List<ItemEntrada> RecalculaPrecos(string codigo, List<ItemEntrada> lista)
		{
			foreach (var item in lista)
			{
				List<decimal> Precos = Preco.GetPrecos(codigo, item.Produto.Codigo, item.CorProduto.Codigo);
				item.Preco1 = Precos[0];
				item.Preco2 = Precos[1];
				item.Preco3 = Precos[2];
				item.Preco4 = Precos[3];
			}
			return lista;
		}
		#endregion
	}
}
