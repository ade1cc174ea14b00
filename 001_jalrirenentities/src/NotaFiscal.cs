/*
 * Holds one fiscal note as a plain data object: its header, parties, totals, cancellation state,
 * electronic-note details, items and payments. The three-argument constructor builds the series
 * and branch from their codes alone. Alias properties near the end read and write the same storage
 * as the main properties. Their setters create a missing series or nature of operation before
 * assigning the code, so callers can set codes on a freshly built note.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities {
    public class NotaFiscal {
        /// <summary>
        /// Leaves every reference member null, so Serie, Filial, Itens and the rest must be
        /// assigned or null-checked before use.
        /// </summary>
        public NotaFiscal() {
        }
        
        /// <summary>
        /// Only the codes are filled in; every other member of the new SerieNF and Filial keeps its
        /// default. For example, ("123", "1", "01") gives Numero "123", Serie.Codigo "1" and
        /// Filial.Codigo "01".
        /// </summary>
        public NotaFiscal(string numero, string serie, string codigoFilial) {
            Numero = numero;
            Serie = new SerieNF { Codigo = serie };
            Filial = new Filial { Codigo = codigoFilial };
        }

        public string NumeroDescarte { get; set; }

        public Guid ID { get; set; }

        public string Numero { get; set; }

        public int ErrosEnvioSAT { get; set; }

        public SerieNF Serie { get; set; }

        public bool? IndicaPresencial { get; set; }

        public string NumeroModeloFiscal { get; set; }

        public string CodSerieSintegra { get; set; }

        public string IDCFSAT { get; set; }

        public Guid? ConsumivelID { get; set; }

        public string IDEquipamentoSAT { get; set; }

        public Guid? ComplementarID { get; set; }

        public virtual Cliente Cliente { get; set; }

        public virtual Terceiro Terceiro { get; set; }

        public virtual Filial Filial { get; set; }

        public string Ticket { get; set; }

        public virtual NaturezaOperacao NaturezaOperacao { get; set; }

        public virtual Transportadora Transportadora { get; set; }

        public DateTime Emissao { get; set; }

        public DateTime? DataAutorizacao { get; set; }

        public string Referencia { get; set; }

        public DateTime? DataMovimentacao { get; set; }

        public virtual VolumeNotaFiscal Volume { get; set; }

        public int Quantidade { get; set; }

        public virtual PesoNotaFiscal Peso { get; set; }

        public virtual TipoFrete? TipoFrete { get; set; }

        public decimal ValorFrete { get; set; }

        public decimal ValorSeguro { get; set; }

        public decimal ValorItens { get; set; }

        public decimal Desconto { get; set; }

        public decimal Encargo { get; set; }

        public decimal ValorTroca { get; set; }

        /// <summary>
        /// Stored as given: nothing in this class derives it from ValorItens, Desconto, Encargo,
        /// ValorFrete or ValorSeguro, so callers must keep it consistent.
        /// </summary>
        public decimal Valor { get; set; }

        public string Notas { get; set; }

        public string Romaneio { get; set; }

        public bool IndicaImpressa { get; set; }

        public bool IndicaCancelada { get; set; }

        public DateTime? DataCancelamento { get; set; }

        public int QuantidadeCancelada { get; set; }

        public decimal ValorCancelado { get; set; }

        public bool IndicaConsumidor { get; set; }

        public string URLNota { get; set; }

        public virtual OrigemNotaFiscal? Origem { get; set; }

        public virtual NFENotaFiscal NFE { get; set; }

        public virtual Terminal Terminal { get; set; }

        /// <summary>
        /// Neither constructor creates these lists, so Itens and Pagamentos are null until
        /// assigned.
        /// </summary>
        public virtual List<ItemNotaFiscal> Itens { get; set; }

        public virtual List<Pagamento> Pagamentos { get; set; }

        public string PDFFile { get; set; }

        public string Xml { get; set; }

        public string XmlCancelamento { get; set; }

        public bool XmlSatEnviadoMigrate { get; set; }

        public bool CancelamentoXmlSatEnviadoMigrate { get; set; }

        public string Cpf { get; set; }

        public bool Ativo { get; set; }

        public string Motivo { get; set; }

        public int FreteAPagar { get; set; }

        public class VolumeNotaFiscal {
            public VolumeNotaFiscal() {
            }

            public int Quantidade { get; set; }

            public string Tipo { get; set; }

            public string Marca { get; set; }
        }

        public class PesoNotaFiscal {
            public PesoNotaFiscal() {
            }

            public double Bruto { get; set; }

            public double Liquido { get; set; }
        }

        public class NFENotaFiscal {
            public NFENotaFiscal() {
            }

            /// <summary>
            /// Has its own DataAutorizacao, separate from the note's DataAutorizacao, and nothing
            /// here keeps the two in step.
            /// </summary>
            public TipoEmissaoNFENotaFiscal TipoEmissao { get; set; }

            public string Chave { get; set; }

            public string ProtocoloAutorizacao { get; set; }

            public DateTime? DataAutorizacao { get; set; }

            public string Status { get; set; }

            public string MotivoCancelamento { get; set; }

            public string ProtocoloCancelamento { get; set; }

            public DateTime? DataContingencia { get; set; }

            public string JustificativaContingencia { get; set; }
        }

        /// <summary>The names the goods-in screens give the note's series, issue and movement dates and CFOP.</summary>
        public string NroSerieNF { get { return Serie?.Codigo; } set { (Serie = Serie ?? new SerieNF()).Codigo = value; } }
        /// <summary>
        /// These aliases share storage with Emissao and DataMovimentacao, so writing either name
        /// changes the other.
        /// </summary>
        public DateTime DataEmissao { get { return Emissao; } set { Emissao = value; } }
        public DateTime? DataEntradaSaida { get { return DataMovimentacao; } set { DataMovimentacao = value; } }
        public CFOP CFOP
        {
            // Builds a new CFOP on every read, so edits to the returned object are not stored
            // back. It returns null when NaturezaOperacao or its CFOP is null; a code "A1" reads
            // back as a CFOP with Codigo "A1".
            get { return NaturezaOperacao?.CFOP == null ? null : new CFOP { Codigo = NaturezaOperacao.CFOP }; }
            // Creates NaturezaOperacao if it is missing and copies only the code. Assigning null
            // stores a null code but keeps the NaturezaOperacao object.
            set { (NaturezaOperacao = NaturezaOperacao ?? new NaturezaOperacao()).CFOP = value?.Codigo; }
        }

        /// <summary>Kind of sale of the note (20: goods received from a supplier).</summary>
        public int TipoVenda { get; set; }
    }
}
