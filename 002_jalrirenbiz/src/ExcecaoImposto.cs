/*
 * Thin wrapper over libvloja.ExcecaoImposto, with a new instance on each call. When
 * Config.IsNativo is set, reads return an empty list without touching the library, but updates are
 * still forwarded.
 */
using System.Collections.Generic;

namespace jalriren.biz
{
    public class ExcecaoImposto
    {
        public static List<entities.ExcecaoImposto> GetAll()
        {
            if (Config.IsNativo)
                return new List<entities.ExcecaoImposto>();

            libvloja.ExcecaoImposto _libvloja = new libvloja.ExcecaoImposto();
            return _libvloja.GetAll();
        }

        public static void Update(entities.ExcecaoImposto item)
        {
            libvloja.ExcecaoImposto _libvloja = new libvloja.ExcecaoImposto();
            _libvloja.Update(item);
        }
    }
}
