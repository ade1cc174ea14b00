// Namespaces que os arquivos do serviço importam (using) e que não têm nada de próprio aqui:
// - jalriren.repository e jalriren.repository.Helpers (PrinterSettings, TEFSettings, TEFCancel): as
//   extensões de conversão que esses arquivos usam (ToInt32 ...) ficam em System.ConversionExtensionMethods
//   (jalriren.entities); declará-las de novo aqui tornaria as chamadas ambíguas.
// - jalriren.comm.Rest (ImpressaoEtiquetaAPI): o cliente REST que o arquivo usa é jalriren.biz.CoreEtiqueta.
namespace jalriren.repository { }
namespace jalriren.repository.Helpers { }
namespace jalriren.comm.Rest { }
