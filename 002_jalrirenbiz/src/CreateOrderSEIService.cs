namespace jalriren.biz {
	using System;
	using System.Web.Services;
	using System.Diagnostics;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;
	using System.ComponentModel;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="CreateOrderSEIBinding", Namespace="http://www.atg.com/webservices")]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(ErrorInfo))]
	[System.Xml.Serialization.SoapIncludeAttribute(typeof(CommerceItem))]
	public class CreateOrderSEIService : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		private System.Threading.SendOrPostCallback createOrderOperationCompleted;
		
		public CreateOrderSEIService() {
			this.Url = "http://203.0.113.2:7420/integracaoAtgUnico/createOrder/createOrder/createO" +
				"rder";
		}
		
		public event createOrderCompletedEventHandler createOrderCompleted;

		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.atg.com/webservices", ResponseNamespace="http://www.atg.com/webservices")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public ResultInfo createOrder(OrderInfo orderInfo) {
			object[] results = this.Invoke("createOrder", new object[] {
						orderInfo});
			return ((ResultInfo)(results[0]));
		}
		
		public System.IAsyncResult BegincreateOrder(OrderInfo orderInfo, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("createOrder", new object[] {
						orderInfo}, callback, asyncState);
		}
		
		public ResultInfo EndcreateOrder(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((ResultInfo)(results[0]));
		}
		
		public void createOrderAsync(OrderInfo orderInfo) {
			this.createOrderAsync(orderInfo, null);
		}
		
		public void createOrderAsync(OrderInfo orderInfo, object userState) {
			if ((this.createOrderOperationCompleted == null)) {
				this.createOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateOrderOperationCompleted);
			}
			this.InvokeAsync("createOrder", new object[] {
						orderInfo}, this.createOrderOperationCompleted, userState);
		}
		
		private void OncreateOrderOperationCompleted(object arg) {
			if ((this.createOrderCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.createOrderCompleted(this, new createOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		public new void CancelAsync(object userState) {
			base.CancelAsync(userState);
		}
	}
}
