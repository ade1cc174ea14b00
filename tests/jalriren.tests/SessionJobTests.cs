using jalriren.biz;
using Xunit;

namespace jalriren.tests
{
    public class SessionJobTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Start_ConnectsTheDataLayerThatNativoPicks(bool nativo)
        {
            var context = StoreContext.Open(nativo);
            var manager = Interface.CreateManager(context);
            Assert.True(manager.DataConnection.IsValid());
            Assert.Equal(nativo ? "jalriren.nativedata.Manager" : "jalriren.libvloja.Manager", manager.GetType().FullName);
            Assert.NotNull(context.Session["Terminal"]);
        }
    }
}
