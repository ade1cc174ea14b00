namespace jalriren.biz.VtexWS {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IService", Namespace="http://tempuri.org/")]
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback WareHouseIStockableUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback WareHouseIStockableUpdateV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback WareHouseIStockableGetByStockKeepingUnitOperationCompleted;
        
        private System.Threading.SendOrPostCallback WareHouseIStockableGetByStockKeepingUnitV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback NewsletterGetAllByDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitPriceUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitPriceUpdateByRefIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetByManufacturerCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetByRefIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductGetByRefIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductGetSimilarCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductGetAllFromUpdatedDateAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductActiveOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitKitListByParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitKitListBySkuIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationSettingsOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitKitDeleteByParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitKitInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitActiveOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetAllByProductOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetAllFromUpdatedDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetAllFromUpdatedDateAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitGetByEanOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetByClientCpfOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetByStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetNext50FromIdV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetInteractionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderGetByStatusByQuantityOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderChangeStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderStatusGetAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderPaymentGetAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderChangeTrackingNumberOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrderChangeTrackingNumberV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetByCPFOperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetByEmailV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetByGuidV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientGetAllFromCreatedDateAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientInsertUpdateV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback FreightCalculateV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ZipCodeGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback FreightGetAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddressByAddressClientOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddressGetByClientIdV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback AddressGetByClientIdV2OperationCompleted;
        
        private System.Threading.SendOrPostCallback AddressInsertUpdateV3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ServiceGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServicePriceGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServicePriceListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServiceInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServicePriceInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitServiceGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitServiceListOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitServiceInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback BrandGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback BrandGetByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback BrandInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback CategoryGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback CategoryGetByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback CategoryInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImageServiceCopyAllImagesFromSkuToSkuOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImageServiceInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImageInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImageListByStockKeepingUnitIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitImageRemoveOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitImageRemoveByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitEspecificationListBySkuIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationListByProductIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitComplementInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationInsertOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationInsertByListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationInsertByFieldIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationInsertByListFieldIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductEspecificationTextInsertByFieldIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitEspecificationInsertByListOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitEspecificationInsertOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProductSetSimilarCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback StoreListOperationCompleted;
        
        private System.Threading.SendOrPostCallback StoreGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockKeepingUnitEspecificationInsertByFieldIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftCardInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftCardTransactionItemInsertOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetByClientEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetByClientCpfOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetByCreatedDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetAllFromCreatedDateAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetAllBetweenEventDateIntervalAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetByModifiedDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetAllFromModifiedDateAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListGetByGiftedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListV2FiltersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSearchOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSearchWithSurnameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListMemberInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListMemberDeleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSkuInsertOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSkuGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSkuSetPurchasedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSkuDeleteByListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftListSkuDeleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftCardGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GiftCardGetByRedeptionCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationLogErrorOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationErrorGetAllByErrorTypeAndIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationLogEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationInterfaceGetAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationLogErrorInsertUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback IntegrationErrorCheckInstanceExistsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateNotifyShippingOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Service() {
            this.Url = global::jalriren.biz.Properties.Settings.Default.jalriren_biz_VtexWS_Service;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return base.Url;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return base.UseDefaultCredentials;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event WareHouseIStockableUpdateCompletedEventHandler WareHouseIStockableUpdateCompleted;
        
        public event WareHouseIStockableUpdateV3CompletedEventHandler WareHouseIStockableUpdateV3Completed;
        
        public event WareHouseIStockableGetByStockKeepingUnitCompletedEventHandler WareHouseIStockableGetByStockKeepingUnitCompleted;
        
        public event WareHouseIStockableGetByStockKeepingUnitV3CompletedEventHandler WareHouseIStockableGetByStockKeepingUnitV3Completed;
        
        public event NewsletterGetAllByDateCompletedEventHandler NewsletterGetAllByDateCompleted;
        
        public event StockKeepingUnitInsertUpdateCompletedEventHandler StockKeepingUnitInsertUpdateCompleted;
    }
}
