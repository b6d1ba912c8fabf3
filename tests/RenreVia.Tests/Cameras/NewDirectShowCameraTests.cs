using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Cameras.NewDirectShow;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The "DirectShow Cameras (New Code)" plug-in (RenreVia.Cameras.NewDirectShow): found as the
    /// program finds it; with no DirectShow capture device here it lists none.
    /// </summary>
    public class NewDirectShowCameraTests
    {
        [Fact]
        public void EnumeratorFoundByAttributeListsNoDeviceAndMakesTheDirectShowProvider()
        {
            var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "DirectShow Cameras (New Code)");

            Assert.Empty(enumerator.GetDevices());
            using (var provider = enumerator.CreateCaptureProvider())
            {
                Assert.IsType<CaptureProvider>(provider);
                Assert.Equal("DirectShow Cameras (New Code)", provider.ProviderDescription);
            }
        }
    }
}
