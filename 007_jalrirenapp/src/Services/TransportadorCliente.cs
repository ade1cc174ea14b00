/*
 * Clients of the goods-in (Entrada) screen for the carrier, the sizes counted and the receipt's note,
 * over the existing data of the store (IEntidadeAuxiliar, biz.Entrada). The token is carried, not needed.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.comm
{
    public class TransportadorCliente
    {
        /// <summary>The position of a size (given by position or name) among the sizes of the lines.</summary>
        public object getTamanhoValue(List<ItemEntrada> itens, object tamanhoNCodigo)
        {
            string valor = tamanhoNCodigo?.ToString().Trim();
            var tamanho = itens.Where(i => i.Tamanhos != null).SelectMany(i => i.Tamanhos).Select(t => t.Tamanho)
                .FirstOrDefault(t => t != null && (t.Posicao.ToString() == valor || t.Nome?.Trim() == valor));
            return tamanho != null ? tamanho.Posicao : tamanhoNCodigo;
        }

        /// <summary>
        /// The quantities to count on the product's lines: one for each size where the product keeps its
        /// quantities by size, else one for the whole line.
        /// </summary>
        public List<ItemEntrada> GetControlaTamanho(List<ItemEntrada> itens, string codigoProduto, string token, string codigoEntrada, string codigoFilial)
        {
            foreach (var item in itens.Where(i => i.Produto?.Codigo == codigoProduto))
            {
                if (item.Produto.ControlaTamanho)
                    item.Quantidades = item.Tamanhos.Select(t => new Quantidade { Codigo = codigoEntrada, Tamanho = t.Tamanho, Quantidade = t.Quantidade, EntradaSaida = EntradaSaida.Entrada, Ativo = true }).ToList();
                else
                    item.Quantidades = new List<Quantidade> { new Quantidade { Codigo = codigoEntrada, Quantidade = item.Quantidade, EntradaSaida = EntradaSaida.Entrada, Ativo = true } };
            }
            return itens;
        }

        /// <summary>The code of the carrier with this CNPJ, or null when the store has none.</summary>
        public string GetCodigoTransportador(string cnpj)
        {
            string numeros = new string((cnpj ?? "").Where(char.IsDigit).ToArray());
            return jalriren.biz.Interface.CreateEntidadeAuxiliar().GetAllTransportadora()
                .FirstOrDefault(t => new string((t.CNPJ ?? "").Where(char.IsDigit).ToArray()) == numeros)?.Codigo;
        }
    }

    /// <summary>Where goods received can be booked: the store's entry movement types.</summary>
    public class DepositoClient
    {
        public List<TipoMovimentacao> GetAllClassificacoesDeposito(string token)
        {
            return new[] { "COMPRAS", "TRANSFERENCIA" }.Select(jalriren.biz.Entrada.GetTransferencia).Where(t => t != null)
                .GroupBy(t => t.Codigo).Select(g => g.First()).ToList();
        }
    }

    public class NotaFiscalClient
    {
        /// <summary>The note a transfer receipt starts with (biz.Entrada.PrepareNew's).</summary>
        public NotaFiscal PrepareNewTransferencia(string token)
        {
            return jalriren.biz.Entrada.PrepareNew().NotaFiscal;
        }
    }
}
