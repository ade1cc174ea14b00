namespace jalriren.biz.VtexWS {

    /// <summary>One stock-keeping unit of a freight calculation (FreightCalculateV3): its reference id and the quantity sent.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class FreightStockKeepingUnitContextDTO {

        private string stockKeepingUnitRefIdField;

        private System.Nullable<int> quantityField;

        private bool quantityFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StockKeepingUnitRefId {
            get {
                return this.stockKeepingUnitRefIdField;
            }
            set {
                this.stockKeepingUnitRefIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return this.quantityFieldSpecified;
            }
            set {
                this.quantityFieldSpecified = value;
            }
        }
    }


    /// <summary>The freight of one stock-keeping unit by one freight type, as FreightCalculateV3 answers it.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class FreightStockKeepingUnitDTO {

        private string stockKeepingUnitRefIdField;

        private string freightNameField;

        private System.Nullable<decimal> freightValueField;

        private bool freightValueFieldSpecified;

        private System.Nullable<int> daysForFreightDeliveryField;

        private bool daysForFreightDeliveryFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StockKeepingUnitRefId {
            get {
                return this.stockKeepingUnitRefIdField;
            }
            set {
                this.stockKeepingUnitRefIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FreightName {
            get {
                return this.freightNameField;
            }
            set {
                this.freightNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> FreightValue {
            get {
                return this.freightValueField;
            }
            set {
                this.freightValueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreightValueSpecified {
            get {
                return this.freightValueFieldSpecified;
            }
            set {
                this.freightValueFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> DaysForFreightDelivery {
            get {
                return this.daysForFreightDeliveryField;
            }
            set {
                this.daysForFreightDeliveryField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaysForFreightDeliverySpecified {
            get {
                return this.daysForFreightDeliveryFieldSpecified;
            }
            set {
                this.daysForFreightDeliveryFieldSpecified = value;
            }
        }
    }
}
