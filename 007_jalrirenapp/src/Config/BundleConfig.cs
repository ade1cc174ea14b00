using System.Web;
using System.Web.Optimization;

namespace jalriren.app.Config
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {

            bundles.IgnoreList.Clear();
            bundles.UseCdn = true;

            ScriptBundle JavascriptsContent = new ScriptBundle("~/bundles/scripts");
            JavascriptsContent.Orderer = new AsIsBundleOrderer();

            JavascriptsContent.Include(
                        "~/Scripts/app/vendor/jquery.js",
                        "~/Scripts/app/vendor/angular.js",
                        "~/Scripts/app/vendor/angular-animate.js",
                        "~/Scripts/app/vendor/angular-sanitize.js",
                        "~/Scripts/app/vendor/angular-blob-url.min.js",
                        "~/Scripts/app/vendor/angular-cache.js",
                        "~/Scripts/app/vendor/file-saver.js",
                        "~/Scripts/app/vendor/tablet-interface.js",
                        "~/Scripts/app/vendor/angular-route.js",
                        "~/Scripts/app/vendor/angular-toastr-1.5.0.js",
                        "~/Scripts/app/vendor/angular-google-chart.js",
                        "~/Scripts/app/vendor/jquery.signalR-2.2.0.js",
                        "~/Scripts/app/vendors/sortable.js",
                        "~/Scripts/loading-bar.js",
                        "~/Scripts/app/promise-polyfill.js",
                        "~/Scripts/loading.js",
                        "~/JS/angular-img-capture.js",
                        "~/JS/ngStorage.js",
                        "~/Scripts/app/vendor/angular-md5.min.js",
                        "~/services/factoryDataService.js",
                        "~/services/factoryServices.js",
                        "~/Scripts/app/models/estoqueModel.js",
                        "~/Scripts/app/models/clienteModel.js",
                        "~/Scripts/app/models/deliveryModel.js",
                        "~/controllers/DetailController.js",
                        "~/controllers/ConsultaController.js",
                        "~/controllers/ProdutoController.js",
                        "~/controllers/VendaController.js",
                        "~/controllers/LayoutController.js",
                        "~/controllers/IndexController.js",
                        "~/controllers/RecebimentoController.js",
                        "~/controllers/RetiradaController.js",
                        "~/controllers/VendasController.js",
                        "~/controllers/ClienteController.js",
                        "~/controllers/PedidosController.js",
                        "~/controllers/UnidadeModalController.js",
                        "~/controllers/OrcamentoController.js",
                        "~/controllers/WarningController.js",
                        "~/controllers/TransferenciaController.js",
                        "~/controllers/WarningDiasEmAberto.js",
                        "~/controllers/HomeController.js",
                        "~/controllers/ConferenciaController.js",
                        "~/controllers/ProdutoImpressaoEtiquetaController.js",
                        "~/controllers/MovimentacaoAnalisysController.js",
                        "~/controllers/ProdutosController.js",
                        "~/controllers/EtiquetasController.js",
                        "~/Scripts/scripts/factory/ProdutoFactory.js",
                        "~/Scripts/scripts/clienteavulso/factory/ClienteAvulsoFactory.js", 
                        "~/Scripts/app/controllers/ReservaController.js", 
                        "~/Scripts/app/controllers/UnidadeModalController.js", 
                        "~/Scripts/app/printer/printerModule.js",  
                        "~/Scripts/app/printer/printerService.js",  
                        "~/Scripts/app/printer/printerController.js", 
                        "~/Scripts/app/printer/printerRequestService.js"
                    );

            ScriptBundle JsInterfaceApp = new ScriptBundle("~/bundles/scripts-interface");
            JsInterfaceApp.Orderer = new AsIsBundleOrderer();

            ScriptBundle PrinterInterfaces = new ScriptBundle("~/bundles/printer-interface");
            PrinterInterfaces.Orderer = new AsIsBundleOrderer();


            JsInterfaceApp.Include("~/Scripts/app/vendor/jquery.js",
                        "~/Scripts/app/interface/tablet-interface-app.js");

#if DEBUG
            PrinterInterfaces.Include(
                        "~/Scripts/app/vendor/md5.js",
                        "~/Scripts/app/printer/interface/Tablet.js");
#else
             PrinterInterfaces.Include(
                        "~/Scripts/app/printer/interface/Tablet.min.js");
#endif

            // Desabilitando a minificação de scripts por que quebra as injeções de dependências
            JavascriptsContent.Transforms.Clear();
            JsInterfaceApp.Transforms.Clear();
            PrinterInterfaces.Transforms.Clear();
            
            bundles.Add(JavascriptsContent);
            bundles.Add(JsInterfaceApp);
            bundles.Add(PrinterInterfaces);
        }
    }
}
