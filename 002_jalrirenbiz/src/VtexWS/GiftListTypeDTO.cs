using System;
using System.Xml.Serialization;

namespace jalriren.biz.VtexWS {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
        "ntracts")]
    public class GiftListTypeDTO {
        
        private System.Nullable<int> giftListTypeIdField;
        
        private bool giftListTypeIdFieldSpecified;

        private string nameField;
        
        private string descriptionField;
        
        private System.Nullable<bool> isMessageAvailableField;
        
        private bool isMessageAvailableFieldSpecified;
        
        private System.Nullable<bool> isStockImpactField;
        
        private bool isStockImpactFieldSpecified;
        
        private System.Nullable<bool> shipToListOwnerField;
        
        private bool shipToListOwnerFieldSpecified;
        
        private System.Nullable<int> daysToExpireToVisitorsField;
        
        private bool daysToExpireToVisitorsFieldSpecified;
        
        private System.Nullable<int> daysToExpireToMembersField;
        
        private bool daysToExpireToMembersFieldSpecified;
        
        private System.Nullable<int> daysToEventMinField;
        
        private bool daysToEventMinFieldSpecified;
        
        private System.Nullable<int> daysToEventMaxField;
        
        private bool daysToEventMaxFieldSpecified;
        
        private System.Nullable<int> memberMinField;
        
        private bool memberMinFieldSpecified;
        
        private System.Nullable<int> memberMaxField;
        
        private bool memberMaxFieldSpecified;
        
        private string memberTitleField;
        
        private string textTitle1Field;
        
        private string textTitle2Field;
        
        private System.Nullable<bool> isPublicField;
        
        private bool isPublicFieldSpecified;

        private System.Nullable<bool> isProtectedField;
        
        private bool isProtectedFieldSpecified;
        
        private System.Nullable<bool> isUniqueField;
        
        private bool isUniqueFieldSpecified;
        
        private System.Nullable<bool> isActiveField;
        
        private bool isActiveFieldSpecified;
        
        private System.Nullable<int> versionField;
        
        private bool versionFieldSpecified;
        
        private System.Nullable<int> giftCardRechargeSkuIdField;
        
        private bool giftCardRechargeSkuIdFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GiftListTypeId {
            get {
                return this.giftListTypeIdField;
            }
            set {
                this.giftListTypeIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GiftListTypeIdSpecified {
            get {
                return this.giftListTypeIdFieldSpecified;
            }
            set {
                this.giftListTypeIdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsMessageAvailable {
            get {
                return this.isMessageAvailableField;
            }
            set {
                this.isMessageAvailableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMessageAvailableSpecified {
            get {
                return this.isMessageAvailableFieldSpecified;
            }
            set {
                this.isMessageAvailableFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsStockImpact {
            get {
                return this.isStockImpactField;
            }
            set {
                this.isStockImpactField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsStockImpactSpecified {
            get {
                return this.isStockImpactFieldSpecified;
            }
            set {
                this.isStockImpactFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ShipToListOwner {
            get {
                return this.shipToListOwnerField;
            }
            set {
                this.shipToListOwnerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShipToListOwnerSpecified {
            get {
                return this.shipToListOwnerFieldSpecified;
            }
            set {
                this.shipToListOwnerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> DaysToExpireToVisitors {
            get {
                return this.daysToExpireToVisitorsField;
            }
            set {
                this.daysToExpireToVisitorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaysToExpireToVisitorsSpecified {
            get {
                return this.daysToExpireToVisitorsFieldSpecified;
            }
            set {
                this.daysToExpireToVisitorsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> DaysToExpireToMembers {
            get {
                return this.daysToExpireToMembersField;
            }
            set {
                this.daysToExpireToMembersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaysToExpireToMembersSpecified {
            get {
                return this.daysToExpireToMembersFieldSpecified;
            }
            set {
                this.daysToExpireToMembersFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> DaysToEventMin {
            get {
                return this.daysToEventMinField;
            }
            set {
                this.daysToEventMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaysToEventMinSpecified {
            get {
                return this.daysToEventMinFieldSpecified;
            }
            set {
                this.daysToEventMinFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> DaysToEventMax {
            get {
                return this.daysToEventMaxField;
            }
            set {
                this.daysToEventMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaysToEventMaxSpecified {
            get {
                return this.daysToEventMaxFieldSpecified;
            }
            set {
                this.daysToEventMaxFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> MemberMin {
            get {
                return this.memberMinField;
            }
            set {
                this.memberMinField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MemberMinSpecified {
            get {
                return this.memberMinFieldSpecified;
            }
            set {
                this.memberMinFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> MemberMax {
            get {
                return this.memberMaxField;
            }
            set {
                this.memberMaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MemberMaxSpecified {
            get {
                return this.memberMaxFieldSpecified;
            }
            set {
                this.memberMaxFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MemberTitle {
            get {
                return this.memberTitleField;
            }
            set {
                this.memberTitleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TextTitle1 {
            get {
                return this.textTitle1Field;
            }
            set {
                this.textTitle1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TextTitle2 {
            get {
                return this.textTitle2Field;
            }
            set {
                this.textTitle2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsPublic {
            get {
                return this.isPublicField;
            }
            set {
                this.isPublicField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPublicSpecified {
            get {
                return this.isPublicFieldSpecified;
            }
            set {
                this.isPublicFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsProtected {
            get {
                return this.isProtectedField;
            }
            set {
                this.isProtectedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsProtectedSpecified {
            get {
                return this.isProtectedFieldSpecified;
            }
            set {
                this.isProtectedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsUnique {
            get {
                return this.isUniqueField;
            }
            set {
                this.isUniqueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsUniqueSpecified {
            get {
                return this.isUniqueFieldSpecified;
            }
            set {
                this.isUniqueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsActiveSpecified {
            get {
                return this.isActiveFieldSpecified;
            }
            set {
                this.isActiveFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VersionSpecified {
            get {
                return this.versionFieldSpecified;
            }
            set {
                this.versionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GiftCardRechargeSkuId {
            get {
                return this.giftCardRechargeSkuIdField;
            }
            set {
                this.giftCardRechargeSkuIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GiftCardRechargeSkuIdSpecified {
            get {
                return this.giftCardRechargeSkuIdFieldSpecified;
            }
            set {
                this.giftCardRechargeSkuIdFieldSpecified = value;
            }
        }
    }
}
