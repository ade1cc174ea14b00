// Stand-in for the client of the outside MongoDB store of the stores' config, which can't be had:
// it holds no config, so callers fall back to the local files (goconfig.json, jalriren.config).
using System.Threading.Tasks;

namespace jalriren.comm.o2
{
    public class MongoDbConfig
    {
        public Task<string> RetornarConfigAsync(string login)
        {
            return Task.FromResult<string>(null);
        }
    }
}
