#pragma warning disable 1591

namespace jalriren.biz.VtexWS {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Maps GiftListInsertUpdate onto its SOAP action with literal use and wrapped parameters,
        /// so the one giftList argument becomes a child element of a wrapper named after the
        /// operation. IsNullable on the argument and on the return means null is written or read as
        /// an element marked nil rather than being left out.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftListDTO GiftListInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GiftListDTO giftList) {
            // Returns null for every input, the same value a nil response maps to, so callers need
            // a null check before reading the result.
            return null;
        }

        /// <summary>
        /// Takes the same argument as the overload below but no userState. The body is empty, so
        /// calling it has no effect.
        /// </summary>
        public void GiftListInsertUpdateAsync(GiftListDTO giftList) {
        }
        
        /// <summary>
        /// userState is an object the caller picks to tell concurrent calls apart. The body is
        /// empty and the value is not kept.
        /// </summary>
        public void GiftListInsertUpdateAsync(GiftListDTO giftList, object userState) {
        }
        
        /// <summary>
        /// Takes its argument as a plain object. The body is empty.
        /// </summary>
        private void OnGiftListInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Each filter travels with a Specified flag. XmlIgnore keeps the flag itself off the wire,
        /// and by the serializer's naming rule a false flag leaves its partner element out, while a
        /// true flag with a null value writes a nil element. For example, giftListId 42 with
        /// giftListIdSpecified true and every other flag false maps to a request holding only the
        /// giftListId filter. Returned items are read in the data contract namespace named in the
        /// item attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListV2Filters", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListDTO[] GiftListV2Filters([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> giftListTypeId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool giftListTypeIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> giftListId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool giftListIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> clientId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool clientIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.DateTime> eventDateSince, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool eventDateSinceSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.DateTime> eventDateUntil, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool eventDateUntilSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<bool> isActive, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool isActiveSpecified) {
            // Returns null whatever filters are passed, so code that loops over the result needs a
            // null check.
            return null;
        }

        /// <summary>
        /// Takes the same twelve arguments, in the same value and flag pairs and order, as the
        /// synchronous method. The body is empty.
        /// </summary>
        public void GiftListV2FiltersAsync(System.Nullable<int> giftListTypeId, bool giftListTypeIdSpecified, System.Nullable<int> giftListId, bool giftListIdSpecified, System.Nullable<int> clientId, bool clientIdSpecified, System.Nullable<System.DateTime> eventDateSince, bool eventDateSinceSpecified, System.Nullable<System.DateTime> eventDateUntil, bool eventDateUntilSpecified, System.Nullable<bool> isActive, bool isActiveSpecified) {
        }
        
        /// <summary>
        /// Same arguments plus userState. The body is empty.
        /// </summary>
        public void GiftListV2FiltersAsync(System.Nullable<int> giftListTypeId, bool giftListTypeIdSpecified, System.Nullable<int> giftListId, bool giftListIdSpecified, System.Nullable<int> clientId, bool clientIdSpecified, System.Nullable<System.DateTime> eventDateSince, bool eventDateSinceSpecified, System.Nullable<System.DateTime> eventDateUntil, bool eventDateUntilSpecified, System.Nullable<bool> isActive, bool isActiveSpecified, object userState) {
        }
        
        private void OnGiftListV2FiltersOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a search on three nullable strings and an optional event date. A null string
        /// maps to a nil element, not an empty one. eventDate follows the flag rule above, so
        /// eventDateSpecified false leaves the date out even when eventDate holds a value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSearch", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListDTO[] GiftListSearch([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string eventLocation, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string eventCity, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.DateTime> eventDate, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool eventDateSpecified) {
            // Returns null for any search terms.
            return null;
        }

        /// <summary>
        /// Same five arguments as the synchronous search. The body is empty.
        /// </summary>
        public void GiftListSearchAsync(string clientName, string eventLocation, string eventCity, System.Nullable<System.DateTime> eventDate, bool eventDateSpecified) {
        }
        
        public void GiftListSearchAsync(string clientName, string eventLocation, string eventCity, System.Nullable<System.DateTime> eventDate, bool eventDateSpecified, object userState) {
        }

        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListSearchOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Same mapping as GiftListSearch, with clientSurname added between clientName and
        /// eventLocation. In wrapped literal style the elements follow parameter order, so each
        /// argument's position matters when changing the signature.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSearchWithSurname", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListDTO[] GiftListSearchWithSurname([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientSurname, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string eventLocation, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string eventCity, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.DateTime> eventDate, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool eventDateSpecified) {
            // Returns null for any search terms.
            return null;
        }

        /// <summary>
        /// The asynchronous forms repeat the six arguments in the synchronous order. Their bodies
        /// are empty.
        /// </summary>
        public void GiftListSearchWithSurnameAsync(string clientName, string clientSurname, string eventLocation, string eventCity, System.Nullable<System.DateTime> eventDate, bool eventDateSpecified) {
        }
        
        public void GiftListSearchWithSurnameAsync(string clientName, string clientSurname, string eventLocation, string eventCity, System.Nullable<System.DateTime> eventDate, bool eventDateSpecified, object userState) {
        }
        
        private void OnGiftListSearchWithSurnameOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Takes and returns arrays. XmlArray with IsNullable maps a null array to a nil element,
        /// and XmlArrayItem puts each member element in the data contract namespace instead of the
        /// wrapper's namespace. An empty array maps to an empty element, which is a different case
        /// from nil.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListMemberInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListMemberDTO[] GiftListMemberInsertUpdate([System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] GiftListMemberDTO[] giftListMember) {
            // Returns null whatever array is passed, including an empty one.
            return null;
        }

        /// <summary>
        /// The body is empty, so the array is neither read nor kept.
        /// </summary>
        public void GiftListMemberInsertUpdateAsync(GiftListMemberDTO[] giftListMember) {
        }
        
        public void GiftListMemberInsertUpdateAsync(GiftListMemberDTO[] giftListMember, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListMemberInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Both ids are plain ints, not nullable, so their Specified flags are the only way to
        /// leave an id out. With GiftListMemberIdSpecified false the member id is not written, even
        /// if it is nonzero. The method returns nothing, so it has no return attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListMemberDelete", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GiftListMemberDelete(int GiftListMemberId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool GiftListMemberIdSpecified, int GiftListId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool GiftListIdSpecified) {
        }
        
        /// <summary>
        /// Same four arguments as the synchronous delete. The body is empty.
        /// </summary>
        public void GiftListMemberDeleteAsync(int GiftListMemberId, bool GiftListMemberIdSpecified, int GiftListId, bool GiftListIdSpecified) {
        }
        
        public void GiftListMemberDeleteAsync(int GiftListMemberId, bool GiftListMemberIdSpecified, int GiftListId, bool GiftListIdSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListMemberDeleteOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Maps one nullable item in and one nullable item out. Both use the element form, not the
        /// array form, so one item is sent per call.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSkuInsert", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftListStockKeepingUnitDTO GiftListSkuInsert([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GiftListStockKeepingUnitDTO giftListSku) {
            // Returns null for any item passed.
            return null;
        }

        /// <summary>
        /// The body is empty, so the item is not sent.
        /// </summary>
        public void GiftListSkuInsertAsync(GiftListStockKeepingUnitDTO giftListSku) {
        }
        
        public void GiftListSkuInsertAsync(GiftListStockKeepingUnitDTO giftListSku, object userState) {
        }
        
        private void OnGiftListSkuInsertOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// idGiftList is a non nullable int, so its flag decides whether it is written. The default
        /// 0 is sent only when the flag is true: (0, true) maps to an explicit zero id, and (0,
        /// false) maps to no id element. Returned items use the data contract namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSkuGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public GiftListStockKeepingUnitDTO[] GiftListSkuGet(int idGiftList, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idGiftListSpecified) {
            // Returns null for any list id.
            return null;
        }

        /// <summary>
        /// Same pair of arguments. The body is empty.
        /// </summary>
        public void GiftListSkuGetAsync(int idGiftList, bool idGiftListSpecified) {
        }
        
        public void GiftListSkuGetAsync(int idGiftList, bool idGiftListSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListSkuGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// giftListId, skuId and Quantity are ints written only when their flags are true. orderId
        /// can also be null with its flag true, which maps to a nil element. For example, (10,
        /// true, 55, true, 2, true, null, false) maps to list 10, item 55, quantity 2 and no order
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSkuSetPurchased", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GiftListSkuSetPurchased(int giftListId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool giftListIdSpecified, int skuId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool skuIdSpecified, int Quantity, [System.Xml.Serialization.XmlIgnoreAttribute()] bool QuantitySpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> orderId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool orderIdSpecified) {
        }
        
        /// <summary>
        /// Same eight arguments in the same order. The body is empty.
        /// </summary>
        public void GiftListSkuSetPurchasedAsync(int giftListId, bool giftListIdSpecified, int skuId, bool skuIdSpecified, int Quantity, bool QuantitySpecified, System.Nullable<int> orderId, bool orderIdSpecified) {
        }
        
        public void GiftListSkuSetPurchasedAsync(int giftListId, bool giftListIdSpecified, int skuId, bool skuIdSpecified, int Quantity, bool QuantitySpecified, System.Nullable<int> orderId, bool orderIdSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListSkuSetPurchasedOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Combines a flagged list id with an array of StockKeepingUnitQuantityDTO whose item
        /// elements use the data contract namespace. A null array maps to nil, and an empty array
        /// maps to an empty element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSkuDeleteByList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GiftListSkuDeleteByList(int giftListId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool giftListIdSpecified, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] StockKeepingUnitQuantityDTO[] skuQuantity) {
        }
        
        /// <summary>
        /// Same arguments as the synchronous form. The body is empty.
        /// </summary>
        public void GiftListSkuDeleteByListAsync(int giftListId, bool giftListIdSpecified, StockKeepingUnitQuantityDTO[] skuQuantity) {
        }
        
        public void GiftListSkuDeleteByListAsync(int giftListId, bool giftListIdSpecified, StockKeepingUnitQuantityDTO[] skuQuantity, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListSkuDeleteByListOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Uses the same three flagged ints as GiftListSkuSetPurchased, minus the order id. Element
        /// names come straight from parameter names, including the capital in Quantity, so renaming
        /// a parameter changes the element the declaration maps to.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListSkuDelete", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GiftListSkuDelete(int giftListId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool giftListIdSpecified, int skuId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool skuIdSpecified, int Quantity, [System.Xml.Serialization.XmlIgnoreAttribute()] bool QuantitySpecified) {
        }
        
        /// <summary>
        /// The body is empty, so no item is removed.
        /// </summary>
        public void GiftListSkuDeleteAsync(int giftListId, bool giftListIdSpecified, int skuId, bool skuIdSpecified, int Quantity, bool QuantitySpecified) {
        }
        
        public void GiftListSkuDeleteAsync(int giftListId, bool giftListIdSpecified, int skuId, bool skuIdSpecified, int Quantity, bool QuantitySpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftListSkuDeleteOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Id is written only when IdSpecified is true. The returned card is nullable, so a nil
        /// response maps to null.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftCardGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftCardDTO GiftCardGet(int Id, [System.Xml.Serialization.XmlIgnoreAttribute()] bool IdSpecified) {
            // Returns null for any id.
            return null;
        }

        /// <summary>
        /// Same two arguments. The body is empty.
        /// </summary>
        public void GiftCardGetAsync(int Id, bool IdSpecified) {
        }
        
        public void GiftCardGetAsync(int Id, bool IdSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftCardGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// The element name is taken from the parameter name redeptionCode as written, and the
        /// action from the operation name, so renaming either changes what the declaration maps to.
        /// A null code maps to a nil element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftCardGetByRedeptionCode", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftCardDTO GiftCardGetByRedeptionCode([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string redeptionCode) {
            // Returns null for any code.
            return null;
        }
        
        /// <summary>
        /// The body is empty, so the code is not sent.
        /// </summary>
        public void GiftCardGetByRedeptionCodeAsync(string redeptionCode) {
        }
        
        public void GiftCardGetByRedeptionCodeAsync(string redeptionCode, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnGiftCardGetByRedeptionCodeOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// errorType is a non nullable value with its own flag, so errorTypeSpecified false leaves
        /// it out. The error string has no flag, so a null string is always written as nil rather
        /// than omitted.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationLogError", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void IntegrationLogError(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string error) {
        }
        
        /// <summary>
        /// Same three arguments. The body is empty, so nothing is logged.
        /// </summary>
        public void IntegrationLogErrorAsync(ErrorType errorType, bool errorTypeSpecified, string error) {
        }
        
        public void IntegrationLogErrorAsync(ErrorType errorType, bool errorTypeSpecified, string error, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnIntegrationLogErrorOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Takes only the errorType pair, so with errorTypeSpecified false the request wrapper it
        /// maps to has no child elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationLog", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void IntegrationLog(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified) {
        }
        
        /// <summary>
        /// The body is empty, so nothing is logged.
        /// </summary>
        public void IntegrationLogAsync(ErrorType errorType, bool errorTypeSpecified) {
        }
        
        public void IntegrationLogAsync(ErrorType errorType, bool errorTypeSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnIntegrationLogOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Mixes the parameter styles. errorType and topRows are plain values controlled only by
        /// their flags, while integrationErrorId can also be null with its flag true. For example,
        /// errorType flagged true, integrationErrorId null with flag false and topRows 50 flagged
        /// true maps to two elements and no id.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationErrorGetAllByErrorTypeAndId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Co" +
            "ntracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public IntegrationErrorDTO[] IntegrationErrorGetAllByErrorTypeAndId(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> integrationErrorId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool integrationErrorIdSpecified, int topRows, [System.Xml.Serialization.XmlIgnoreAttribute()] bool topRowsSpecified) {
            // Returns null for any filter or row count.
            return null;
        }

        /// <summary>
        /// Same six arguments in the same order. The body is empty.
        /// </summary>
        public void IntegrationErrorGetAllByErrorTypeAndIdAsync(ErrorType errorType, bool errorTypeSpecified, System.Nullable<int> integrationErrorId, bool integrationErrorIdSpecified, int topRows, bool topRowsSpecified) {
        }
        
        public void IntegrationErrorGetAllByErrorTypeAndIdAsync(ErrorType errorType, bool errorTypeSpecified, System.Nullable<int> integrationErrorId, bool integrationErrorIdSpecified, int topRows, bool topRowsSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnIntegrationErrorGetAllByErrorTypeAndIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Uses the same errorType pair as the other log operations, plus a nullable message and an
        /// optional orderId. message has no flag, so a null message is always written as nil, while
        /// orderId is left out whenever orderIdSpecified is false.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/IntegrationLogEvent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void IntegrationLogEvent(ErrorType errorType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool errorTypeSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string message, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> orderId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] bool orderIdSpecified) {
        }

        /// <summary>
        /// Same five arguments. The body is empty, so no event is recorded.
        /// </summary>
        public void IntegrationLogEventAsync(ErrorType errorType, bool errorTypeSpecified, string message, System.Nullable<int> orderId, bool orderIdSpecified) {
        }
        
        /// <summary>
        /// Same arguments plus userState, which is not kept.
        /// </summary>
        public void IntegrationLogEventAsync(ErrorType errorType, bool errorTypeSpecified, string message, System.Nullable<int> orderId, bool orderIdSpecified, object userState) {
        }
        
        /// <summary>
        /// Takes a plain object. The body is empty.
        /// </summary>
        private void OnIntegrationLogEventOperationCompleted(object arg) {
        }
    }
}

#pragma warning restore 1591
