/*
 * Declares the client side of a catalogue administration SOAP service as a partial class built on
 * SoapHttpClientProtocol, covering brands, categories, product and stock-unit images, and product
 * and stock-unit specifications. Each operation appears as a synchronous method whose attributes
 * fix the wire contract: the SOAP action, the request and response namespaces, document/literal
 * wrapped style, and which elements may be nil. Each operation also has two asynchronous
 * overloads, one without and one with a trailing userState object, and a private completion method
 * taking a single object. Every int argument is paired with a bool Specified flag that decides
 * whether the value is written into the request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Xml;

namespace jalriren.biz.VtexWS
{
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// This member has no SoapDocumentMethod attribute, unlike the synchronous operations
        /// below, so no SOAP action or namespace is declared for it in this class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceInsertUpdateAsync(StockKeepingUnitServiceDTO stockKeepingUnitService)
        {
        }
        /// <summary>
        /// This overload differs from the one above only by the trailing userState parameter, which
        /// is typed as object so that any caller value can be passed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceInsertUpdateAsync(StockKeepingUnitServiceDTO stockKeepingUnitService, object userState)
        {
        }
        /// <summary>
        /// Every On…OperationCompleted method in this class has this private void signature taking
        /// one object, so it can only be reached from inside Service.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitServiceInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Document/literal wrapped style sends the body as a single element named after the
        /// operation, with idBrand as its child. Under the XmlSerializer Specified convention,
        /// idBrand is written only when idBrandSpecified is true. The flag itself is XmlIgnore, so
        /// it never goes on the wire. The nillable return element means a nil reply deserializes to
        /// a null BrandDTO, so callers must check for null. NoInlining, as on every member here,
        /// stops the JIT from inlining the method, so each keeps its own stack frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/BrandGet", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public BrandDTO BrandGet(int idBrand, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idBrandSpecified)
        {
            return null;
        }
        /// <summary>
        /// None of the serialization attributes apply on this overload, so idBrandSpecified is an
        /// ordinary bool parameter here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandGetAsync(int idBrand, bool idBrandSpecified)
        {
        }
        /// <summary>
        /// The same arguments as the overload above, plus an object userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandGetAsync(int idBrand, bool idBrandSpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBrandGetOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Strings need no Specified flag because null already expresses absence. With IsNullable
        /// set, a null nameBrand is written as an element marked xsi:nil rather than left out, so
        /// the service always receives a nameBrand element.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/BrandGetByName", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public BrandDTO BrandGetByName([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string nameBrand)
        {
            return null;
        }
        /// <summary>
        /// A single-argument overload. The name string carries no nil handling here because no
        /// XmlElement attribute is attached.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandGetByNameAsync(string nameBrand)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandGetByNameAsync(string nameBrand, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBrandGetByNameOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The whole BrandDTO travels as the one wrapped child, and a BrandDTO comes back. Both
        /// sides are nillable, so a null argument goes out as a nil element and a nil reply returns
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/BrandInsertUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public BrandDTO BrandInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] BrandDTO brand)
        {
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandInsertUpdateAsync(BrandDTO brand)
        {
        }
        /// <summary>
        /// Mirrors BrandInsertUpdate's argument, with the object userState appended last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BrandInsertUpdateAsync(BrandDTO brand, object userState)
        {
        }
        /// <summary>
        /// A private completion method for the brand save operation, with the shared object-typed
        /// signature.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBrandInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The wire shape is the same as BrandGet, applied to idCategory. For example,
        /// CategoryGet(7, false) sends the CategoryGet wrapper with no idCategory child, while
        /// CategoryGet(7, true) sends idCategory with the value 7. Only the flag decides this; the
        /// int alone cannot express a missing id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/CategoryGet", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public CategoryDTO CategoryGet(int idCategory, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idCategorySpecified)
        {
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryGetAsync(int idCategory, bool idCategorySpecified)
        {
        }


        /// <summary>
        /// Both idCategory and idCategorySpecified are passed here as plain arguments, followed by
        /// the userState object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryGetAsync(int idCategory, bool idCategorySpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCategoryGetOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// This mirrors BrandGetByName for categories. A null nameCategory becomes a nil element,
        /// and the nillable return maps a nil reply to a null CategoryDTO.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/CategoryGetByName", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public CategoryDTO CategoryGetByName([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string nameCategory)
        {
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryGetByNameAsync(string nameCategory)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryGetByNameAsync(string nameCategory, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCategoryGetByNameOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Sends and receives a CategoryDTO under the same nullability rules as BrandInsertUpdate:
        /// nil out for a null argument, and null back for a nil reply.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/CategoryInsertUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public CategoryDTO CategoryInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] CategoryDTO category)
        {
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryInsertUpdateAsync(CategoryDTO category)
        {
        }
        /// <summary>
        /// The category DTO comes first and the object userState last, matching the other userState
        /// overloads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CategoryInsertUpdateAsync(CategoryDTO category, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCategoryInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Each of the two ids has its own Specified flag, and each flag only governs its own
        /// value. For example, (10, true, 20, false) writes stockKeepingUnitIdFrom as 10 and leaves
        /// stockKeepingUnitIdTo out of the request. The method returns void and declares no return
        /// element, so the caller gets no value back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ImageServiceCopyAllImagesFromSkuToSku", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ImageServiceCopyAllImagesFromSkuToSku(int stockKeepingUnitIdFrom, [System.Xml.Serialization.XmlIgnoreAttribute()] bool stockKeepingUnitIdFromSpecified, int stockKeepingUnitIdTo, [System.Xml.Serialization.XmlIgnoreAttribute()] bool stockKeepingUnitIdToSpecified)
        {
        }
        /// <summary>
        /// The parameters are in the same order as the synchronous copy operation: the source id
        /// and its flag, then the target id and its flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageServiceCopyAllImagesFromSkuToSkuAsync(int stockKeepingUnitIdFrom, bool stockKeepingUnitIdFromSpecified, int stockKeepingUnitIdTo, bool stockKeepingUnitIdToSpecified)
        {
        }
        /// <summary>
        /// The same four copy arguments, with userState appended.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageServiceCopyAllImagesFromSkuToSkuAsync(int stockKeepingUnitIdFrom, bool stockKeepingUnitIdFromSpecified, int stockKeepingUnitIdTo, bool stockKeepingUnitIdToSpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnImageServiceCopyAllImagesFromSkuToSkuOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// urlImage and imageName are nillable strings, and stockKeepingUnitId follows the
        /// Specified convention. fileId is a Nullable&lt;int&gt; marked IsNullable, so a null
        /// fileId is written as a nil element instead of a number.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ImageServiceInsertUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ImageServiceInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string urlImage, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string imageName, int stockKeepingUnitId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool stockKeepingUnitIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] System.Nullable<int> fileId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] bool fileIdSpecified)
        {
        }
        /// <summary>
        /// The parameter order matches the synchronous image save: url, name, stock-unit id and
        /// flag, then file id and flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageServiceInsertUpdateAsync(string urlImage, string imageName, int stockKeepingUnitId, bool stockKeepingUnitIdSpecified, System.Nullable<int> fileId, bool fileIdSpecified)
        {
        }
        /// <summary>
        /// The image save arguments, followed by userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageServiceInsertUpdateAsync(string urlImage, string imageName, int stockKeepingUnitId, bool stockKeepingUnitIdSpecified, System.Nullable<int> fileId, bool fileIdSpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnImageServiceInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Takes all image data as one nillable ImageDTO element instead of the separate url, name,
        /// id and file parameters that ImageServiceInsertUpdate uses.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ImageInsertUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ImageInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] ImageDTO image)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageInsertUpdateAsync(ImageDTO image)
        {
        }
        /// <summary>
        /// The single ImageDTO argument, plus the userState object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageInsertUpdateAsync(ImageDTO image, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnImageInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// XmlArray with IsNullable lets a nil reply become a null array rather than an empty one,
        /// so callers must handle both cases. XmlArrayItem places each ImageDTO item in the
        /// data-contract namespace, which has to match the reply for the items to be read. In
        /// wrapped style the capitalised parameter names become the child element names, so
        /// renaming them changes the request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ImageListByStockKeepingUnitId", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        [return: System.Xml.Serialization.XmlArray(IsNullable = true)]
        public ImageDTO[] ImageListByStockKeepingUnitId(int StockKeepingUnitId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool StockKeepingUnitIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] System.Nullable<int> ArchiveTypeId, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool ArchiveTypeIdSpecified)
        {
            return null;
        }
        /// <summary>
        /// Takes the stock-unit id and its flag, then ArchiveTypeId and its flag, in the same order
        /// as the synchronous list call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageListByStockKeepingUnitIdAsync(int StockKeepingUnitId, bool StockKeepingUnitIdSpecified, System.Nullable<int> ArchiveTypeId, bool ArchiveTypeIdSpecified)
        {
        }
        /// <summary>
        /// The list arguments, then userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ImageListByStockKeepingUnitIdAsync(int StockKeepingUnitId, bool StockKeepingUnitIdSpecified, System.Nullable<int> ArchiveTypeId, bool ArchiveTypeIdSpecified, object userState)
        {
        }
        /// <summary>
        /// A private completion method for the image list operation, with the shared single-object
        /// signature.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnImageListByStockKeepingUnitIdOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Only a stock-unit id and its Specified flag are sent. With the flag false, the request
        /// carries an empty wrapper and no id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitImageRemove", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void StockKeepingUnitImageRemove(int stockKeepingUnitId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool stockKeepingUnitIdSpecified)
        {
        }
        /// <summary>
        /// The stock-unit id and flag for image removal, without userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitImageRemoveAsync(int stockKeepingUnitId, bool stockKeepingUnitIdSpecified)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitImageRemoveAsync(int stockKeepingUnitId, bool stockKeepingUnitIdSpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitImageRemoveOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Identifies the image by its name alone. A null imageName is sent as a nil element.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitImageRemoveByName", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void StockKeepingUnitImageRemoveByName([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string imageName)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitImageRemoveByNameAsync(string imageName)
        {
        }
        /// <summary>
        /// The image name, followed by the userState object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitImageRemoveByNameAsync(string imageName, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitImageRemoveByNameOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The operation name, spelled as it stands, is part of both the SOAP action and the
        /// wrapper element, so it must be kept character for character. FieldDTO items are read
        /// from the data-contract namespace, and a nil reply yields null rather than an empty
        /// array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitEspecificationListBySkuId", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        [return: System.Xml.Serialization.XmlArray(IsNullable = true)]
        public FieldDTO[] StockKeepingUnitEspecificationListBySkuId(int skuId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool skuIdSpecified)
        {
            return null;
        }
        /// <summary>
        /// The skuId and skuIdSpecified pair, sent asynchronously without userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationListBySkuIdAsync(int skuId, bool skuIdSpecified)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitEspecificationListBySkuIdAsync(int skuId, bool skuIdSpecified, object userState)
        {
        }
        /// <summary>
        /// A private completion method for the stock-unit specification list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitEspecificationListBySkuIdOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// This has the same shape as the stock-unit specification list, keyed by productId. Its
        /// FieldDTO array reply follows the same nil-to-null and item-namespace rules.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationListByProductId", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
        [return: System.Xml.Serialization.XmlArray(IsNullable = true)]
        public FieldDTO[] ProductEspecificationListByProductId(int productId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool productIdSpecified)
        {
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationListByProductIdAsync(int productId, bool productIdSpecified)
        {
        }
        /// <summary>
        /// productId, its flag and userState, in that order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationListByProductIdAsync(int productId, bool productIdSpecified, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationListByProductIdOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The stock-unit complement travels as one nillable DTO element, and the operation
        /// declares no reply value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitComplementInsertUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void StockKeepingUnitComplementInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] StockKeepingUnitComplementDTO objStockKeepingUnitComplementDTO)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitComplementInsertUpdateAsync(StockKeepingUnitComplementDTO objStockKeepingUnitComplementDTO)
        {
        }
        /// <summary>
        /// The complement DTO, then userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitComplementInsertUpdateAsync(StockKeepingUnitComplementDTO objStockKeepingUnitComplementDTO, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitComplementInsertUpdateOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The fieldValues items are written in the serialization-arrays namespace, the one the WCF
        /// DataContractSerializer uses for string arrays, so each value is sent as a string element
        /// in that namespace. A null array goes out as a nil element, while an empty array gives an
        /// empty wrapper element. fieldName is a nillable string, and idProduct needs its Specified
        /// flag set to be sent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationInsert", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ProductEspecificationInsert(int idProduct, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idProductSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string fieldName, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)] string[] fieldValues)
        {
        }
        /// <summary>
        /// idProduct and its flag, the field name, and the values array, with no userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertAsync(int idProduct, bool idProductSpecified, string fieldName, string[] fieldValues)
        {
        }
        /// <summary>
        /// The same four specification arguments, with userState appended.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertAsync(int idProduct, bool idProductSpecified, string fieldName, string[] fieldValues, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationInsertOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Sends many name-based product specifications in one request as a nillable array. Each
        /// ProductFieldNameDTO item is placed in the data-contract namespace rather than the
        /// string-array namespace used by ProductEspecificationInsert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationInsertByList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ProductEspecificationInsertByList([System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)][System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")] ProductFieldNameDTO[] listProductFieldName)
        {
        }


        /// <summary>
        /// The array of ProductFieldNameDTO items, without userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByListAsync(ProductFieldNameDTO[] listProductFieldName)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByListAsync(ProductFieldNameDTO[] listProductFieldName, object userState)
        {
        }
        /// <summary>
        /// A private completion method for the batch name-based specification insert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationInsertByListOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Identifies the field by a numeric fieldId instead of a name, so two Specified flags
        /// apply. For example, (5, true, 12, false, values) sends idProduct 5 and the values but no
        /// fieldId. fieldValues uses the same string-array namespace as
        /// ProductEspecificationInsert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationInsertByFieldId", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ProductEspecificationInsertByFieldId(int idProduct, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idProductSpecified, int fieldId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool fieldIdSpecified, [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] fieldValues)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByFieldIdAsync(int idProduct, bool idProductSpecified, int fieldId, bool fieldIdSpecified, string[] fieldValues)
        {
        }
        /// <summary>
        /// The product id and flag, the field id and flag, the values array, and then userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByFieldIdAsync(int idProduct, bool idProductSpecified, int fieldId, bool fieldIdSpecified, string[] fieldValues, object userState)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationInsertByFieldIdOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// The element items are ProductFieldIdDTO, while the parameter name, used as it stands,
        /// becomes the wrapped child element name. Renaming the parameter would therefore change
        /// the request element.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationInsertByListFieldIds", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ProductEspecificationInsertByListFieldIds([System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)][System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")] ProductFieldIdDTO[] listStockKeepingUnitEspecificationFieldId)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByListFieldIdsAsync(ProductFieldIdDTO[] listStockKeepingUnitEspecificationFieldId)
        {
        }
        /// <summary>
        /// The ProductFieldIdDTO array, followed by userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProductEspecificationInsertByListFieldIdsAsync(ProductFieldIdDTO[] listStockKeepingUnitEspecificationFieldId, object userState)
        {
        }
        /// <summary>
        /// A private completion method for the batch field-id specification insert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProductEspecificationInsertByListFieldIdsOperationCompleted(object arg)
        {
        }
        /// <summary>
        /// Sends a single text value as the nillable Description element instead of a string array.
        /// The capitalised parameter name is the element name on the wire. idProduct and fieldId
        /// each need their Specified flag set to true to be written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ProductEspecificationTextInsertByFieldId", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ProductEspecificationTextInsertByFieldId(int idProduct, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idProductSpecified, int fieldId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool fieldIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] string Description)
        {
        }
    }
}
