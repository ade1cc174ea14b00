/*
 * Declares the client side of a remote store-admin SOAP service as a partial class derived from
 * SoapHttpClientProtocol, so it inherits that base's Url, Credentials and Timeout settings. Every
 * operation has the same shape: a synchronous method whose attributes fix the SOAP action, the
 * wrapper namespaces and literal, wrapped encoding; two Async overloads, the shorter one lacking a
 * userState; and a private completion handler that takes one object argument. Value-type
 * parameters travel with a bool Specified partner that decides whether the value is written to the
 * request at all. In the bodies shown, the synchronous methods return null, or false through their
 * out parameters, and the Async methods and handlers return without doing anything, so callers
 * must accept null as a possible result.
 */
namespace jalriren.biz.VtexWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
		/// <summary>
		/// Async form of ProductEspecificationTextInsertByFieldId without a userState. It takes the
		/// product id and field id, each with its Specified flag, plus the Description text. The
		/// body is empty, so the call returns at once and no completion handler runs afterwards.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationTextInsertByFieldIdAsync(int idProduct, bool idProductSpecified, int fieldId, bool fieldIdSpecified, string Description) {
        }
        
		/// <summary>
		/// Same call with a userState object added. Under the event-based async pattern that
		/// SoapHttpClientProtocol.InvokeAsync follows, userState is the key a caller uses to tell
		/// concurrent calls apart when their completions arrive. This body returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationTextInsertByFieldIdAsync(int idProduct, bool idProductSpecified, int fieldId, bool fieldIdSpecified, string Description, object userState) {
        }

		/// <summary>
		/// Has the SendOrPostCallback shape (void, one object argument), which is the callback type
		/// InvokeAsync accepts for completion. The body is empty, so nothing is raised when it is
		/// called.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationTextInsertByFieldIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Bulk form of the SKU specification insert, in which one request carries the whole array.
        /// With the wrapped, literal style the request body is a single element named after the
        /// method, in the request namespace, with one child per parameter. The array items are
        /// qualified with the data-contract namespace given on the parameter, and IsNullable makes
        /// a null array go out as a nil element rather than be left out. The method returns
        /// nothing, and its body is empty.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitEspecificationInsertByList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByList([System.Xml.Serialization.XmlArrayAttribute(IsNullable=true), System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")] StockKeepingUnitFieldNameDTO[] listStockKeepingUnitName) {
        }
        
		/// <summary>
		/// Async counterpart taking the same array and returning no result. The body is empty and
		/// returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByListAsync(StockKeepingUnitFieldNameDTO[] listStockKeepingUnitName) {
        }
        
		/// <summary>
		/// Same as the overload above, with a userState that would identify this call in its
		/// completion. It returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByListAsync(StockKeepingUnitFieldNameDTO[] listStockKeepingUnitName, object userState) {
        }

		/// <summary>
		/// Completion callback for the bulk SKU insert, with the single object argument a
		/// SendOrPostCallback takes. Its body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitEspecificationInsertByListOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Inserts one SKU specification identified by field name. idSkuSpecified is marked
        /// XmlIgnore, so the flag is never written itself but controls whether idSku is: idSku = 42
        /// with idSkuSpecified = false sends no idSku element. A null fieldName goes out as a nil
        /// element. The fieldValues items carry the serialization arrays namespace, which
        /// data-contract services use for plain string arrays, so changing that namespace changes
        /// how the service reads the values.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitEspecificationInsert", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsert(int idSku, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idSkuSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string fieldName, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true), System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] fieldValues) {
        }
        
		/// <summary>
		/// Async form taking the same four arguments, the Specified flag included, because the
		/// Async signatures mirror the synchronous one. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertAsync(int idSku, bool idSkuSpecified, string fieldName, string[] fieldValues) {
        }
        
		/// <summary>
		/// userState overload of the SKU specification insert. The body returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertAsync(int idSku, bool idSkuSpecified, string fieldName, string[] fieldValues, object userState) {
        }

		/// <summary>
		/// Completion handler for the SKU specification insert. It takes the raw callback argument
		/// and does nothing with it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitEspecificationInsertOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Links a product to a similar category, sending two ids that each have their own
        /// Specified flag, so each id is written or left out independently. Example: productId = 10
        /// with productIdSpecified = true, and categoryId = 5 with categoryIdSpecified = false,
        /// puts only productId in the request. The method has no result, and its body is empty.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductSetSimilarCategory", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductSetSimilarCategory(int productId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool productIdSpecified, int categoryId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool categoryIdSpecified) {
        }
        
		/// <summary>
		/// Async form that mirrors all four parameters of the synchronous call. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductSetSimilarCategoryAsync(int productId, bool productIdSpecified, int categoryId, bool categoryIdSpecified) {
        }
        
		/// <summary>
		/// Adds userState to the async call above. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductSetSimilarCategoryAsync(int productId, bool productIdSpecified, int categoryId, bool categoryIdSpecified, object userState) {
        }

		/// <summary>
		/// Completion handler for ProductSetSimilarCategory. Its body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductSetSimilarCategoryOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Lists stores without taking any arguments. Because the return is marked as a nullable
        /// array, a nil result element reads back as null rather than as an empty array, and each
        /// item is read in the data-contract namespace given on the return.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StoreList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public StoreDTO[] StoreList() {
            // Returns null, the same value a nil reply would give, so callers must check for null
            // before they loop over the stores.
            return null;
        }
        
		/// <summary>
		/// Async form of StoreList with no arguments. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StoreListAsync() {
        }
        
		/// <summary>
		/// StoreList async overload that takes only a userState. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StoreListAsync(object userState) {
        }

		/// <summary>
		/// Completion handler for StoreList, with the one-object callback signature. It does
		/// nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStoreListOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Reads one store by id. storeIdSpecified decides whether storeId is sent, and IsNullable
        /// on the return lets a nil reply read back as null.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StoreGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public StoreDTO StoreGet(int storeId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool storeIdSpecified) {
            // Always null here, so every caller has to null-check before it reads any StoreDTO
            // member.
            return null;
        }
        
		/// <summary>
		/// Async form of StoreGet that mirrors the id and its Specified flag. It returns
		/// immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StoreGetAsync(int storeId, bool storeIdSpecified) {
        }
        
		/// <summary>
		/// userState overload of StoreGet. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StoreGetAsync(int storeId, bool storeIdSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStoreGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Differs from StockKeepingUnitEspecificationInsert in naming the field by its numeric
        /// fieldId instead of a fieldName string. That gives both ids Specified flags: fieldId = 7
        /// with fieldIdSpecified = false sends no fieldId element. The values array uses the same
        /// serialization arrays namespace and nil handling as the name-keyed variant.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitEspecificationInsertByFieldId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByFieldId(int idSku, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idSkuSpecified, int fieldId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool fieldIdSpecified, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true), System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] fieldValues) {
        }
        
		/// <summary>
		/// Async form of the field-id insert, with both Specified flags and the values array. It
		/// returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByFieldIdAsync(int idSku, bool idSkuSpecified, int fieldId, bool fieldIdSpecified, string[] fieldValues) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationInsertByFieldIdAsync(int idSku, bool idSkuSpecified, int fieldId, bool fieldIdSpecified, string[] fieldValues, object userState) {
        }

		/// <summary>
		/// Completion handler for the field-id SKU insert. Its body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitEspecificationInsertByFieldIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Sends one GiftCardDTO and gets one back in the same wrapped reply. IsNullable on both
        /// sides means a null card goes out as a nil element and a nil reply reads back as null.
        /// The single method handles both insert and update, as its name states.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftCardInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftCardDTO GiftCardInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GiftCardDTO giftcard) {
            // Returns null, so a caller must check the result before it dereferences it.
            return null;
        }
        
		/// <summary>
		/// Async form of GiftCardInsertUpdate that takes the card. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftCardInsertUpdateAsync(GiftCardDTO giftcard) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftCardInsertUpdateAsync(GiftCardDTO giftcard, object userState) {
        }

		/// <summary>
		/// Completion handler for GiftCardInsertUpdate. It does nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftCardInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Reports its result through out parameters instead of a return value. The result arrives
        /// as a bool and its Specified partner tells whether the reply held that element at all.
        /// Since a bool defaults to false, a missing element and a real false result can only be
        /// told apart by the Specified flag.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftCardTransactionItemInsert", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftCardTransactionItemInsert([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GiftCardTransactionItemDTO giftCardTransactionItem, out bool GiftCardTransactionItemInsertResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool GiftCardTransactionItemInsertResultSpecified) {
			// C# requires both out parameters to be assigned before the method returns. The pair
			// false/false reads as "no result present", so callers should test the Specified flag
			// before trusting the result.
			GiftCardTransactionItemInsertResult = false;
			GiftCardTransactionItemInsertResultSpecified = false;
        }
        
		/// <summary>
		/// Async form that takes only the transaction item. No result flags appear in this
		/// signature. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftCardTransactionItemInsertAsync(GiftCardTransactionItemDTO giftCardTransactionItem) {
        }
        
		/// <summary>
		/// userState overload of the transaction item insert. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftCardTransactionItemInsertAsync(GiftCardTransactionItemDTO giftCardTransactionItem, object userState) {
        }

		/// <summary>
		/// Completion handler for GiftCardTransactionItemInsert. Its body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftCardTransactionItemInsertOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Reads one gift list by id, sent only when idGiftListSpecified is true. A nil reply reads
        /// back as null.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftListDTO GiftListGet(int idGiftList, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idGiftListSpecified) {
            // Returns null, so callers need a null check before they use the gift list.
            return null;
        }
        
		/// <summary>
		/// Async form that mirrors the id and its Specified flag. It returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAsync(int idGiftList, bool idGiftListSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAsync(int idGiftList, bool idGiftListSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Looks up gift lists by a client email string. Strings need no Specified flag, because a
        /// null email is written as a nil element (IsNullable) rather than left out. The result is
        /// a nullable array of GiftListDTO in the data-contract namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetByClientEmail", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetByClientEmail([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientEmail) {
            // Returns null, so callers must not assume they get an empty array when no lists are
            // found.
            return null;
        }
        
		/// <summary>
		/// Async form of the email lookup. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByClientEmailAsync(string clientEmail) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByClientEmailAsync(string clientEmail, object userState) {
        }

		/// <summary>
		/// Completion handler for the email lookup. It does nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetByClientEmailOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// In wrapped style each request child element takes its parameter's name, so this lookup
        /// sends clientCpfCnpj even though the method name ends in Cpf. Renaming the C# parameter
        /// would rename that element on the wire.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetByClientCpf", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetByClientCpf([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientCpfCnpj) {
            // Returns null. It is handled like the other array lookups.
            return null;
        }
        
		/// <summary>
		/// Async form that keeps the clientCpfCnpj parameter name. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByClientCpfAsync(string clientCpfCnpj) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByClientCpfAsync(string clientCpfCnpj, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetByClientCpfOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Reads one gift list type by id, with the usual Specified partner for the int. It returns
        /// a single nullable element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetType", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GiftListTypeDTO GiftListGetType(int giftListTypeId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool giftListTypeIdSpecified) {
            // Returns null, so the caller checks for null before it reads the type.
            return null;
        }
        
		/// <summary>
		/// Async form of GiftListGetType. It returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetTypeAsync(int giftListTypeId, bool giftListTypeIdSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetTypeAsync(int giftListTypeId, bool giftListTypeIdSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetTypeOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Filters gift lists by one creation date. DateTime is a value type, so
        /// createdDateSpecified is what decides whether the date is sent; with the flag false the
        /// request carries no date element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetByCreatedDate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetByCreatedDate(System.DateTime createdDate, [System.Xml.Serialization.XmlIgnoreAttribute()] bool createdDateSpecified) {
            // Returns null rather than an array.
            return null;
        }
        
		/// <summary>
		/// Async form that mirrors the date and its flag. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByCreatedDateAsync(System.DateTime createdDate, bool createdDateSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByCreatedDateAsync(System.DateTime createdDate, bool createdDateSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetByCreatedDateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Combines a creation date with startingGiftListId and topRows, each written
        /// independently. startingGiftListId is a nullable int marked IsNullable, so null with its
        /// flag true goes out as a nil element, while its flag false drops the element entirely.
        /// Example: topRows = 50 with topRowsSpecified = false sends no topRows at all.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetAllFromCreatedDateAndId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetAllFromCreatedDateAndId(System.DateTime createdDate, [System.Xml.Serialization.XmlIgnoreAttribute()] bool createdDateSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> startingGiftListId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true), System.Xml.Serialization.XmlIgnoreAttribute()] bool startingGiftListIdSpecified, int topRows, [System.Xml.Serialization.XmlIgnoreAttribute()] bool topRowsSpecified) {
            // Returns null, so a caller that loops over the results must stop on null as well as
            // on an empty array.
            return null;
        }
        
		/// <summary>
		/// Async form of GiftListGetAllFromCreatedDateAndId, with all six arguments including every
		/// Specified flag. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllFromCreatedDateAndIdAsync(System.DateTime createdDate, bool createdDateSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllFromCreatedDateAndIdAsync(System.DateTime createdDate, bool createdDateSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified, object userState) {
        }

		/// <summary>
		/// Completion handler for the created-date-and-id query. It does nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetAllFromCreatedDateAndIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Takes an event-date range whose two bounds have separate flags. Setting
        /// eventDateBeginSpecified but not eventDateEndSpecified sends only the lower bound.
        /// startingGiftListId and topRows follow the same nil and Specified rules as the
        /// created-date query.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetAllBetweenEventDateIntervalAndId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetAllBetweenEventDateIntervalAndId(System.DateTime eventDateBegin, [System.Xml.Serialization.XmlIgnoreAttribute()] bool eventDateBeginSpecified, System.DateTime eventDateEnd, [System.Xml.Serialization.XmlIgnoreAttribute()] bool eventDateEndSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> startingGiftListId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true), System.Xml.Serialization.XmlIgnoreAttribute()] bool startingGiftListIdSpecified, int topRows, [System.Xml.Serialization.XmlIgnoreAttribute()] bool topRowsSpecified) {
            // Returns null.
            return null;
        }
        
		/// <summary>
		/// Async form that mirrors the eight interval parameters. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllBetweenEventDateIntervalAndIdAsync(System.DateTime eventDateBegin, bool eventDateBeginSpecified, System.DateTime eventDateEnd, bool eventDateEndSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified) {
        }
        
		/// <summary>
		/// Adds userState to the interval query. It returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllBetweenEventDateIntervalAndIdAsync(System.DateTime eventDateBegin, bool eventDateBeginSpecified, System.DateTime eventDateEnd, bool eventDateEndSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetAllBetweenEventDateIntervalAndIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Filters gift lists by one modification date, and sends the date only when
        /// modifiedDateSpecified is true.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetByModifiedDate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetByModifiedDate(System.DateTime modifiedDate, [System.Xml.Serialization.XmlIgnoreAttribute()] bool modifiedDateSpecified) {
            // Returns null rather than an array.
            return null;
        }
        
		/// <summary>
		/// Async form of the modified-date lookup. It returns at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByModifiedDateAsync(System.DateTime modifiedDate, bool modifiedDateSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByModifiedDateAsync(System.DateTime modifiedDate, bool modifiedDateSpecified, object userState) {
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetByModifiedDateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Mirrors GiftListGetAllFromCreatedDateAndId with modifiedDate as the date filter. It uses
        /// the same nil handling for startingGiftListId and the same Specified flag for topRows.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetAllFromModifiedDateAndId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetAllFromModifiedDateAndId(System.DateTime modifiedDate, [System.Xml.Serialization.XmlIgnoreAttribute()] bool modifiedDateSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> startingGiftListId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true), System.Xml.Serialization.XmlIgnoreAttribute()] bool startingGiftListIdSpecified, int topRows, [System.Xml.Serialization.XmlIgnoreAttribute()] bool topRowsSpecified) {
            // Returns null, so callers check the result before they read the next starting id from
            // it.
            return null;
        }
        
		/// <summary>
		/// Async form of the modified-date-and-id query. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllFromModifiedDateAndIdAsync(System.DateTime modifiedDate, bool modifiedDateSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified) {
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetAllFromModifiedDateAndIdAsync(System.DateTime modifiedDate, bool modifiedDateSpecified, System.Nullable<int> startingGiftListId, bool startingGiftListIdSpecified, int topRows, bool topRowsSpecified, object userState) {
        }

		/// <summary>
		/// Completion handler for the modified-date-and-id query. It does nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetAllFromModifiedDateAndIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Looks up gift lists by the gifted string, which goes out as a nil element when it is
        /// null.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/GiftListGetByGifted", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace= "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        public GiftListDTO[] GiftListGetByGifted([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string gifted) {
            // Returns null, the same as the other gift list lookups.
            return null;
        }
        
		/// <summary>
		/// Async form that takes the gifted string. It returns immediately.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByGiftedAsync(string gifted) {
        }
        
		/// <summary>
		/// userState overload of the gifted lookup. The body is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GiftListGetByGiftedAsync(string gifted, object userState) {
        }

		/// <summary>
		/// Completion handler for GiftListGetByGifted, with the one-object callback signature. It
		/// does nothing with its argument.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGiftListGetByGiftedOperationCompleted(object arg) {
        }
    }
}
