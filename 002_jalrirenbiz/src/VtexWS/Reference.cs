namespace jalriren.biz.VtexWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationInterfaceGetAll", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfServi" +
            "ce.Contracts")]
        public IntegrationInterfaceDTO[] IntegrationInterfaceGetAll() {
            return null;
        }
        
        /// <remarks/>
        public void IntegrationInterfaceGetAllAsync() {
        }
        
        /// <remarks/>
        public void IntegrationInterfaceGetAllAsync(object userState) {
        }
        
        private void OnIntegrationInterfaceGetAllOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationLogErrorInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void IntegrationLogErrorInsertUpdate(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string instance, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string error, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string errorDetail) {
        }
        
        /// <remarks/>
        public void IntegrationLogErrorInsertUpdateAsync(ErrorType errorType, bool errorTypeSpecified, string instance, string error, string errorDetail) {
        }
        
        /// <remarks/>
        public void IntegrationLogErrorInsertUpdateAsync(ErrorType errorType, bool errorTypeSpecified, string instance, string error, string errorDetail, object userState) {
        }
        
        private void OnIntegrationLogErrorInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationErrorCheckInstanceExists", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void IntegrationErrorCheckInstanceExists(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string instance, out bool IntegrationErrorCheckInstanceExistsResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool IntegrationErrorCheckInstanceExistsResultSpecified) {
            IntegrationErrorCheckInstanceExistsResult = false;
            IntegrationErrorCheckInstanceExistsResultSpecified = false;
        }
        
        /// <remarks/>
        public void IntegrationErrorCheckInstanceExistsAsync(ErrorType errorType, bool errorTypeSpecified, string instance) {
        }
        
        /// <remarks/>
        public void IntegrationErrorCheckInstanceExistsAsync(ErrorType errorType, bool errorTypeSpecified, string instance, object userState) {
        }
        
        private void OnIntegrationErrorCheckInstanceExistsOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/UpdateNotifyShipping", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateNotifyShipping([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] OrderInvoiceDTO OrderInvoice) {
        }
        
        /// <remarks/>
        public void UpdateNotifyShippingAsync(OrderInvoiceDTO OrderInvoice) {
        }
        
        /// <remarks/>
        public void UpdateNotifyShippingAsync(OrderInvoiceDTO OrderInvoice, object userState) {
        }
        
        private void OnUpdateNotifyShippingOperationCompleted(object arg) {
        }

        /// <remarks/>
        public void CancelAsync(object userState) {
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            return true;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class WareHouseIStockableDTO {
        
        private System.Nullable<int> availableQuantityField;
        
        private bool availableQuantityFieldSpecified;

        private System.Nullable<int> reservedQuantityField;
        
        private bool reservedQuantityFieldSpecified;

        private System.Nullable<int> stockKeepingUnitIdField;
        
        private bool stockKeepingUnitIdFieldSpecified;

        private System.Nullable<int> totalQuantityField;
        
        private bool totalQuantityFieldSpecified;

        private System.Nullable<int> wareHouseIdField;
        
        private bool wareHouseIdFieldSpecified;

        private string wareHouseIdV3Field;
        
        private string wareHouseNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> AvailableQuantity {
            get {
                return default(System.Nullable<int>);
            }
            set {

            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AvailableQuantitySpecified {
            get {
                return true;
            }
            set {

            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ReservedQuantity {
            get {
                return default(System.Nullable<int>);
            }
            set {

            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReservedQuantitySpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> StockKeepingUnitId {
            get {
                return default(System.Nullable<int>);
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StockKeepingUnitIdSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> TotalQuantity {
            get {
                return default(System.Nullable<int>);
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalQuantitySpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> WareHouseId {
            get {
                return default(System.Nullable<int>);
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WareHouseIdSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string WareHouseIdV3 {
            get {
                return default(string);
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string WareHouseName {
            get {
                return default(string);
            }
            set {
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class IntegrationInterfaceDTO {
        
        private System.Nullable<System.DateTime> dateLastErrorField;
        
        private bool dateLastErrorFieldSpecified;
        
        private System.Nullable<System.DateTime> dateLastSuccessField;
        
        private bool dateLastSuccessFieldSpecified;
        
        private System.Nullable<ErrorType> interfaceEnumField;
        
        private bool interfaceEnumFieldSpecified;
        
        private string interfaceNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateLastError {
            get {
                return this.dateLastErrorField;
            }
            set {
                this.dateLastErrorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateLastErrorSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateLastSuccess {
            get {
                return this.dateLastSuccessField;
            }
            set {
                this.dateLastSuccessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateLastSuccessSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<ErrorType> InterfaceEnum {
            get {
                return this.interfaceEnumField;
            }
            set {
                this.interfaceEnumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InterfaceEnumSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InterfaceName {
            get {
                return null;
            }
            set {
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class IntegrationErrorDTO {
        
        private System.Nullable<System.DateTime> awareDateField;
        
        private bool awareDateFieldSpecified;
        
        private System.Nullable<System.DateTime> dateField;
        
        private bool dateFieldSpecified;
        
        private string errorField;
        
        private string errorDetailField;
        
        private System.Nullable<int> idIntegrationErrorField;
        
        private bool idIntegrationErrorFieldSpecified;
        
        private string instanceField;
        
        private string interfaceClassField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> AwareDate {
            get {
                return this.awareDateField;
            }
            set {
                this.awareDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AwareDateSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Error {
            get {
                return null;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorDetail {
            get {
                return null;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> IdIntegrationError {
            get {
                return this.idIntegrationErrorField;
            }
            set {
                this.idIntegrationErrorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdIntegrationErrorSpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Instance {
            get {
                return null;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InterfaceClass {
            get {
                return null;
            }
            set {
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class StockKeepingUnitQuantityDTO {
        
        private int quantityField;
        
        private bool quantityFieldSpecified;
        
        private int stockKeepingUnitIdField;
        
        private bool stockKeepingUnitIdFieldSpecified;

        /// <remarks/>
        public int Quantity {
            get {
                return 0;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <remarks/>
        public int StockKeepingUnitId {
            get {
                return 0;
            }
            set {
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StockKeepingUnitIdSpecified {
            get {
                return true;
            }
            set {
            }
        }
    }
}
