namespace jalriren.biz.VtexWS {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contra" +
        "cts")]
    public class OrderDTO {
        
        private AddressOrderDTO addressField;
        
        private string affiliateIdField;
        
        private string campaignField;
        
        private ClientDTO clientField;

        private string clientIPField;

        private System.Nullable<int> clientIdField;

        private bool clientIdFieldSpecified;

        private string couponField;

        private GiftListStockKeepingUnitDTO[] giftListStockKeepingUnitsField;

        private System.Nullable<int> idField;

        private bool idFieldSpecified;

        private string idV3Field;

        private bool isGiftListField;

        private bool isGiftListFieldSpecified;

        private bool isMultiStoreField;

        private bool isMultiStoreFieldSpecified;

        private string keywordsField;

        private OrderDiscountDTO[] listOrderDiscountField;

        private string mediaField;

        private OrderDeliveryDTO[] orderDeliveriesField;

        private OrderInvoiceDTO[] orderInvoicesField;

        private OrderPaymentDTO[] orderPaymentsField;

        private System.Nullable<System.DateTime> purchaseDateField;

        private bool purchaseDateFieldSpecified;

        private System.DateTimeOffset purchaseDateUtcField;
        
        private string sourceField;
        
        private int storeIdField;
        
        private bool storeIdFieldSpecified;

        private string storeNameField;

        private System.Nullable<decimal> taxField;

        private bool taxFieldSpecified;

        private System.Nullable<int> telemarketingIdField;

        private bool telemarketingIdFieldSpecified;

        private string telemarketingLoginField;

        private string telemarketingObservationField;

        private string telemarketingStoreLocatorCodeField;

        private string telemarketingStoreLocatorNameField;

        private System.Nullable<decimal> _CostField;

        private bool _CostFieldSpecified;

        private System.Nullable<decimal> _CostFinalField;

        private bool _CostFinalFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AddressOrderDTO Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AffiliateId {
            get {
                return this.affiliateIdField;
            }
            set {
                this.affiliateIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Campaign {
            get {
                return this.campaignField;
            }
            set {
                this.campaignField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO Client {
            get {
                return this.clientField;
            }
            set {
                this.clientField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClientIP {
            get {
                return this.clientIPField;
            }
            set {
                this.clientIPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ClientId {
            get {
                return this.clientIdField;
            }
            set {
                this.clientIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientIdSpecified {
            get {
                return this.clientIdFieldSpecified;
            }
            set {
                this.clientIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Coupon {
            get {
                return this.couponField;
            }
            set {
                this.couponField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListStockKeepingUnitDTO[] GiftListStockKeepingUnits {
            get {
                return this.giftListStockKeepingUnitsField;
            }
            set {
                this.giftListStockKeepingUnitsField = value;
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
        public string IdV3 {
            get {
                return this.idV3Field;
            }
            set {
                this.idV3Field = value;
            }
        }
        
        /// <remarks/>
        public bool IsGiftList {
            get {
                return this.isGiftListField;
            }
            set {
                this.isGiftListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsGiftListSpecified {
            get {
                return this.isGiftListFieldSpecified;
            }
            set {
                this.isGiftListFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool IsMultiStore {
            get {
                return this.isMultiStoreField;
            }
            set {
                this.isMultiStoreField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMultiStoreSpecified {
            get {
                return this.isMultiStoreFieldSpecified;
            }
            set {
                this.isMultiStoreFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Keywords {
            get {
                return this.keywordsField;
            }
            set {
                this.keywordsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderDiscountDTO[] ListOrderDiscount {
            get {
                return this.listOrderDiscountField;
            }
            set {
                this.listOrderDiscountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Media {
            get {
                return this.mediaField;
            }
            set {
                this.mediaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderDeliveryDTO[] OrderDeliveries {
            get {
                return this.orderDeliveriesField;
            }
            set {
                this.orderDeliveriesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderInvoiceDTO[] OrderInvoices {
            get {
                return this.orderInvoicesField;
            }
            set {
                this.orderInvoicesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderPaymentDTO[] OrderPayments {
            get {
                return this.orderPaymentsField;
            }
            set {
                this.orderPaymentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PurchaseDate {
            get {
                return this.purchaseDateField;
            }
            set {
                this.purchaseDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PurchaseDateSpecified {
            get {
                return this.purchaseDateFieldSpecified;
            }
            set {
                this.purchaseDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.DateTimeOffset PurchaseDateUtc {
            get {
                return this.purchaseDateUtcField;
            }
            set {
                this.purchaseDateUtcField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        /// <remarks/>
        public int StoreId {
            get {
                return this.storeIdField;
            }
            set {
                this.storeIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StoreIdSpecified {
            get {
                return this.storeIdFieldSpecified;
            }
            set {
                this.storeIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StoreName {
            get {
                return this.storeNameField;
            }
            set {
                this.storeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Tax {
            get {
                return this.taxField;
            }
            set {
                this.taxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TaxSpecified {
            get {
                return this.taxFieldSpecified;
            }
            set {
                this.taxFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> TelemarketingId {
            get {
                return this.telemarketingIdField;
            }
            set {
                this.telemarketingIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TelemarketingIdSpecified {
            get {
                return this.telemarketingIdFieldSpecified;
            }
            set {
                this.telemarketingIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TelemarketingLogin {
            get {
                return this.telemarketingLoginField;
            }
            set {
                this.telemarketingLoginField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TelemarketingObservation {
            get {
                return this.telemarketingObservationField;
            }
            set {
                this.telemarketingObservationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TelemarketingStoreLocatorCode {
            get {
                return this.telemarketingStoreLocatorCodeField;
            }
            set {
                this.telemarketingStoreLocatorCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TelemarketingStoreLocatorName {
            get {
                return this.telemarketingStoreLocatorNameField;
            }
            set {
                this.telemarketingStoreLocatorNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> _Cost {
            get {
                return this._CostField;
            }
            set {
                this._CostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool _CostSpecified {
            get {
                return this._CostFieldSpecified;
            }
            set {
                this._CostFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> _CostFinal {
            get {
                return this._CostFinalField;
            }
            set {
                this._CostFinalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool _CostFinalSpecified {
            get {
                return this._CostFinalFieldSpecified;
            }
            set {
                this._CostFinalFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contra" +
        "cts")]
    public class IntegrationWarehouseDTO {
        
        private System.Nullable<int> idField;

        private bool idFieldSpecified;

        private int idIntegrationField;

        private bool idIntegrationFieldSpecified;

        private int idWarehouseField;

        private bool idWarehouseFieldSpecified;
        
        private string warehouseAbacosKeyField;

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
        public int IdIntegration {
            get {
                return this.idIntegrationField;
            }
            set {
                this.idIntegrationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdIntegrationSpecified {
            get {
                return this.idIntegrationFieldSpecified;
            }
            set {
                this.idIntegrationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int IdWarehouse {
            get {
                return this.idWarehouseField;
            }
            set {
                this.idWarehouseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdWarehouseSpecified {
            get {
                return this.idWarehouseFieldSpecified;
            }
            set {
                this.idWarehouseFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string WarehouseAbacosKey {
            get {
                return this.warehouseAbacosKeyField;
            }
            set {
                this.warehouseAbacosKeyField = value;
            }
        }
    }
}
