using System;
using System.Collections.Generic;

/// <summary>
/// Namespace das entidades do sistema
/// </summary>
namespace jalriren.entities
{
    #region Classes
    /// <summary>
    /// Classe que descreve a Saida
    /// </summary>
    public class Saida
    {
        #region Propriedades
        /// <summary>
        /// Codifgo de controle da entidade
        /// </summary>
        public string Codigo {get;set;}
     
        /// <summary>
        /// Filial de vinculo da saida
        /// </summary>
        public virtual jalriren.entities.Filial Filial { get; set; }
  
        /// <summary>
        /// Tabela de preco vinculada a saida
        /// </summary>
        public virtual jalriren.entities.TabelaPreco TabelaPreco { get; set; }
     
        /// <summary>
        /// Tipo de movimentcao de vinculo da saida
        /// </summary>
        public virtual jalriren.entities.TipoMovimentacao TipoMovimentacao { get; set; }
    
        /// <summary>
        /// Filial de destino, quando for uma transferencia ou entrada na Filial
        /// </summary>
        public virtual jalriren.entities.Filial FilialDestino { get; set; }
       
        /// <summary>
        /// Nota fiscal vinculada a saida
        /// </summary>
        public virtual jalriren.entities.NotaFiscal NotaFiscal { get; set; }
     
        /// <summary>
        /// Responsavel pela saida
        /// </summary>
        public string Responsavel { get; set; }

        /// <summary>
        /// Indica se esta saida e de uma devolucao
        /// </summary>
        public bool IndicaDevolucao { get; set; }

        /// <summary>
        /// Terceiro que esta efetuando a devolucao da nota fiscal, quando IndicaDevolucao for true
        /// </summary>
        public virtual jalriren.entities.Terceiro TerceiroDevolucao { get; set; }
  
        /// <summary>
        /// Data de emissao da saida
        /// </summary>
        public DateTime Emissao { get; set; }

        /// <summary>
        /// Numeros das notas de venda dos produtos desta saida que estao no pacote
        /// </summary>
        public string Notas { get; set; }
     
        /// <summary>
        /// Quantidade de item da saida
        /// </summary>
        public int Quantidade { get; set; }
   
        /// <summary>
        /// Valor total da saida
        /// </summary>
        public decimal Valor { get; set; }

        /// <summary>
        /// Valor do frete
        /// </summary>
        public decimal Frete { get; set; }
      
        /// <summary>
        /// Fator de preco na saida para emissao de nota fiscal
        /// </summary>
        public decimal FatorPreco { get; set; }
 
        /// <summary>
        /// sinaliza se esta saida esta finalizada
        /// </summary>
        public bool IndicaEncerrada { get; set; }

        /// <summary>
        /// Sinaliza se a saida esta cancelada
        /// </summary>
        public bool IndicaCancelada { get; set; }

        /// <summary>
        /// Armazena a serie e numeros da nota fiscal de saida
        /// </summary>
        public string SerieNF { get; set; }

        /// <summary>
        /// Guarda o Codigo de Referencia de sugestao de transferencia
        /// </summary>
        public string SugestaoTransferencia { get; set; }

        /// <summary>
        /// Path e Nome do Arquivo PDF do Romanei da Saida
        /// </summary>
        public string PDFFile { get; set; }

        /// <summary>
        /// Status da Movimentacao
        /// </summary>
        public jalriren.entities.StatusMovimentacao Status { get; set; }

        /// <summary>
        /// Entrada relacionada com a saida
        /// </summary>
        public virtual jalriren.entities.Entrada Entrada { set; get; }
    
        /// <summary>
        /// Itens da saida
        /// </summary>
        public virtual System.Collections.Generic.List<jalriren.entities.ItemSaida> Itens { set; get; }

        /// <summary>
        /// Origem dos itens da saida de transferencia e (Produtos sem NotaCompra)
        /// </summary>
        public virtual System.Collections.Generic.List<jalriren.entities.ItemSaidaOrigem> ItensOrigem { get; set; }

        /// <summary>
        /// Campo usado para guardar retorno de erros de codigo da nota fiscal e xml. Nao mapea na base de dados....
        /// </summary>
        public string errorInfo { get; set; }

        #endregion
    }
    #endregion
}
