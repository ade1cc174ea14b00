#pragma warning disable 1591

namespace jalriren.biz.VtexWS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class GiftListStockKeepingUnitDTO {
        
        private System.Nullable<System.DateTime> dateCreatedField;
        
        private bool dateCreatedFieldSpecified;
        
        private System.Nullable<System.DateTime> datePurchasedField;
        
        private bool datePurchasedFieldSpecified;
        
        private System.Nullable<decimal> freightAndServicesValueField;
        
        private bool freightAndServicesValueFieldSpecified;
        
        private System.Nullable<int> giftListIdField;
        
        private bool giftListIdFieldSpecified;
        
        private System.Nullable<int> giftListSkuIdField;
        
        private bool giftListSkuIdFieldSpecified;
        
        private System.Nullable<int> insertedByClientIdField;
        
        private bool insertedByClientIdFieldSpecified;
        
        private string insertedByProfileSystemUserIdField;
        
        private System.Nullable<decimal> itemValueField;
        
        private bool itemValueFieldSpecified;
        
        private string omsOrderIdField;
        
        private System.Nullable<int> orderIdField;
        
        private bool orderIdFieldSpecified;
        
        private string orderMessageField;
        
        private string orderMessageFromField;
        
        private string orderMessageToField;
        
        private string orderResponseMessageField;
        
        private System.Nullable<int> skuIdField;
        
        private bool skuIdFieldSpecified;
        
        private System.Nullable<int> wishedByClientIdField;
        
        private bool wishedByClientIdFieldSpecified;
        
        private string wishedByProfileSystemUserIdField;
        
        private System.Nullable<bool> _IsOrderFinishedField;
        
        private bool _IsOrderFinishedFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateCreated {
            get {
                return this.dateCreatedField;
            }
            set {
                this.dateCreatedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateCreatedSpecified {
            get {
                return this.dateCreatedFieldSpecified;
            }
            set {
                this.dateCreatedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DatePurchased {
            get {
                return this.datePurchasedField;
            }
            set {
                this.datePurchasedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DatePurchasedSpecified {
            get {
                return this.datePurchasedFieldSpecified;
            }
            set {
                this.datePurchasedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> FreightAndServicesValue {
            get {
                return this.freightAndServicesValueField;
            }
            set {
                this.freightAndServicesValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreightAndServicesValueSpecified {
            get {
                return this.freightAndServicesValueFieldSpecified;
            }
            set {
                this.freightAndServicesValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GiftListId {
            get {
                return this.giftListIdField;
            }
            set {
                this.giftListIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GiftListIdSpecified {
            get {
                return this.giftListIdFieldSpecified;
            }
            set {
                this.giftListIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GiftListSkuId {
            get {
                return this.giftListSkuIdField;
            }
            set {
                this.giftListSkuIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GiftListSkuIdSpecified {
            get {
                return this.giftListSkuIdFieldSpecified;
            }
            set {
                this.giftListSkuIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> InsertedByClientId {
            get {
                return this.insertedByClientIdField;
            }
            set {
                this.insertedByClientIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InsertedByClientIdSpecified {
            get {
                return this.insertedByClientIdFieldSpecified;
            }
            set {
                this.insertedByClientIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsertedByProfileSystemUserId {
            get {
                return this.insertedByProfileSystemUserIdField;
            }
            set {
                this.insertedByProfileSystemUserIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ItemValue {
            get {
                return this.itemValueField;
            }
            set {
                this.itemValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemValueSpecified {
            get {
                return this.itemValueFieldSpecified;
            }
            set {
                this.itemValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OmsOrderId {
            get {
                return this.omsOrderIdField;
            }
            set {
                this.omsOrderIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> OrderId {
            get {
                return this.orderIdField;
            }
            set {
                this.orderIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrderIdSpecified {
            get {
                return this.orderIdFieldSpecified;
            }
            set {
                this.orderIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OrderMessage {
            get {
                return this.orderMessageField;
            }
            set {
                this.orderMessageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OrderMessageFrom {
            get {
                return this.orderMessageFromField;
            }
            set {
                this.orderMessageFromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OrderMessageTo {
            get {
                return this.orderMessageToField;
            }
            set {
                this.orderMessageToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OrderResponseMessage {
            get {
                return this.orderResponseMessageField;
            }
            set {
                this.orderResponseMessageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SkuId {
            get {
                return this.skuIdField;
            }
            set {
                this.skuIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SkuIdSpecified {
            get {
                return this.skuIdFieldSpecified;
            }
            set {
                this.skuIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> WishedByClientId {
            get {
                return this.wishedByClientIdField;
            }
            set {
                this.wishedByClientIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WishedByClientIdSpecified {
            get {
                return this.wishedByClientIdFieldSpecified;
            }
            set {
                this.wishedByClientIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string WishedByProfileSystemUserId {
            get {
                return this.wishedByProfileSystemUserIdField;
            }
            set {
                this.wishedByProfileSystemUserIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> _IsOrderFinished {
            get {
                return this._IsOrderFinishedField;
            }
            set {
                this._IsOrderFinishedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool _IsOrderFinishedSpecified {
            get {
                return this._IsOrderFinishedFieldSpecified;
            }
            set {
                this._IsOrderFinishedFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591
