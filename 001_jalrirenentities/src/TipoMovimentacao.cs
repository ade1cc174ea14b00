/*
 * Ties a movement type's code, name and indicator to two NaturezaOperacao references and a
 * TipoBaixaOperacao.
 */
namespace jalriren.entities;

public class TipoMovimentacao
{
	public string Codigo
	{
		get;
		set;
	}

	public string Nome
	{
		get;
		set;
	}

	public IndicaTipoMovimentacao Indicador
	{
		get;
		set;
	}

	/// <summary>
	/// The two NaturezaOperacao references are independent and null until assigned, and nothing in
	/// this class chooses between them.
	/// </summary>
	public NaturezaOperacao NaturezaOperacaoEstadual
	{
		get;
		set;
	}

	public NaturezaOperacao NaturezaOperacaoInterestadual
	{
		get;
		set;
	}

	/// <summary>How the movement takes the stock down.</summary>
	public TipoBaixaOperacao TipoBaixaOperacao
	{
		get;
		set;
	}
}
