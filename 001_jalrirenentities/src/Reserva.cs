/*
 * Plain property bags describing a reservation, its items, reservation types, sales lines and
 * terminal types, with no logic of their own. A Reserva holds ReservaItem entries, and each item
 * holds its own size list. Totals are stored as set, and nothing here computes them from the items
 * or checks that they match.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities {
    public class Reserva {
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public Filial Filial { get; set; }
        public Cliente Cliente { get; set; }
        public DateTime Emissao { get; set; }
        /// <summary>
        /// Retorno and Encerramento are nullable and may stay unset, while Emissao always carries a
        /// value.
        /// </summary>
        public DateTime? Retorno { get; set; }
        public DateTime? Encerramento { get; set; }
        public int QuantidadeTotal { get; set; }
        public Decimal ValorTotal { get; set; }
        /// <summary>
        /// Itens has no initializer, so it is null until assigned.
        /// </summary>
        public List<ReservaItem> Itens { get; set; }
        public TabelaPreco TabelaPreco { get; set; }
        public TipoReserva TipoReserva { get; set; }
        public string Observacao { get; set; }
    }

    public class ReservaItem {
        public Guid ID { get; set; }
        public Produto Produto { get; set; }
        public CorProduto CorProduto { get; set; }
        public Decimal Preco { get; set; }
        public int Quantidade { get; set; }
        public Decimal Valor { get; set; }
        /// <summary>
        /// Tamanhos is likewise null until assigned.
        /// </summary>
        public List<TamanhoReserva> Tamanhos { get; set; }
    }

    public class TipoReserva {
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }

    public class VendaLinha {
        public string Ticket { get; set; }
        public string Vendedor { get; set; }
        public string Linha { get; set; }
        public int Quantidade { get; set; }
        public int QuantidadeTrocas { get; set; }
        public Decimal Total { get; set; }
        public bool Trocas { get; set; }
    }

    public class TipoTerminal
    {
        /// <summary>
        /// Here Codigo is a Guid, unlike TipoReserva's string Codigo, and Cod is a separate string.
        /// </summary>
        public Guid Codigo { get; set; }
        public string Nome { get; set; }
        public string Cod { get; set; }
    }
}
