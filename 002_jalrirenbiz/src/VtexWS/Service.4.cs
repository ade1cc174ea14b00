/*
 * Declares client methods for a remote SOAP service covering clients, addresses, freight, zip
 * codes, services, service prices and SKU services, on a partial subclass of
 * SoapHttpClientProtocol. Each operation has one synchronous method, two asynchronous overloads
 * and a private completion callback. Attributes on each synchronous method set the SOAP action,
 * the request and response namespaces, and the literal, wrapped document style. Parameter
 * attributes set how nulls and arrays are written to XML. Only FreightCalculateV3 sends a request,
 * by passing its arguments to the inherited Invoke. The other synchronous methods return null, and
 * the asynchronous overloads and callbacks have empty bodies.
 */
namespace jalriren.biz.VtexWS {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Looks up a client by the string id in idClientV3. The SOAP attribute names the
        /// ClientGetV3 action, and Wrapped style puts the parameter inside an element named after
        /// the operation in the request namespace. The body returns null without calling Invoke, so
        /// every id, including null or empty, gives the caller null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientGetV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO ClientGetV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string idClientV3) {
            // A null result here comes from the method body, not from a service reply, so callers
            // cannot tell it apart from a client that does not exist.
            return null;
        }
        
        /// <summary>
        /// Single-argument asynchronous form of ClientGetV3; the body is empty, so nothing is sent
        /// and no result is produced.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetV3Async(string idClientV3) {
        }
        
        /// <summary>
        /// Takes a userState object beside the id; the empty body neither stores nor passes it on,
        /// so it never reaches OnClientGetV3OperationCompleted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetV3Async(string idClientV3, object userState) {
        }
        
        /// <summary>
        /// Receives a completion argument and does nothing with it; no shown code calls this
        /// method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientGetV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Looks up a client by a CPF or CNPJ document number passed as a string. With
        /// IsNullable=true on the parameter, a null CpfCnpj would be written as an element marked
        /// nil rather than left out of the wrapped request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientGetByCPF", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO ClientGetByCPF([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string CpfCnpj) {
            // Returns null for every document number without any request, so no format checks on
            // CpfCnpj take place here.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload for ClientGetByCPF; calling it has no effect on the object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByCPFAsync(string CpfCnpj) {
        }
        
        /// <summary>
        /// Accepts CpfCnpj and a caller's userState, and discards both.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByCPFAsync(string CpfCnpj, object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for ClientGetByCPF, taking an untyped argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientGetByCPFOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Looks up a client by e-mail address under the ClientGetByEmailV3 action. The response
        /// element is declared nullable, so a nil reply would map to a null ClientDTO.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientGetByEmailV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO ClientGetByEmailV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string Email) {
            // Gives null for any Email value, including null, since no request is built.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous form of ClientGetByEmailV3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByEmailV3Async(string Email) {
        }
        
        /// <summary>
        /// Same as the one-argument overload, with an unused userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByEmailV3Async(string Email, object userState) {
        }
        
        /// <summary>
        /// Completion callback for ClientGetByEmailV3; its body is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientGetByEmailV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Looks up a client by a GUID carried as a string, so no parsing or format check of guid
        /// happens on this side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientGetByGuidV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO ClientGetByGuidV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string guid) {
            // Returns null for every guid without contacting the service.
            return null;
        }
        
        /// <summary>
        /// Asynchronous ClientGetByGuidV3 overload with an empty body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByGuidV3Async(string guid) {
        }
        
        /// <summary>
        /// Adds userState to the guid argument; neither value is used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetByGuidV3Async(string guid, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for ClientGetByGuidV3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientGetByGuidV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a paged client listing: clients created from dateCreated, starting at
        /// startingClientId, at most topRows of them. Each value parameter has a matching bool
        /// marked XmlIgnore. By the XmlSerializer Specified convention, that flag decides whether
        /// the value is written at all. The return array is nullable, and its items use the
        /// data-contract namespace given in XmlArrayItemAttribute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientGetAllFromCreatedDateAndId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public ClientDTO[] ClientGetAllFromCreatedDateAndId(System.DateTime dateCreated, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dateCreatedSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> startingClientId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool startingClientIdSpecified, int topRows, [System.Xml.Serialization.XmlIgnoreAttribute()] bool topRowsSpecified) {
            // Returns null whatever the paging values are; for example, dateCreatedSpecified true,
            // startingClientId 100 and topRows 50 still give null, not an empty array, so callers
            // looping over the result must check for null first.
            return null;
        }
        
        /// <summary>
        /// Mirrors the synchronous parameter list, including each Specified flag, but the body is
        /// empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetAllFromCreatedDateAndIdAsync(System.DateTime dateCreated, bool dateCreatedSpecified, System.Nullable<int> startingClientId, bool startingClientIdSpecified, int topRows, bool topRowsSpecified) {
        }
        
        /// <summary>
        /// Same paging arguments plus userState; nothing is sent or kept.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientGetAllFromCreatedDateAndIdAsync(System.DateTime dateCreated, bool dateCreatedSpecified, System.Nullable<int> startingClientId, bool startingClientIdSpecified, int topRows, bool topRowsSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for the paged client listing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientGetAllFromCreatedDateAndIdOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares an insert-or-update of a client, sending the ClientDTO and expecting the stored
        /// ClientDTO back. A null client would be written as a nil element because the parameter is
        /// nullable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ClientInsertUpdateV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ClientDTO ClientInsertUpdateV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ClientDTO client) {
            // Returns null without sending the client, so no insert or update happens and the
            // caller gets no stored copy or new id.
            return null;
        }
        
        /// <summary>
        /// Asynchronous insert-or-update overload with an empty body; the client passed in is not
        /// sent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientInsertUpdateV3Async(ClientDTO client) {
        }
        
        /// <summary>
        /// Takes the client and a userState and ignores both.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClientInsertUpdateV3Async(ClientDTO client, object userState) {
        }
        
        /// <summary>
        /// Completion callback for ClientInsertUpdateV3 with no body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClientInsertUpdateV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Calculates freight for a set of SKU contexts and a zip code. Both the input array and
        /// the result array are nullable and write their items in the data-contract namespace, so a
        /// null array is sent as a nil element rather than an empty one. The SOAP action and the
        /// wrapped request element both come from these attributes when Invoke runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/FreightCalculateV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public FreightStockKeepingUnitDTO[] FreightCalculateV3([System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")] FreightStockKeepingUnitContextDTO[] freightSkuContext, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string zipCode) {
            // Invoke uses the operation name to find this method's attributes by reflection and to
            // serialize the object array against its parameters, so the name must match the method
            // and the array order must match the declared parameters. Then it posts the request
            // and deserializes the reply. For example, two SKU contexts and one zip code give an
            // array of two elements, sent as two child elements of the wrapped request. A SOAP
            // fault or a transport error comes back from Invoke as an exception, and this method
            // does not catch it.
            object[] results = this.Invoke("FreightCalculateV3", new object[] {
                        freightSkuContext,
                        zipCode});
            // The first element of the result array holds the deserialized return value. The cast
            // is to the array type, so a nil response element gives null here, and callers must
            // allow for that as well as for an empty array.
            return ((FreightStockKeepingUnitDTO[])(results[0]));
        }
        
        /// <summary>
        /// Asynchronous freight overload; unlike the synchronous method, it does not call Invoke or
        /// any async variant, so no request is made.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FreightCalculateV3Async(FreightStockKeepingUnitContextDTO[] freightSkuContext, string zipCode) {
        }
        
        /// <summary>
        /// Takes the same freight arguments plus userState, and its body is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FreightCalculateV3Async(FreightStockKeepingUnitContextDTO[] freightSkuContext, string zipCode, object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for FreightCalculateV3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFreightCalculateV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a lookup of zip code data as a ZipCodeDTO under the ZipCodeGet action.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ZipCodeGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ZipCodeDTO ZipCodeGet([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string zipCode) {
            // Returns null for any zipCode without a request, so callers get no address data from
            // this method.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of ZipCodeGet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ZipCodeGetAsync(string zipCode) {
        }
        
        /// <summary>
        /// Ignores zipCode and userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ZipCodeGetAsync(string zipCode, object userState) {
        }
        
        /// <summary>
        /// Completion handler for ZipCodeGet with no body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnZipCodeGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a parameterless listing of all freight entries as a nullable array whose items
        /// use the data-contract namespace.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/FreightGetAll", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public FreightDTO[] FreightGetAll() {
            // Returns null, not an empty array, so code that enumerates the result directly would
            // throw a NullReferenceException.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous form of FreightGetAll.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FreightGetAllAsync() {
        }
        
        /// <summary>
        /// Takes only a userState, which the empty body does not use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FreightGetAllAsync(object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for FreightGetAll.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFreightGetAllOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a lookup of one address by an integer address-client id. Because
        /// addressClientIdSpecified is marked XmlIgnore, it does not appear in the message; under
        /// the Specified convention it controls whether addressClientId is written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/AddressByAddressClient", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AddressDTO AddressByAddressClient(int addressClientId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool addressClientIdSpecified) {
            // Returns null for every id, whether or not the Specified flag is set.
            return null;
        }
        
        /// <summary>
        /// Asynchronous overload for AddressByAddressClient with an empty body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressByAddressClientAsync(int addressClientId, bool addressClientIdSpecified) {
        }
        
        /// <summary>
        /// Same arguments plus userState; nothing happens.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressByAddressClientAsync(int addressClientId, bool addressClientIdSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for AddressByAddressClient.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAddressByAddressClientOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a listing of a client's addresses by a string client id, returning AddressDTO
        /// items in the data-contract namespace. Here the array attributes appear in the opposite
        /// order from other methods, which does not change how the result is serialized.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/AddressGetByClientIdV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        public AddressDTO[] AddressGetByClientIdV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientIdV3) {
            // Returns null for any clientIdV3.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of AddressGetByClientIdV3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressGetByClientIdV3Async(string clientIdV3) {
        }
        
        /// <summary>
        /// Ignores both clientIdV3 and userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressGetByClientIdV3Async(string clientIdV3, object userState) {
        }
        
        /// <summary>
        /// Completion callback for AddressGetByClientIdV3; the body is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAddressGetByClientIdV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares the older address listing keyed by a string client id, returning AddressDTO2
        /// items rather than AddressDTO, so its results cannot be used where AddressDTO is
        /// expected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/AddressGetByClientIdV2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AddressDTO2[] AddressGetByClientIdV2([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string clientIdV2) {
            // Returns null for every clientIdV2.
            return null;
        }
        
        /// <summary>
        /// Asynchronous form of AddressGetByClientIdV2, with an empty body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressGetByClientIdV2Async(string clientIdV2) {
        }
        
        /// <summary>
        /// Takes clientIdV2 and userState without using them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressGetByClientIdV2Async(string clientIdV2, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for AddressGetByClientIdV2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAddressGetByClientIdV2OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares an insert-or-update of one address, taking and returning AddressDTO.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/AddressInsertUpdateV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AddressDTO AddressInsertUpdateV3([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AddressDTO address) {
            // Returns null and sends nothing, so the address passed in is not stored.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload for AddressInsertUpdateV3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressInsertUpdateV3Async(AddressDTO address) {
        }
        
        /// <summary>
        /// Ignores the address and userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddressInsertUpdateV3Async(AddressDTO address, object userState) {
        }
        
        /// <summary>
        /// Completion callback for AddressInsertUpdateV3 with no body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAddressInsertUpdateV3OperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a lookup of one service by integer id, with idServiceSpecified as the XmlIgnore
        /// flag that controls whether the id is written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ServiceGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServiceDTO ServiceGet(int idService, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idServiceSpecified) {
            // Returns null for every idService.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of ServiceGet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServiceGetAsync(int idService, bool idServiceSpecified) {
        }
        
        /// <summary>
        /// Same id arguments plus userState; all are ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServiceGetAsync(int idService, bool idServiceSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for ServiceGet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnServiceGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a lookup of one service price by integer id, with the usual Specified flag
        /// beside the id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ServicePriceGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServicePriceDTO ServicePriceGet(int idServicePrice, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idServicePriceSpecified) {
            // Returns null regardless of idServicePrice.
            return null;
        }
        
        /// <summary>
        /// Asynchronous ServicePriceGet overload with an empty body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceGetAsync(int idServicePrice, bool idServicePriceSpecified) {
        }
        
        /// <summary>
        /// Takes the id, its flag and userState, and does nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceGetAsync(int idServicePrice, bool idServicePriceSpecified, object userState) {
        }
        
        /// <summary>
        /// Completion callback for ServicePriceGet; empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnServicePriceGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a listing of the prices for one service id, returned as a nullable
        /// ServicePriceDTO array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ServicePriceList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        public ServicePriceDTO[] ServicePriceList(int idService, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idServiceSpecified) {
            // Returns null rather than an empty array for every idService.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of ServicePriceList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceListAsync(int idService, bool idServiceSpecified) {
        }
        
        /// <summary>
        /// Ignores all its arguments, including userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceListAsync(int idService, bool idServiceSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for ServicePriceList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnServicePriceListOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares an insert-or-update of a service that also reports the stored id through out
        /// parameters. serviceId is a nullable int, and serviceIdSpecified is marked XmlIgnore, so
        /// it is not part of the message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ServiceInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServiceDTO ServiceInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ServiceDTO service, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out System.Nullable<int> serviceId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] out bool serviceIdSpecified) {
            // C# requires every out parameter to be assigned before return, so both are set here:
            // the id to null and its flag to false, meaning no id was reported.
            serviceId = null;
            serviceIdSpecified = false;
            // Returns null, so callers get neither a stored ServiceDTO nor an id.
            return null;
        }
        
        /// <summary>
        /// The asynchronous forms take only the ServiceDTO, without the out parameters of the
        /// synchronous method, and the body is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServiceInsertUpdateAsync(ServiceDTO service) {
        }
        
        /// <summary>
        /// Takes the service and userState and ignores both.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServiceInsertUpdateAsync(ServiceDTO service, object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for ServiceInsertUpdate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnServiceInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares an insert-or-update of a service price that reports the stored id through a
        /// nullable out int and an XmlIgnore Specified flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/ServicePriceInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServicePriceDTO ServicePriceInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ServicePriceDTO servicePrice, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out System.Nullable<int> servicePriceId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out bool servicePriceIdSpecified) {
            // Both out parameters must be assigned before return; null with a false flag tells
            // callers that no id came back.
            servicePriceId = null;
            servicePriceIdSpecified = false;
            // Returns null and sends nothing.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload for ServicePriceInsertUpdate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceInsertUpdateAsync(ServicePriceDTO servicePrice) {
        }
        
        /// <summary>
        /// Ignores servicePrice and userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ServicePriceInsertUpdateAsync(ServicePriceDTO servicePrice, object userState) {
        }
        
        /// <summary>
        /// Completion handler for ServicePriceInsertUpdate with no body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnServicePriceInsertUpdateOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a lookup of one SKU-service link by integer id, with its Specified flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitServiceGet", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public StockKeepingUnitServiceDTO StockKeepingUnitServiceGet(int idStockKeepingUnitService, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idStockKeepingUnitServiceSpecified) {
            // Returns null for every id.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of StockKeepingUnitServiceGet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceGetAsync(int idStockKeepingUnitService, bool idStockKeepingUnitServiceSpecified) {
        }
        
        /// <summary>
        /// Ignores the id, its flag and userState.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceGetAsync(int idStockKeepingUnitService, bool idStockKeepingUnitServiceSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion callback for StockKeepingUnitServiceGet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitServiceGetOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares a listing of the SKU-service links for one SKU id, returned as a nullable array
        /// in the data-contract namespace.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitServiceList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Con" +
            "tracts")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public StockKeepingUnitServiceDTO[] StockKeepingUnitServiceList(int idSku, [System.Xml.Serialization.XmlIgnoreAttribute()] bool idSkuSpecified) {
            // Returns null for every idSku.
            return null;
        }
        
        /// <summary>
        /// Empty asynchronous overload of StockKeepingUnitServiceList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceListAsync(int idSku, bool idSkuSpecified) {
        }
        
        /// <summary>
        /// Takes idSku, its flag and userState without using them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StockKeepingUnitServiceListAsync(int idSku, bool idSkuSpecified, object userState) {
        }
        
        /// <summary>
        /// Empty completion handler for StockKeepingUnitServiceList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnStockKeepingUnitServiceListOperationCompleted(object arg) {
        }
        
        /// <summary>
        /// Declares an insert-or-update of a SKU-service link that reports the stored id through a
        /// nullable out int and an XmlIgnore Specified flag, like the other insert-or-update
        /// methods with out ids.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IService/StockKeepingUnitServiceInsertUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public StockKeepingUnitServiceDTO StockKeepingUnitServiceInsertUpdate([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] StockKeepingUnitServiceDTO stockKeepingUnitService, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out System.Nullable<int> stockKeepingUnitServiceId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] [System.Xml.Serialization.XmlIgnoreAttribute()] out bool stockKeepingUnitServiceIdSpecified) {
            // The out id and its flag must be assigned before return; null and false mean that no
            // stored id is reported.
            stockKeepingUnitServiceId = null;
            stockKeepingUnitServiceIdSpecified = false;
            // Returns null, so the caller gets no stored StockKeepingUnitServiceDTO.
            return null;
        }
    }
}
