/*
 * Namespaces that the controllers import (using) but whose members they do not call yet: each
 * holds only this internal marker so that the import resolves. Types that callers need go into
 * these namespaces next to the marker.
 */
namespace jalriren.app.Helpers { internal static class Marcador { } }
namespace jalriren.app.Misc { public static class AutoComplete { } }
namespace jalriren.biz.Interfaces { internal static class Marcador { } }
namespace jalriren.biz.Library { internal static class Marcador { } }
namespace jalriren.comm.o2.Enums { internal static class Marcador { } }
namespace jalriren.comm.o2.Types { internal static class Marcador { } }
namespace jalriren.entities.Content { internal static class Marcador { } }
namespace jalriren.services.core.Security { internal static class Marcador { } }
namespace jalriren.services.core.Cache { internal static class Marcador { } }
namespace jalriren.services.core.Serialization { internal static class Marcador { } }
namespace jalriren.services.core.Types { internal static class Marcador { } }
