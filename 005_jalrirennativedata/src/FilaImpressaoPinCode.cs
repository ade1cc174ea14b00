/*
 * Stores a Manager in _manager, either passed in by the caller or created by the parameterless
 * constructor, for this class's database access.
 */
namespace jalriren.nativedata
{
    using data;
    using data.Data;
    using entities;

    public partial class FilaImpressaoPinCode : IFilaImpressaoPinCode
    {
        private Manager _manager;


        public FilaImpressaoPinCode() : this(new Manager()) { }


        public FilaImpressaoPinCode(Manager pManager)
        {
            this._manager = pManager;
        }
    }
}
