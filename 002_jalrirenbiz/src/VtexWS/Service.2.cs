/*
 * Declares, on a SOAP HTTP client class, one completion event per web service operation, covering
 * SKU prices and lookups, products, kits, integration settings, orders, clients, freight, zip
 * codes, addresses, services, brands and categories. The class inherits its transport from
 * SoapHttpClientProtocol, so it carries that base's URL, credential and timeout settings. Every
 * event is field-like, so its backing delegate stays null until a handler subscribes, and code
 * that raises it must check for null first. Each operation has its own event, so a caller
 * subscribes to exactly the one whose completion it wants.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace jalriren.biz.VtexWS
{
    public partial class Service : SoapHttpClientProtocol
    {
        /// <summary>
        /// Field-like events serialise add and remove themselves, so handlers may subscribe from
        /// several threads; adding the same handler twice makes it run twice per raise.
        /// </summary>
        public event StockKeepingUnitPriceUpdateCompletedEventHandler StockKeepingUnitPriceUpdateCompleted;

        /// <summary>
        /// Distinct from StockKeepingUnitPriceUpdateCompleted: a handler on one is never called for
        /// completions signalled through the other.
        /// </summary>
        public event StockKeepingUnitPriceUpdateByRefIdCompletedEventHandler StockKeepingUnitPriceUpdateByRefIdCompleted;

        /// <summary>
        /// Lookups by id, manufacturer code and RefId each have their own event, so code that needs
        /// all three must subscribe three times.
        /// </summary>
        public event StockKeepingUnitGetCompletedEventHandler StockKeepingUnitGetCompleted;

        public event StockKeepingUnitGetByManufacturerCodeCompletedEventHandler StockKeepingUnitGetByManufacturerCodeCompleted;

        public event StockKeepingUnitGetByRefIdCompletedEventHandler StockKeepingUnitGetByRefIdCompleted;

        /// <summary>
        /// Removing a handler drops only its last added entry, so a handler added twice stays
        /// subscribed once after one removal.
        /// </summary>
        public event ProductInsertUpdateCompletedEventHandler ProductInsertUpdateCompleted;

        public event ProductGetCompletedEventHandler ProductGetCompleted;

        public event ProductGetByRefIdCompletedEventHandler ProductGetByRefIdCompleted;

        public event ProductGetSimilarCategoryCompletedEventHandler ProductGetSimilarCategoryCompleted;

        public event ProductGetAllFromUpdatedDateAndIdCompletedEventHandler ProductGetAllFromUpdatedDateAndIdCompleted;

        public event ProductActiveCompletedEventHandler ProductActiveCompleted;

        public event StockKeepingUnitKitListByParentCompletedEventHandler StockKeepingUnitKitListByParentCompleted;

        public event StockKeepingUnitKitListBySkuIdCompletedEventHandler StockKeepingUnitKitListBySkuIdCompleted;

        /// <summary>
        /// The only integration-settings event; it shares no delegate or state with the kit events
        /// around it.
        /// </summary>
        public event IntegrationSettingsCompletedEventHandler IntegrationSettingsCompleted;

        public event StockKeepingUnitKitDeleteByParentCompletedEventHandler StockKeepingUnitKitDeleteByParentCompleted;

        public event StockKeepingUnitKitInsertUpdateCompletedEventHandler StockKeepingUnitKitInsertUpdateCompleted;

        public event StockKeepingUnitActiveCompletedEventHandler StockKeepingUnitActiveCompleted;

        public event StockKeepingUnitGetAllByProductCompletedEventHandler StockKeepingUnitGetAllByProductCompleted;

        public event StockKeepingUnitGetAllFromUpdatedDateCompletedEventHandler StockKeepingUnitGetAllFromUpdatedDateCompleted;

        public event StockKeepingUnitGetAllFromUpdatedDateAndIdCompletedEventHandler StockKeepingUnitGetAllFromUpdatedDateAndIdCompleted;

        /// <summary>
        /// Lookup by EAN is signalled here alone, not through the id-based SKU events above.
        /// </summary>
        public event StockKeepingUnitGetByEanCompletedEventHandler StockKeepingUnitGetByEanCompleted;

        /// <summary>
        /// Versioned order events are separate from their unversioned counterparts: a handler on
        /// OrderGetCompleted is not called for OrderGetV3Completed, and the same holds for the two
        /// tracking number events.
        /// </summary>
        public event OrderGetCompletedEventHandler OrderGetCompleted;

        public event OrderGetV3CompletedEventHandler OrderGetV3Completed;

        public event OrderGetByClientCpfCompletedEventHandler OrderGetByClientCpfCompleted;

        public event OrderGetByStatusCompletedEventHandler OrderGetByStatusCompleted;

        public event OrderGetNext50FromIdV3CompletedEventHandler OrderGetNext50FromIdV3Completed;

        public event OrderGetInteractionsCompletedEventHandler OrderGetInteractionsCompleted;

        public event OrderGetByStatusByQuantityCompletedEventHandler OrderGetByStatusByQuantityCompleted;

        public event OrderChangeStatusCompletedEventHandler OrderChangeStatusCompleted;

        public event OrderStatusGetAllCompletedEventHandler OrderStatusGetAllCompleted;

        public event OrderPaymentGetAllCompletedEventHandler OrderPaymentGetAllCompleted;

        public event OrderChangeTrackingNumberCompletedEventHandler OrderChangeTrackingNumberCompleted;

        public event OrderChangeTrackingNumberV3CompletedEventHandler OrderChangeTrackingNumberV3Completed;

        /// <summary>
        /// Handlers run in subscription order; if one throws, the handlers after it are skipped for
        /// that raise.
        /// </summary>
        public event ClientGetCompletedEventHandler ClientGetCompleted;

        public event ClientGetV3CompletedEventHandler ClientGetV3Completed;

        public event ClientGetByCPFCompletedEventHandler ClientGetByCPFCompleted;

        public event ClientGetByEmailV3CompletedEventHandler ClientGetByEmailV3Completed;

        public event ClientGetByGuidV3CompletedEventHandler ClientGetByGuidV3Completed;

        public event ClientGetAllFromCreatedDateAndIdCompletedEventHandler ClientGetAllFromCreatedDateAndIdCompleted;

        public event ClientInsertUpdateV3CompletedEventHandler ClientInsertUpdateV3Completed;

        public event FreightCalculateV3CompletedEventHandler FreightCalculateV3Completed;

        public event ZipCodeGetCompletedEventHandler ZipCodeGetCompleted;

        public event FreightGetAllCompletedEventHandler FreightGetAllCompleted;

        public event AddressByAddressClientCompletedEventHandler AddressByAddressClientCompleted;

        /// <summary>
        /// The V2 and V3 address lookups by client id are two events, and a handler on one never
        /// sees the other's completion.
        /// </summary>
        public event AddressGetByClientIdV3CompletedEventHandler AddressGetByClientIdV3Completed;

        public event AddressGetByClientIdV2CompletedEventHandler AddressGetByClientIdV2Completed;

        public event AddressInsertUpdateV3CompletedEventHandler AddressInsertUpdateV3Completed;

        public event ServiceGetCompletedEventHandler ServiceGetCompleted;

        public event ServicePriceGetCompletedEventHandler ServicePriceGetCompleted;

        public event ServicePriceListCompletedEventHandler ServicePriceListCompleted;

        public event ServiceInsertUpdateCompletedEventHandler ServiceInsertUpdateCompleted;

        public event ServicePriceInsertUpdateCompletedEventHandler ServicePriceInsertUpdateCompleted;

        /// <summary>
        /// These SKU service events are distinct from the service and service price events above
        /// despite similar names.
        /// </summary>
        public event StockKeepingUnitServiceGetCompletedEventHandler StockKeepingUnitServiceGetCompleted;

        public event StockKeepingUnitServiceListCompletedEventHandler StockKeepingUnitServiceListCompleted;

        public event StockKeepingUnitServiceInsertUpdateCompletedEventHandler StockKeepingUnitServiceInsertUpdateCompleted;

        public event BrandGetCompletedEventHandler BrandGetCompleted;

        public event BrandGetByNameCompletedEventHandler BrandGetByNameCompleted;

        public event BrandInsertUpdateCompletedEventHandler BrandInsertUpdateCompleted;

        /// <summary>
        /// If nothing subscribes, this event's backing delegate remains null.
        /// </summary>
        public event CategoryGetCompletedEventHandler CategoryGetCompleted;
    }
}
