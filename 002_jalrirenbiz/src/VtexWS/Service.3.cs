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
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/WareHouseIStockableUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void WareHouseIStockableUpdate(int IdEstoque, [System.Xml.Serialization.XmlIgnoreAttribute()] bool IdEstoqueSpecified, int IdSku, [System.Xml.Serialization.XmlIgnoreAttribute()] bool IdSkuSpecified, int Quantidade, [System.Xml.Serialization.XmlIgnoreAttribute()] bool QuantidadeSpecified, System.DateTime dateOfAvailability, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dateOfAvailabilitySpecified) {
        }
        
        /// <remarks/>
        public void WareHouseIStockableUpdateAsync(int IdEstoque, bool IdEstoqueSpecified, int IdSku, bool IdSkuSpecified, int Quantidade, bool QuantidadeSpecified, System.DateTime dateOfAvailability, bool dateOfAvailabilitySpecified) {
        }
        
        /// <remarks/>
        public void WareHouseIStockableUpdateAsync(int IdEstoque, bool IdEstoqueSpecified, int IdSku, bool IdSkuSpecified, int Quantidade, bool QuantidadeSpecified, System.DateTime dateOfAvailability, bool dateOfAvailabilitySpecified, object userState) {
        }
        
        /// <remarks/>
        public event CategoryGetByNameCompletedEventHandler CategoryGetByNameCompleted;
        
        /// <remarks/>
        public event CategoryInsertUpdateCompletedEventHandler CategoryInsertUpdateCompleted;
        
        /// <remarks/>
        public event ImageServiceCopyAllImagesFromSkuToSkuCompletedEventHandler ImageServiceCopyAllImagesFromSkuToSkuCompleted;
        
        /// <remarks/>
        public event ImageServiceInsertUpdateCompletedEventHandler ImageServiceInsertUpdateCompleted;
        
        /// <remarks/>
        public event ImageInsertUpdateCompletedEventHandler ImageInsertUpdateCompleted;
        
        /// <remarks/>
        public event ImageListByStockKeepingUnitIdCompletedEventHandler ImageListByStockKeepingUnitIdCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitImageRemoveCompletedEventHandler StockKeepingUnitImageRemoveCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitImageRemoveByNameCompletedEventHandler StockKeepingUnitImageRemoveByNameCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitEspecificationListBySkuIdCompletedEventHandler StockKeepingUnitEspecificationListBySkuIdCompleted;
        
        /// <remarks/>
        public event ProductEspecificationListByProductIdCompletedEventHandler ProductEspecificationListByProductIdCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitComplementInsertUpdateCompletedEventHandler StockKeepingUnitComplementInsertUpdateCompleted;
        
        /// <remarks/>
        public event ProductEspecificationInsertCompletedEventHandler ProductEspecificationInsertCompleted;
        
        /// <remarks/>
        public event ProductEspecificationInsertByListCompletedEventHandler ProductEspecificationInsertByListCompleted;
        
        /// <remarks/>
        public event ProductEspecificationInsertByFieldIdCompletedEventHandler ProductEspecificationInsertByFieldIdCompleted;
        
        /// <remarks/>
        public event ProductEspecificationInsertByListFieldIdsCompletedEventHandler ProductEspecificationInsertByListFieldIdsCompleted;
        
        /// <remarks/>
        public event ProductEspecificationTextInsertByFieldIdCompletedEventHandler ProductEspecificationTextInsertByFieldIdCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitEspecificationInsertByListCompletedEventHandler StockKeepingUnitEspecificationInsertByListCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitEspecificationInsertCompletedEventHandler StockKeepingUnitEspecificationInsertCompleted;
        
        /// <remarks/>
        public event ProductSetSimilarCategoryCompletedEventHandler ProductSetSimilarCategoryCompleted;
        
        /// <remarks/>
        public event StoreListCompletedEventHandler StoreListCompleted;
        
        /// <remarks/>
        public event StoreGetCompletedEventHandler StoreGetCompleted;
        
        /// <remarks/>
        public event StockKeepingUnitEspecificationInsertByFieldIdCompletedEventHandler StockKeepingUnitEspecificationInsertByFieldIdCompleted;
        
        /// <remarks/>
        public event GiftCardInsertUpdateCompletedEventHandler GiftCardInsertUpdateCompleted;
        
        /// <remarks/>
        public event GiftCardTransactionItemInsertCompletedEventHandler GiftCardTransactionItemInsertCompleted;
        
        /// <remarks/>
        public event GiftListGetCompletedEventHandler GiftListGetCompleted;
        
        /// <remarks/>
        public event GiftListGetByClientEmailCompletedEventHandler GiftListGetByClientEmailCompleted;
        
        /// <remarks/>
        public event GiftListGetByClientCpfCompletedEventHandler GiftListGetByClientCpfCompleted;
        
        /// <remarks/>
        public event GiftListGetTypeCompletedEventHandler GiftListGetTypeCompleted;
        
        /// <remarks/>
        public event GiftListGetByCreatedDateCompletedEventHandler GiftListGetByCreatedDateCompleted;
        
        /// <remarks/>
        public event GiftListGetAllFromCreatedDateAndIdCompletedEventHandler GiftListGetAllFromCreatedDateAndIdCompleted;
        
        /// <remarks/>
        public event GiftListGetAllBetweenEventDateIntervalAndIdCompletedEventHandler GiftListGetAllBetweenEventDateIntervalAndIdCompleted;
        
        /// <remarks/>
        public event GiftListGetByModifiedDateCompletedEventHandler GiftListGetByModifiedDateCompleted;
        
        /// <remarks/>
        public event GiftListGetAllFromModifiedDateAndIdCompletedEventHandler GiftListGetAllFromModifiedDateAndIdCompleted;
        
        /// <remarks/>
        public event GiftListGetByGiftedCompletedEventHandler GiftListGetByGiftedCompleted;
        
        /// <remarks/>
        public event GiftListInsertUpdateCompletedEventHandler GiftListInsertUpdateCompleted;
        
        /// <remarks/>
        public event GiftListV2FiltersCompletedEventHandler GiftListV2FiltersCompleted;
        
        /// <remarks/>
        public event GiftListSearchCompletedEventHandler GiftListSearchCompleted;
        
        /// <remarks/>
        public event GiftListSearchWithSurnameCompletedEventHandler GiftListSearchWithSurnameCompleted;
        
        /// <remarks/>
        public event GiftListMemberInsertUpdateCompletedEventHandler GiftListMemberInsertUpdateCompleted;
        
        /// <remarks/>
        public event GiftListMemberDeleteCompletedEventHandler GiftListMemberDeleteCompleted;
        
        /// <remarks/>
        public event GiftListSkuInsertCompletedEventHandler GiftListSkuInsertCompleted;
        
        /// <remarks/>
        public event GiftListSkuGetCompletedEventHandler GiftListSkuGetCompleted;
        
        /// <remarks/>
        public event GiftListSkuSetPurchasedCompletedEventHandler GiftListSkuSetPurchasedCompleted;
        
        /// <remarks/>
        public event GiftListSkuDeleteByListCompletedEventHandler GiftListSkuDeleteByListCompleted;
        
        /// <remarks/>
        public event GiftListSkuDeleteCompletedEventHandler GiftListSkuDeleteCompleted;
        
        /// <remarks/>
        public event GiftCardGetCompletedEventHandler GiftCardGetCompleted;
        
        /// <remarks/>
        public event GiftCardGetByRedeptionCodeCompletedEventHandler GiftCardGetByRedeptionCodeCompleted;
        
        /// <remarks/>
        public event IntegrationLogErrorCompletedEventHandler IntegrationLogErrorCompleted;
        
        /// <remarks/>
        public event IntegrationLogCompletedEventHandler IntegrationLogCompleted;
        
        /// <remarks/>
        public event IntegrationErrorGetAllByErrorTypeAndIdCompletedEventHandler IntegrationErrorGetAllByErrorTypeAndIdCompleted;
        
        /// <remarks/>
        public event IntegrationLogEventCompletedEventHandler IntegrationLogEventCompleted;
        
        /// <remarks/>
        public event IntegrationInterfaceGetAllCompletedEventHandler IntegrationInterfaceGetAllCompleted;
        
        /// <remarks/>
        public event IntegrationLogErrorInsertUpdateCompletedEventHandler IntegrationLogErrorInsertUpdateCompleted;
        
        /// <remarks/>
        public event IntegrationErrorCheckInstanceExistsCompletedEventHandler IntegrationErrorCheckInstanceExistsCompleted;
        
        /// <remarks/>
        public event UpdateNotifyShippingCompletedEventHandler UpdateNotifyShippingCompleted;
    }
}
