namespace jalriren.biz.VtexWS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.C" +
        "ontracts")]
    public class OrderItemDTO {
        
        private int? buyTogetherDiscountIdField;
        
        private bool buyTogetherDiscountIdFieldSpecified;
        
        private decimal? costField;
        
        private bool costFieldSpecified;
        
        private decimal? costOffField;
        
        private bool costOffFieldSpecified;
        
        private decimal? cupomValueField;
        
        private bool cupomValueFieldSpecified;
        
        private decimal? cupomValueOffField;
        
        private bool cupomValueOffFieldSpecified;
        
        private OrderItemDiscountDTO[] discountsField;
        
        private int? giftDiscountIdField;
        
        private bool giftDiscountIdFieldSpecified;
        
        private int? idField;
        
        private bool idFieldSpecified;
        
        private bool? isGiftField;
        
        private bool isGiftFieldSpecified;
        
        private bool? isKitField;
        
        private bool isKitFieldSpecified;
        
        private bool? isStockImpactField;
        
        private bool isStockImpactFieldSpecified;
        
        private int? itemIdField;
        
        private bool itemIdFieldSpecified;
        
        private decimal? listPriceField;
        
        private bool listPriceFieldSpecified;
        
        private string measurementUnitField;
        
        private int? orderDeliveryIdField;
        
        private bool orderDeliveryIdFieldSpecified;
        
        private OrderItemServiceDTO[] orderItemServicesField;
        
        private int? parentOrderItemIdField;
        
        private bool parentOrderItemIdFieldSpecified;
        
        private int? productIdField;
        
        private bool productIdFieldSpecified;
        
        private string productRefIdField;
        
        private string refIdField;
        
        private decimal? shippingCostField;
        
        private bool shippingCostFieldSpecified;
        
        private decimal? shippingCostOffField;
        
        private bool shippingCostOffFieldSpecified;
        
        private int? stockLikelyIdField;
        
        private bool stockLikelyIdFieldSpecified;
        
        private string stockLikelyIdV3Field;
        
        private decimal? unitMultiplierField;
        
        private bool unitMultiplierFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? BuyTogetherDiscountId {
            get {
                return this.buyTogetherDiscountIdField;
            }
            set {
                this.buyTogetherDiscountIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuyTogetherDiscountIdSpecified {
            get {
                return this.buyTogetherDiscountIdFieldSpecified;
            }
            set {
                this.buyTogetherDiscountIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Cost {
            get {
                return this.costField;
            }
            set {
                this.costField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostSpecified {
            get {
                return this.costFieldSpecified;
            }
            set {
                this.costFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CostOff {
            get {
                return this.costOffField;
            }
            set {
                this.costOffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostOffSpecified {
            get {
                return this.costOffFieldSpecified;
            }
            set {
                this.costOffFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CupomValue {
            get {
                return this.cupomValueField;
            }
            set {
                this.cupomValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CupomValueSpecified {
            get {
                return this.cupomValueFieldSpecified;
            }
            set {
                this.cupomValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CupomValueOff {
            get {
                return this.cupomValueOffField;
            }
            set {
                this.cupomValueOffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CupomValueOffSpecified {
            get {
                return this.cupomValueOffFieldSpecified;
            }
            set {
                this.cupomValueOffFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderItemDiscountDTO[] Discounts {
            get {
                return this.discountsField;
            }
            set {
                this.discountsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? GiftDiscountId {
            get {
                return this.giftDiscountIdField;
            }
            set {
                this.giftDiscountIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GiftDiscountIdSpecified {
            get {
                return this.giftDiscountIdFieldSpecified;
            }
            set {
                this.giftDiscountIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? Id {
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
        public bool? IsGift {
            get {
                return this.isGiftField;
            }
            set {
                this.isGiftField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsGiftSpecified {
            get {
                return this.isGiftFieldSpecified;
            }
            set {
                this.isGiftFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public bool? IsKit {
            get {
                return this.isKitField;
            }
            set {
                this.isKitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKitSpecified {
            get {
                return this.isKitFieldSpecified;
            }
            set {
                this.isKitFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public bool? IsStockImpact {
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
        public int? ItemId {
            get {
                return this.itemIdField;
            }
            set {
                this.itemIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemIdSpecified {
            get {
                return this.itemIdFieldSpecified;
            }
            set {
                this.itemIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? ListPrice {
            get {
                return this.listPriceField;
            }
            set {
                this.listPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListPriceSpecified {
            get {
                return this.listPriceFieldSpecified;
            }
            set {
                this.listPriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MeasurementUnit {
            get {
                return this.measurementUnitField;
            }
            set {
                this.measurementUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? OrderDeliveryId {
            get {
                return this.orderDeliveryIdField;
            }
            set {
                this.orderDeliveryIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrderDeliveryIdSpecified {
            get {
                return this.orderDeliveryIdFieldSpecified;
            }
            set {
                this.orderDeliveryIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public OrderItemServiceDTO[] OrderItemServices {
            get {
                return this.orderItemServicesField;
            }
            set {
                this.orderItemServicesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? ParentOrderItemId {
            get {
                return this.parentOrderItemIdField;
            }
            set {
                this.parentOrderItemIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParentOrderItemIdSpecified {
            get {
                return this.parentOrderItemIdFieldSpecified;
            }
            set {
                this.parentOrderItemIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? ProductId {
            get {
                return this.productIdField;
            }
            set {
                this.productIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductIdSpecified {
            get {
                return this.productIdFieldSpecified;
            }
            set {
                this.productIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ProductRefId {
            get {
                return this.productRefIdField;
            }
            set {
                this.productRefIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RefId {
            get {
                return this.refIdField;
            }
            set {
                this.refIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? ShippingCost {
            get {
                return this.shippingCostField;
            }
            set {
                this.shippingCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShippingCostSpecified {
            get {
                return this.shippingCostFieldSpecified;
            }
            set {
                this.shippingCostFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? ShippingCostOff {
            get {
                return this.shippingCostOffField;
            }
            set {
                this.shippingCostOffField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShippingCostOffSpecified {
            get {
                return this.shippingCostOffFieldSpecified;
            }
            set {
                this.shippingCostOffFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? StockLikelyId {
            get {
                return this.stockLikelyIdField;
            }
            set {
                this.stockLikelyIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StockLikelyIdSpecified {
            get {
                return this.stockLikelyIdFieldSpecified;
            }
            set {
                this.stockLikelyIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StockLikelyIdV3 {
            get {
                return this.stockLikelyIdV3Field;
            }
            set {
                this.stockLikelyIdV3Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? UnitMultiplier {
            get {
                return this.unitMultiplierField;
            }
            set {
                this.unitMultiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitMultiplierSpecified {
            get {
                return this.unitMultiplierFieldSpecified;
            }
            set {
                this.unitMultiplierFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.C" +
        "ontracts")]
    public class DistributionCenterDTO {
        
        private int? distributionCenterIDField;
        
        private bool distributionCenterIDFieldSpecified;
        
        private int? handlingTimeCostField;
        
        private bool handlingTimeCostFieldSpecified;
        
        private string nameField;
        
        private int? priorityField;
        
        private bool priorityFieldSpecified;
        
        private string taxIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? DistributionCenterID {
            get {
                return this.distributionCenterIDField;
            }
            set {
                this.distributionCenterIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DistributionCenterIDSpecified {
            get {
                return this.distributionCenterIDFieldSpecified;
            }
            set {
                this.distributionCenterIDFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? HandlingTimeCost {
            get {
                return this.handlingTimeCostField;
            }
            set {
                this.handlingTimeCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HandlingTimeCostSpecified {
            get {
                return this.handlingTimeCostFieldSpecified;
            }
            set {
                this.handlingTimeCostFieldSpecified = value;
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
        public int? Priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrioritySpecified {
            get {
                return this.priorityFieldSpecified;
            }
            set {
                this.priorityFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TaxID {
            get {
                return this.taxIDField;
            }
            set {
                this.taxIDField = value;
            }
        }
    }
}
