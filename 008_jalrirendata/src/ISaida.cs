/*
 * Declares reads and writes for Saida records and their ItemSaida and ItemSaidaOrigem rows. Count,
 * GetAll and GetQuery share one filter list, and one GetAll overload adds sort and paging
 * arguments. Writes take two forms: Save and SaveItemSaida take entity objects, while SaveSaida
 * and SaveSaidaProduto take each value as an argument and return Data.TableControl.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ISaida
    {
        /// <summary>
        /// Get-only: callers can read the string but not replace it.
        /// </summary>
        string Query { get; }        
        int Count(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        Saida Get(string codigo);
        Saida GetByNF(string numero, string serie);
        List<Saida> GetAll();
        List<Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        List<Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortexpression, int skip, int take);
        List<Saida> GetAllPendente();
        List<ItemSaida> GetItens(string codigo);
        List<ItemSaidaOrigem> GetItensOrigem(string codigo);
        string GetQuery(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        void Save(Saida item);
        void SaveItemSaida(ItemSaida item);
        void SaveItemSaidaOrigem(ItemSaidaOrigem item);
        /// <summary>
        /// Twenty arguments, opening with eight strings in a row and later two adjacent bools, so a
        /// misplaced argument of the same type still compiles.
        /// </summary>
        Data.TableControl SaveSaida(string romaneioProduto, string filial, string codigoTabPreco, string tipoEntradaSaida, string filialDestino, string numeroNfTransferencia, string serieNf, string responsavel, bool indicaDevolucao, string fornecedorDevolucao, DateTime? emissao, string obs, int qtdeTotal, decimal valorTotal, decimal fatorPreco, string statusTransito, bool saidaEncerrada, bool saidaCancelada, string sugestaoTransferencia, int lxStatusSaida);
        /// <summary>
        /// Five decimals in a row, preco1 through preco4 and then valor, are easy to transpose;
        /// sizes arrive as a List&lt;int&gt;.
        /// </summary>
        Data.TableControl SaveSaidaProduto(string romaneioProduto, string filial, string produto, string corProduto, decimal preco1, decimal preco2, decimal preco3, decimal preco4, decimal valor, int qtdeSaida, string corSortidaTrocada, string pedidoCompra, string pedido, string ljPedidoCompra, int ljItemPedido, DateTime? entregaPedido, List<int> listTamanhos);
        void SetCancelada(string codigo);
        void SetEncerrada(string codigo);
        /// <summary>
        /// tipoFrete and volume are strings here, while IPedido.GenerateTicket takes them as int;
        /// peso is decimal? and the result is an int.
        /// </summary>
        int GerarNotaSaida(string filial, string romaneio, string serie, string natureza, string informacaoAdicional, Transportadora transportadora, decimal? peso, string tipoFrete, string volume, decimal frete);
        int UpdatePDF(string pdfFile, string romaneio, string filial);
        /// <summary>
        /// GetQueryDeleteItens takes this same Saida and ItemSaida pair.
        /// </summary>
        void DeleteItens(Saida item, ItemSaida itemSaida);
        string GetQueryDeleteItens(Saida item, ItemSaida itemSaida);
        void DeleteItensOrigem(string codigo);
    }
}
