// Stand-in for the client of the outside licence server (jalriren.comm.o2), which can't be had.
// Only the members the web app calls. The licence is always refused: Save registers nothing,
// CheckValidade answers an invalid licence, AttemptUpdateFile updates nothing; no key is made.
using System;
using System.Threading.Tasks;

namespace jalriren.comm.o2
{
    /// <summary>Builds the clients of the licence server.</summary>
    public class BuilderComm
    {
        public LicenceComm Licence()
        {
            return new LicenceComm();
        }
    }

    public class LicenceComm
    {
        /// <summary>Registers the licence of the store "hash": refused.</summary>
        public Task<bool> Save(string licenca, string hash)
        {
            return Task.FromResult(false);
        }

        /// <summary>Validity of the store's licence: never valid, no licence, empty config.</summary>
        public static LicenceValidade CheckValidade()
        {
            return new LicenceValidade { log = false, license = null, config = new LicenceServerConfig() };
        }

        /// <summary>Date of the last licence update: none.</summary>
        public static DateTime? GetUltimaAtualizacao()
        {
            return null;
        }
    }

    public class LicenceValidade
    {
        public bool log { get; set; }
        public Licence license { get; set; }
        public LicenceServerConfig config { get; set; }
    }

    public class Licence
    {
        public LicenceInfo info { get; set; }
    }

    public class LicenceInfo
    {
        public DateTime? dataLimite { get; set; }
    }

    public class LicenceServerConfig
    {
        public string Endpoints { get; set; }
        public string URLPath { get; set; }
        public int mnLicensa { get; set; }
        public int mxLicensa { get; set; }
    }

    /// <summary>Fetches the store's licence file from the licence server: nothing is updated.</summary>
    public class Atualizacao
    {
        public bool AttemptUpdateFile(string hash)
        {
            return false;
        }
    }
}
