/*
 * Describes one item of a Consumivel: its keys, linked product, color, fiscal item and Sefaz data,
 * quantity, discounts, freight, four prices, value, unit price, sizes and order references. Each
 * property reads or writes its field directly; nothing is computed or checked, so callers must
 * keep the numbers consistent. The reference-typed properties and the two Guid keys are virtual
 * and can be overridden by a subclass, while the scalar ones cannot.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities;

public class ItemConsumivel
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Guid codigo;

	/// <summary>
	/// Stored apart from the consumivel reference; no code here keeps the two matching, so changing
	/// one leaves the other as it was.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Guid codigoConsumivel;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Consumivel consumivel;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Produto produto;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private ItemFiscal itemFiscal;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private CorProduto corProduto;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int quantidade;

	/// <summary>
	/// Both discounts are nullable and independent: null means no value, distinct from zero, and
	/// nothing here derives one from the other or applies either to Valor.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal? desconto;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal? descontoPercentual;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal frete;

	/// <summary>
	/// The four prices, Valor and Unitario are separate fields; none is calculated from Quantidade
	/// or the others, so Quantidade 3 and Unitario 10 do not make Valor 30 unless a caller sets it.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal preco1;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal preco2;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal preco3;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal preco4;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal valor;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal unitario;

	/// <summary>
	/// Starts null because the constructor creates no list; the setter stores the caller's list
	/// reference, so later changes to that list show here.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private List<TamanhoConsumivel> tamanhos;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string corSortidaTrocada;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string numeroPedidoCompra;

	/// <summary>
	/// The three order numbers are strings and the store order item is an int; nothing here links
	/// them to each other or checks them.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string numeroPedido;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string numeroPedidoCompraLoja;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int itemPedidoCompraLoja;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string grade;

	/// <summary>
	/// Nullable, so an item with no delivery date stores null rather than DateTime.MinValue.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private DateTime? entregaPedido;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private ConsumivelSefaz consumivelSefaz;

	/// <summary>
	/// Nullable so that no exception value can be told apart from 0.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int? excecaoImposto;

	/// <summary>
	/// Virtual so a subclass can override it; the non-virtual properties such as Quantidade can
	/// only be hidden, not overridden.
	/// </summary>
	public virtual Guid Codigo
	{
		get
		{
			return codigo;
		}
		set
		{
			codigo = value;
		}
	}

	public virtual Guid CodigoConsumivel
	{
		get
		{
			return codigoConsumivel;
		}
		set
		{
			codigoConsumivel = value;
		}
	}

	public virtual Consumivel Consumivel
	{
		get
		{
			return consumivel;
		}
		set
		{
			consumivel = value;
		}
	}

	public virtual Produto Produto
	{
		get
		{
			return produto;
		}
		set
		{
			produto = value;
		}
	}

	public virtual ItemFiscal ItemFiscal
	{
		get
		{
			return itemFiscal;
		}
		set
		{
			itemFiscal = value;
		}
	}

	public virtual CorProduto CorProduto
	{
		get
		{
			return corProduto;
		}
		set
		{
			corProduto = value;
		}
	}

	public int Quantidade
	{
		get
		{
			return quantidade;
		}
		set
		{
			quantidade = value;
		}
	}

	public decimal? Desconto
	{
		get
		{
			return desconto;
		}
		set
		{
			desconto = value;
		}
	}

	public decimal? DescontoPercentual
	{
		get
		{
			return descontoPercentual;
		}
		set
		{
			descontoPercentual = value;
		}
	}

	public decimal Frete
	{
		get
		{
			return frete;
		}
		set
		{
			frete = value;
		}
	}

	public decimal Preco1
	{
		get
		{
			return preco1;
		}
		set
		{
			preco1 = value;
		}
	}

	public decimal Preco2
	{
		get
		{
			return preco2;
		}
		set
		{
			preco2 = value;
		}
	}

	public decimal Preco3
	{
		get
		{
			return preco3;
		}
		set
		{
			preco3 = value;
		}
	}

	public decimal Preco4
	{
		get
		{
			return preco4;
		}
		set
		{
			preco4 = value;
		}
	}

	public decimal Valor
	{
		get
		{
			return valor;
		}
		set
		{
			valor = value;
		}
	}

	public decimal Unitario
	{
		get
		{
			return unitario;
		}
		set
		{
			unitario = value;
		}
	}

	public virtual List<TamanhoConsumivel> Tamanhos
	{
		get
		{
			return tamanhos;
		}
		set
		{
			tamanhos = value;
		}
	}

	public string CorSortidaTrocada
	{
		get
		{
			return corSortidaTrocada;
		}
		set
		{
			corSortidaTrocada = value;
		}
	}

	public string NumeroPedidoCompra
	{
		get
		{
			return numeroPedidoCompra;
		}
		set
		{
			numeroPedidoCompra = value;
		}
	}

	public string NumeroPedido
	{
		get
		{
			return numeroPedido;
		}
		set
		{
			numeroPedido = value;
		}
	}

	public string NumeroPedidoCompraLoja
	{
		get
		{
			return numeroPedidoCompraLoja;
		}
		set
		{
			numeroPedidoCompraLoja = value;
		}
	}

	public int ItemPedidoCompraLoja
	{
		get
		{
			return itemPedidoCompraLoja;
		}
		set
		{
			itemPedidoCompraLoja = value;
		}
	}

	public string Grade
	{
		get
		{
			return grade;
		}
		set
		{
			grade = value;
		}
	}

	public DateTime? EntregaPedido
	{
		get
		{
			return entregaPedido;
		}
		set
		{
			entregaPedido = value;
		}
	}

	public virtual ConsumivelSefaz ConsumivelSefaz
	{
		get
		{
			return consumivelSefaz;
		}
		set
		{
			consumivelSefaz = value;
		}
	}

	public int? ExcecaoImposto
	{
		get
		{
			return excecaoImposto;
		}
		set
		{
			excecaoImposto = value;
		}
	}

	/// <summary>
	/// Leaves keys at Guid.Empty, numbers at zero, and nullable values and all references, Tamanhos
	/// included, null.
	/// </summary>
	public ItemConsumivel()
	{
	}
}
