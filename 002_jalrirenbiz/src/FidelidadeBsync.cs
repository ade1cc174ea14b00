/*
 * Forwards a code to libvloja.FidelidadeBsync.insertFilaBsync, creating a new instance on every
 * call.
 */
namespace jalriren.biz
{
    public static class FidelidadeBsync
    {
        public static void insertFilaBsync(string codigo)
        {
            libvloja.FidelidadeBsync _libvlojaFidelidadeBsync = new libvloja.FidelidadeBsync();
            _libvlojaFidelidadeBsync.insertFilaBsync(codigo);
        }
    }
}
