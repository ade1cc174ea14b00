namespace jalriren.biz.VtexWS {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcf" +
        "Service.Contracts")]
    public class IntegrationDTO {
        
        private string abacosDecryptKeyField;
        
        private string abacosKeyField;
        
        private string abacosWebServiceField;
        
        private bool autoIntegrationField;
        
        private bool autoIntegrationFieldSpecified;
        
        private int brandIdDefaultField;
        
        private bool brandIdDefaultFieldSpecified;
        
        private int categoryIdDefaultField;
        
        private bool categoryIdDefaultFieldSpecified;
        
        private int checkoutVersionField;
        
        private bool checkoutVersionFieldSpecified;
        
        private string clientNameField;
        
        private bool disableUtmCampaignOnMultiStoreField;
        
        private bool disableUtmCampaignOnMultiStoreFieldSpecified;
        
        private bool especificationSkuOnUniqueProductField;
        
        private bool especificationSkuOnUniqueProductFieldSpecified;
        
        private string iVDecryptKeyField;
        
        private System.Nullable<int> idField;
        
        private bool idFieldSpecified;
        
        private bool ignoreBrandForExistingProductsField;
        
        private bool ignoreBrandForExistingProductsFieldSpecified;
        
        private bool ignoreCategoryForExistingProductsField;
        
        private bool ignoreCategoryForExistingProductsFieldSpecified;
        
        private bool ignoreNameForExistingProductsAndSkusField;
        
        private bool ignoreNameForExistingProductsAndSkusFieldSpecified;
        
        private bool integrateDescriptionField;
        
        private bool integrateDescriptionFieldSpecified;
        
        private bool integrateDiscountOnItemField;
        
        private bool integrateDiscountOnItemFieldSpecified;
        
        private bool integrateEANField;
        
        private bool integrateEANFieldSpecified;
        
        private bool integrateEspecificationField;
        
        private bool integrateEspecificationFieldSpecified;
        
        private bool integrateGiftListOnOrderField;
        
        private bool integrateGiftListOnOrderFieldSpecified;
        
        private bool integrateKitComponentOnOrderField;
        
        private bool integrateKitComponentOnOrderFieldSpecified;
        
        private bool integratePriceField;
        
        private bool integratePriceFieldSpecified;
        
        private bool integrateTelemarketingField;
        
        private bool integrateTelemarketingFieldSpecified;
        
        private IntegrationWarehouseDTO[] integrationWarehouseField;
        
        private bool logSuccessField;
        
        private bool logSuccessFieldSpecified;
        
        private bool logXmlField;
        
        private bool logXmlFieldSpecified;
        
        private string orderStatusField;
        
        private int[] paymentIdWithoutTaxesField;
        
        private string vtexDecryptKeyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AbacosDecryptKey {
            get {
                return this.abacosDecryptKeyField;
            }
            set {
                this.abacosDecryptKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AbacosKey {
            get {
                return this.abacosKeyField;
            }
            set {
                this.abacosKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AbacosWebService {
            get {
                return this.abacosWebServiceField;
            }
            set {
                this.abacosWebServiceField = value;
            }
        }
        
        /// <remarks/>
        public bool AutoIntegration {
            get {
                return this.autoIntegrationField;
            }
            set {
                this.autoIntegrationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoIntegrationSpecified {
            get {
                return this.autoIntegrationFieldSpecified;
            }
            set {
                this.autoIntegrationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int BrandIdDefault {
            get {
                return this.brandIdDefaultField;
            }
            set {
                this.brandIdDefaultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BrandIdDefaultSpecified {
            get {
                return this.brandIdDefaultFieldSpecified;
            }
            set {
                this.brandIdDefaultFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int CategoryIdDefault {
            get {
                return this.categoryIdDefaultField;
            }
            set {
                this.categoryIdDefaultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CategoryIdDefaultSpecified {
            get {
                return this.categoryIdDefaultFieldSpecified;
            }
            set {
                this.categoryIdDefaultFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int CheckoutVersion {
            get {
                return this.checkoutVersionField;
            }
            set {
                this.checkoutVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CheckoutVersionSpecified {
            get {
                return this.checkoutVersionFieldSpecified;
            }
            set {
                this.checkoutVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClientName {
            get {
                return this.clientNameField;
            }
            set {
                this.clientNameField = value;
            }
        }
        
        /// <remarks/>
        public bool DisableUtmCampaignOnMultiStore {
            get {
                return this.disableUtmCampaignOnMultiStoreField;
            }
            set {
                this.disableUtmCampaignOnMultiStoreField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableUtmCampaignOnMultiStoreSpecified {
            get {
                return this.disableUtmCampaignOnMultiStoreFieldSpecified;
            }
            set {
                this.disableUtmCampaignOnMultiStoreFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool EspecificationSkuOnUniqueProduct {
            get {
                return this.especificationSkuOnUniqueProductField;
            }
            set {
                this.especificationSkuOnUniqueProductField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EspecificationSkuOnUniqueProductSpecified {
            get {
                return this.especificationSkuOnUniqueProductFieldSpecified;
            }
            set {
                this.especificationSkuOnUniqueProductFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string IVDecryptKey {
            get {
                return this.iVDecryptKeyField;
            }
            set {
                this.iVDecryptKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IgnoreBrandForExistingProducts {
            get {
                return this.ignoreBrandForExistingProductsField;
            }
            set {
                this.ignoreBrandForExistingProductsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreBrandForExistingProductsSpecified {
            get {
                return this.ignoreBrandForExistingProductsFieldSpecified;
            }
            set {
                this.ignoreBrandForExistingProductsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IgnoreCategoryForExistingProducts {
            get {
                return this.ignoreCategoryForExistingProductsField;
            }
            set {
                this.ignoreCategoryForExistingProductsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreCategoryForExistingProductsSpecified {
            get {
                return this.ignoreCategoryForExistingProductsFieldSpecified;
            }
            set {
                this.ignoreCategoryForExistingProductsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IgnoreNameForExistingProductsAndSkus {
            get {
                return this.ignoreNameForExistingProductsAndSkusField;
            }
            set {
                this.ignoreNameForExistingProductsAndSkusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreNameForExistingProductsAndSkusSpecified {
            get {
                return this.ignoreNameForExistingProductsAndSkusFieldSpecified;
            }
            set {
                this.ignoreNameForExistingProductsAndSkusFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateDescription {
            get {
                return this.integrateDescriptionField;
            }
            set {
                this.integrateDescriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateDescriptionSpecified {
            get {
                return this.integrateDescriptionFieldSpecified;
            }
            set {
                this.integrateDescriptionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateDiscountOnItem {
            get {
                return this.integrateDiscountOnItemField;
            }
            set {
                this.integrateDiscountOnItemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateDiscountOnItemSpecified {
            get {
                return this.integrateDiscountOnItemFieldSpecified;
            }
            set {
                this.integrateDiscountOnItemFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateEAN {
            get {
                return this.integrateEANField;
            }
            set {
                this.integrateEANField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateEANSpecified {
            get {
                return this.integrateEANFieldSpecified;
            }
            set {
                this.integrateEANFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateEspecification {
            get {
                return this.integrateEspecificationField;
            }
            set {
                this.integrateEspecificationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateEspecificationSpecified {
            get {
                return this.integrateEspecificationFieldSpecified;
            }
            set {
                this.integrateEspecificationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateGiftListOnOrder {
            get {
                return this.integrateGiftListOnOrderField;
            }
            set {
                this.integrateGiftListOnOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateGiftListOnOrderSpecified {
            get {
                return this.integrateGiftListOnOrderFieldSpecified;
            }
            set {
                this.integrateGiftListOnOrderFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateKitComponentOnOrder {
            get {
                return this.integrateKitComponentOnOrderField;
            }
            set {
                this.integrateKitComponentOnOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateKitComponentOnOrderSpecified {
            get {
                return this.integrateKitComponentOnOrderFieldSpecified;
            }
            set {
                this.integrateKitComponentOnOrderFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegratePrice {
            get {
                return this.integratePriceField;
            }
            set {
                this.integratePriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegratePriceSpecified {
            get {
                return this.integratePriceFieldSpecified;
            }
            set {
                this.integratePriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IntegrateTelemarketing {
            get {
                return this.integrateTelemarketingField;
            }
            set {
                this.integrateTelemarketingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrateTelemarketingSpecified {
            get {
                return this.integrateTelemarketingFieldSpecified;
            }
            set {
                this.integrateTelemarketingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public IntegrationWarehouseDTO[] IntegrationWarehouse {
            get {
                return this.integrationWarehouseField;
            }
            set {
                this.integrationWarehouseField = value;
            }
        }
        
        /// <remarks/>
        public bool LogSuccess {
            get {
                return this.logSuccessField;
            }
            set {
                this.logSuccessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LogSuccessSpecified {
            get {
                return this.logSuccessFieldSpecified;
            }
            set {
                this.logSuccessFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool LogXml {
            get {
                return this.logXmlField;
            }
            set {
                this.logXmlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LogXmlSpecified {
            get {
                return this.logXmlFieldSpecified;
            }
            set {
                this.logXmlFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OrderStatus {
            get {
                return this.orderStatusField;
            }
            set {
                this.orderStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("int", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public int[] PaymentIdWithoutTaxes {
            get {
                return this.paymentIdWithoutTaxesField;
            }
            set {
                this.paymentIdWithoutTaxesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string VtexDecryptKey {
            get {
                return this.vtexDecryptKeyField;
            }
            set {
                this.vtexDecryptKeyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcf" +
        "Service.Contracts")]
    public class StockKeepingUnitKitDTO {
        
        private System.Nullable<int> amountField;
        
        private bool amountFieldSpecified;
        
        private System.Nullable<int> idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> stockKeepingUnitIdField;
        
        private bool stockKeepingUnitIdFieldSpecified;
        
        private System.Nullable<int> stockKeepingUnitParentField;
        
        private bool stockKeepingUnitParentFieldSpecified;
        
        private System.Nullable<decimal> unitPriceField;
        
        private bool unitPriceFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.Nullable<int> Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmountSpecified {
            get {
                return this.amountFieldSpecified;
            }
            set {
                this.amountFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> StockKeepingUnitId {
            get {
                return this.stockKeepingUnitIdField;
            }
            set {
                this.stockKeepingUnitIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StockKeepingUnitIdSpecified {
            get {
                return this.stockKeepingUnitIdFieldSpecified;
            }
            set {
                this.stockKeepingUnitIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> StockKeepingUnitParent {
            get {
                return this.stockKeepingUnitParentField;
            }
            set {
                this.stockKeepingUnitParentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StockKeepingUnitParentSpecified {
            get {
                return this.stockKeepingUnitParentFieldSpecified;
            }
            set {
                this.stockKeepingUnitParentFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> UnitPrice {
            get {
                return this.unitPriceField;
            }
            set {
                this.unitPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitPriceSpecified {
            get {
                return this.unitPriceFieldSpecified;
            }
            set {
                this.unitPriceFieldSpecified = value;
            }
        }
    }
}
