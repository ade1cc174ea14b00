using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace jalriren.biz.VtexWS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
        "ntracts")]
    public class GiftCardTransactionItemDTO {
        
        private System.Nullable<int> orderIdField;
        
        private bool orderIdFieldSpecified;
        
        private string redemptionCodeField;
        
        private System.Nullable<int> stockKeepingUnitIdField;
        
        private bool stockKeepingUnitIdFieldSpecified;
        
        private TransactionAction transactionActionField;
        
        private bool transactionActionFieldSpecified;
        
        private bool transactionConfirmedField;
        
        private bool transactionConfirmedFieldSpecified;
        
        private System.Nullable<decimal> valueField;
        
        private bool valueFieldSpecified;
        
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
        public string RedemptionCode {
            get {
                return this.redemptionCodeField;
            }
            set {
                this.redemptionCodeField = value;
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
        public TransactionAction TransactionAction {
            get {
                return this.transactionActionField;
            }
            set {
                this.transactionActionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransactionActionSpecified {
            get {
                return this.transactionActionFieldSpecified;
            }
            set {
                this.transactionActionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool TransactionConfirmed {
            get {
                return this.transactionConfirmedField;
            }
            set {
                this.transactionConfirmedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransactionConfirmedSpecified {
            get {
                return this.transactionConfirmedFieldSpecified;
            }
            set {
                this.transactionConfirmedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
        "ntracts")]
    public class GiftCardDTO {
        
        private System.Nullable<System.DateTime> emissionDateField;
        
        private bool emissionDateFieldSpecified;
        
        private System.Nullable<System.DateTime> expiringDateField;
        
        private bool expiringDateFieldSpecified;
        
        private decimal fundsField;
        
        private bool fundsFieldSpecified;
        
        private System.Nullable<int> idField;
        
        private bool idFieldSpecified;
        
        private bool multipleCreditsField;
        
        private bool multipleCreditsFieldSpecified;
        
        private bool multipleRedemptionsField;
        
        private bool multipleRedemptionsFieldSpecified;
        
        private string ownerIdField;
        
        private string redeptionCodeField;
        
        private bool restrictedToOwnerField;
        
        private bool restrictedToOwnerFieldSpecified;
        
        private System.Nullable<short> statusIdField;
        
        private bool statusIdFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> EmissionDate {
            get {
                return this.emissionDateField;
            }
            set {
                this.emissionDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmissionDateSpecified {
            get {
                return this.emissionDateFieldSpecified;
            }
            set {
                this.emissionDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ExpiringDate {
            get {
                return this.expiringDateField;
            }
            set {
                this.expiringDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpiringDateSpecified {
            get {
                return this.expiringDateFieldSpecified;
            }
            set {
                this.expiringDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal Funds {
            get {
                return this.fundsField;
            }
            set {
                this.fundsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FundsSpecified {
            get {
                return this.fundsFieldSpecified;
            }
            set {
                this.fundsFieldSpecified = value;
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
        public bool MultipleCredits {
            get {
                return this.multipleCreditsField;
            }
            set {
                this.multipleCreditsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipleCreditsSpecified {
            get {
                return this.multipleCreditsFieldSpecified;
            }
            set {
                this.multipleCreditsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool MultipleRedemptions {
            get {
                return this.multipleRedemptionsField;
            }
            set {
                this.multipleRedemptionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipleRedemptionsSpecified {
            get {
                return this.multipleRedemptionsFieldSpecified;
            }
            set {
                this.multipleRedemptionsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OwnerId {
            get {
                return this.ownerIdField;
            }
            set {
                this.ownerIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RedeptionCode {
            get {
                return this.redeptionCodeField;
            }
            set {
                this.redeptionCodeField = value;
            }
        }
        
        /// <remarks/>
        public bool RestrictedToOwner {
            get {
                return this.restrictedToOwnerField;
            }
            set {
                this.restrictedToOwnerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RestrictedToOwnerSpecified {
            get {
                return this.restrictedToOwnerFieldSpecified;
            }
            set {
                this.restrictedToOwnerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<short> StatusId {
            get {
                return this.statusIdField;
            }
            set {
                this.statusIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatusIdSpecified {
            get {
                return this.statusIdFieldSpecified;
            }
            set {
                this.statusIdFieldSpecified = value;
            }
        }
    }
}
