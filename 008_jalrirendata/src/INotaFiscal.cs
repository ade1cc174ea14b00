/*
 * Fiscal note contract, mostly addressed by note number and series, sometimes with branch,
 * terminal, key or Guid id. Emission and reissue return a text-plus-flag tuple, status setters
 * record NFe, CFe and SAT outcomes, and listings cover pending, printable, contingency and
 * filtered pages. Cancellation, corrections and inutilization each have their own members.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;


namespace jalriren.data
{		
	public interface INotaFiscal
	{
        /// <summary>
        /// ReemitirNota, EmitirNotaDevolucao, EmitirNotaComplementar and the three-argument
        /// EmitirNota share number, series, branch and the Tuple&lt;string, bool&gt; result. The
        /// four-argument EmitirNota adds a referencia.
        /// </summary>
        Tuple<string, bool> ReemitirNota(string nfnumero, string serie, string filial);
        List<Pagamento> GetPagamentosSAT(string idCfSAT);
        /// <summary>
        /// Returns a string. It takes branch, number, series, CFe XML and SAT equipment number, the
        /// same values UpdateNFESAT and UpdateLojaNotaFiscalSat take plus a SAT note number.
        /// </summary>
        string CreateNotaFiscalContingencia(string codigofilial, string nf_numero, string serie_nf, string xmlcfe, string numeroEquipSAT);
        bool ValidaGTIN(string EAN);
        List<string> GetReferencias(Guid id);
        string GetNextNumeroNota(string serie);
        string GetQueryPagamentosSAT(string idCFSAT);
        void UpdateArquivosNotaSAT(NotaFiscal notaFiscal, string filial);
        /// <summary>
        /// Unlike the other emitters, this one returns a plain string and takes the sale date as a
        /// string, together with freight, volume and weight details.
        /// </summary>
        string EmitirNotaReferencia(string Ticket, string DataVenda, string filial, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, string nforigem);
        void SetStatusCFE(string nf_numero);
        /// <summary>
        /// C# is case-sensitive, so SetStatusCFE and SetStatusCFe are separate members.
        /// SetStatusCFE takes a note number and no status; SetStatusCFe takes a SAT id and an
        /// explicit status.
        /// </summary>
        void SetStatusCFe(string idcfsat, StatusNFE status);
        List<jalriren.entities.NotaFiscal> GetNotaPendenteSAT(string numeroModeloFiscal, string terminal);
        Tuple<string, bool> EmitirNotaDevolucao(string nfnumero, string serie, string filial);
        NotaFiscal GetByChaveNFE(string chaveNFE);
        void UpdateEnviadoCfe(string numero, string serie, string codigofilial);
        void UpdateCancelamentoEnviadoCfe(string numero, string serie, string codigofilial);
        List<NotaFiscal> GetNotaPendenteEnvioCFE();
        void SetStatusNFe(string nf_numero, string serie_nf, TipoEmissaoNFENotaFiscal tipoEmissao, StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, string xmlAssinado, int notaimpressa);
        /// <summary>
        /// This overload differs from the one above only in its ninth parameter: DateTime?
        /// dataAutorizacao instead of string xmlAssinado. A literal null there matches both and
        /// fails to compile as ambiguous, so cast it.
        /// </summary>
        void SetStatusNFe(string nf_numero, string serie_nf, TipoEmissaoNFENotaFiscal tipoEmissao, StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, DateTime? dataAutorizacao, int notaimpressa);
        void SetStatusNFe(string nf_numero, string serie_nf, StatusNFE status, string xml, string motivo);
        void SetStatusNFeSaidaInutilizacao(string nf_numero, string serie_nf, StatusNFE status, string xml, string motivo, string protocolo);
        /// <summary>
        /// The shortest SetStatusNFe overload changes only the status; the others also record XML,
        /// motive, key, protocol or URL.
        /// </summary>
        void SetStatusNFe(string nf_numero, string serie_nf, StatusNFE status);
        List<NotaFiscal> GetAllInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte);
        void Cancel(string nf_numero, string serie_nf, string xml, string chave, string cfNumero, string protocoloCancelamento);
        string GetUltimoNotaFiscalCorrecaoSequencial(NotaFiscal notaFiscal, bool obterProximoSequencial);
        Dictionary<string, string> GetListaCorrecoesGeradas(NotaFiscal notaFiscal);
        /// <summary>
        /// InsertNotaFiscalCorrecao, SetNotaFiscalCorrecaoXML and InsertNotaFiscalInutilizacao
        /// report their result as a bool, and both inserts also take a base64 PDF.
        /// </summary>
        bool InsertNotaFiscalCorrecao(NotaFiscal notaFiscal, string correcao, string xmlcorrecao, string pdfBase64);
        bool SetNotaFiscalCorrecaoXML(NotaFiscal notaFiscal, string xmlCorrecao);
        string GetUltimoPdfCorrecaoNfe(NotaFiscal notaFiscal);
        bool InsertNotaFiscalInutilizacao(NotaFiscal notaFiscal, string motivoInutilizacao, string xmlInutilizacao, string pdfBase64);
        Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial, string referencia);
        /// <summary>
        /// Count and the GetAll overloads share the key, CPF, emission-range and total-range
        /// filters, and all range bounds are nullable.
        /// </summary>
        int Count(string chaves, string cpf, System.Nullable<DateTime> emissaoDe, System.Nullable<DateTime> emissaoAte, System.Nullable<decimal> totalDe, System.Nullable<decimal> totalAte, string tipoNota, string statusNota);
        NotaFiscal Get(string nf_numero, string serie_nf);
        NotaFiscal Get(string nf_numero, string serie_nf, string terminal, string chave);

        jalriren.entities.NotaFiscal Get(System.Guid id);

        List<jalriren.entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int skip, int take, string order, string tipoNota, string statusNota);

        /// <summary>
        /// Second paged overload: skip and take are nullable, and statusNota is a list of statuses
        /// instead of one string.
        /// </summary>
        List<jalriren.entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int? skip, int ? take, string order, string tipoNota, List<string> statusNota);
        List<jalriren.entities.NotaFiscal> GetAllXml(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, string order, string tipoNota, string statusNota);
        List<NotaFiscal> GetAllPendentes(DateTime? emissaoDe, DateTime? emissaoAte);
        /// <summary>
        /// idCfSAT is optional and defaults to null; the two-argument overload drops item_impressao
        /// and sub_item_tamanho.
        /// </summary>
        List<ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf, string item_impressao, int sub_item_tamanho, string idCfSAT = null);
        List<ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf);
        /// <summary>
        /// GetItens and GetPagamentos each end with an optional string id that defaults to null.
        /// </summary>
        List<ItemNotaFiscal> GetItens(string nf_numero, string serie_nf, string idLojaCfSat = null);
        List<NotaFiscal> GetNotaPendente(string numeroModeloFiscal);
        /// <summary>
        /// Pending and authorized-printable listings come with and without a terminal argument;
        /// both cancelled-printable listings take a terminal.
        /// </summary>
        List<NotaFiscal> GetNotaPendente(string numeroModeloFiscal, string terminal);
        List<NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal);
        List<NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal, string terminal);
        List<NotaFiscal> GetNotaCanceladaImprimir(string numeroModeloFiscal, string terminal);
        List<NotaFiscal> GetNotaCanceladaImprimirSAT(string numeroModeloFiscal, string terminal);
        List<Pagamento> GetPagamentos(string nf_numero, string serie_nf, string idEquipamento = null);
        Boolean IsThereNotaPendente(string numeroModeloFiscal);
        Boolean IsThereNotaPendenteSAT(string numeroModeloFiscal, string terminal);
        Boolean IsThereNotaPendente(string numeroModeloFiscal, string terminal);
        /// <summary>
        /// The contingency listings differ in paging types: nullable skip and take here, and plain
        /// ints for the export variant below.
        /// </summary>
        List<NotaFiscal> GetAllNotaContingencia(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, int? skip, int? take);
        List<NotaFiscalExportacao> GetAllNotaExportacaoContingencia(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, int skip, int take);
        Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial);
        Tuple<string, bool> EmitirNotaComplementar(string nfnumero, string serie, string filial);
        void SetStatusReimpressao(string nfnumero, string serienf, string codigofilial, string codigoEquipamento);
        void SetStatusImpressao(string nfnumero, string serienf, string codigofilial, string id);
        int UpdatePDF(string codigoFilial, string numero, string serie, string pdf);
        void UpdateArquivosNota(NotaFiscal notaFiscal, string filial);
        void SetDataSaidaVolume(Saida saida);
        /// <summary>
        /// Returns a string; notaImpressa is optional and defaults to false.
        /// </summary>
        string UpdateNFESAT(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT, bool notaImpressa = false);
        void UpdateLojaNotaFiscalSat(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT);
        ItemNotaFiscal GetImpostosTresNiveis(string numero, string serie, string filial, string item, ItemNotaFiscal itemNota);
        ItemNotaFiscal GetImpostosTresNiveisSAT(string numero, string serie, string filial, string item, ItemNotaFiscal itemNota);
        void UpdateChaveNota(NotaFiscal notaFiscal, string filial);
        string GetFinalidadeNota(string numero, string serie, string filial);
        void UpdateCFESAT(string id, string idequipamento, string cfnumero, string obs, string chave, string protocolo, jalriren.entities.StatusNFE status, string xml, string url);
        /// <summary>
        /// Both overloads return a Guid and take the new series. One locates the note by branch,
        /// number and series, the other by its Guid.
        /// </summary>
        Guid ConvertNotaFiscalEmissaoNFCe(string codigofilial, string nf_numero, string serie_nf, string serieNova);
        Guid ConvertNotaFiscalEmissaoNFCe(Guid notaFiscalID, string serieNova);
        /// <summary>
        /// Resends one rejected note by number and series code, or all rejected notes at once.
        /// </summary>
        void ResendNotaRejeitada(string numero, string serieCodigo);
        void ResendAllNotaRejeitada();
        string GetChaveCancelamento(string IDCFSAT);
    }
}
