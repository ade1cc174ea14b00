/*
 * Cliente SOAP (System.Web.Services) do serviço de recepção de documentos da InvoiCy
 * (arecepcao.aspx): envia o lote InvoiCy (cabeçalho, documentos e informações) e devolve
 * Invoicyretorno com as mensagens e os documentos de resposta.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace jalriren.biz.InvoicyRecepcao
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "recepcaoSoapBinding", Namespace = "InvoiCy")]
    public partial class recepcao : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        private System.Threading.SendOrPostCallback ExecuteOperationCompleted;

        public recepcao()
        {
            this.Url = "http://app.invoicy.com.br/arecepcao.aspx";
        }

        public event ExecuteCompletedEventHandler ExecuteCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("InvoiCyaction/ARECEPCAO.Execute", RequestElementName = "recepcao.Execute", RequestNamespace = "InvoiCy", ResponseElementName = "recepcao.ExecuteResponse", ResponseNamespace = "InvoiCy", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Invoicyretorno")]
        public Invoicyretorno Execute(InvoiCy Invoicyrecebimento)
        {
            object[] results = this.Invoke("Execute", new object[] { Invoicyrecebimento });
            return ((Invoicyretorno)(results[0]));
        }

        public void ExecuteAsync(InvoiCy Invoicyrecebimento)
        {
            this.ExecuteAsync(Invoicyrecebimento, null);
        }

        public void ExecuteAsync(InvoiCy Invoicyrecebimento, object userState)
        {
            if ((this.ExecuteOperationCompleted == null))
            {
                this.ExecuteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExecuteOperationCompleted);
            }
            this.InvokeAsync("Execute", new object[] { Invoicyrecebimento }, this.ExecuteOperationCompleted, userState);
        }

        private void OnExecuteOperationCompleted(object arg)
        {
            if ((this.ExecuteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExecuteCompleted(this, new ExecuteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }
    }

    /// <summary>Lote enviado: cabeçalho da empresa, documentos e informações.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoiCy
    {
        public InvoiCyRecepcaoCabecalho Cabecalho { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("DadosItem", IsNullable = false)]
        public InvoiCyRecepcaoDadosItem[] Dados { get; set; }

        public InvoiCyRecepcaoInformacoes Informacoes { get; set; }
    }

    /// <summary>Identificação da empresa: chave do parceiro (EmpPK), hash MD5 (EmpCK) e PDV (EmpCO).</summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoiCyRecepcaoCabecalho
    {
        public string EmpPK { get; set; }

        public string EmpCK { get; set; }

        public string EmpCO { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoiCyRecepcaoDadosItem
    {
        public string Documento { get; set; }

        public string Parametros { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoiCyRecepcaoInformacoes
    {
        public string Texto { get; set; }
    }

    /// <summary>Resposta: uma mensagem (código e descrição) por documento, com os documentos devolvidos.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class Invoicyretorno
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("MensagemItem", IsNullable = false)]
        public InvoicyretornoMensagemItem[] Mensagem { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoicyretornoMensagemItem
    {
        public int Codigo { get; set; }

        public string Descricao { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("DocumentosItem", IsNullable = false)]
        public InvoicyretornoMensagemItemDocumentosItem[] Documentos { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "InvoiCy")]
    public partial class InvoicyretornoMensagemItemDocumentosItem
    {
        public string Documento { get; set; }
    }
}
