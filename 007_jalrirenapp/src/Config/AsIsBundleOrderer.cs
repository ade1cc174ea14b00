/*
 * Bundle orderer that keeps the files in the order the bundle included them (scripts that depend
 * on one another: jquery before angular, angular before its modules).
 */
using System.Collections.Generic;
using System.Web.Optimization;

namespace jalriren.app.Config
{
    public class AsIsBundleOrderer : IBundleOrderer
    {
        public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)
        {
            return files;
        }
    }
}
