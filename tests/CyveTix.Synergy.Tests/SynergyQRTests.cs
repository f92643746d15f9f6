using CyveTix.Synergy.DataModels;
using Newtonsoft.Json;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    public class SynergyQRTests
    {
        // The login QR code and the configuration file carry short keys; every one must land in
        // its field although the constructor's parameter names differ from the keys.
        [Fact]
        public void QrPayloadFillsEveryFieldAndLeavesMissingOnesNull()
        {
            var waad = JsonConvert.DeserializeObject<SynergyQR>(
                "{\"su\":\"https://synergy.example\",\"un\":\"jan\",\"id\":\"client\",\"ay\":\"https://login.example/tenant/\",\"wr\":\"https://resource.example/\"}");

            Assert.Equal("https://synergy.example", waad.SynergyUrl);
            Assert.Equal("jan", waad.Username);
            Assert.Equal("client", waad.ClientID);
            Assert.Equal("https://login.example/tenant/", waad.Authority);
            Assert.Equal("https://resource.example/", waad.WaadResource);

            var plain = JsonConvert.DeserializeObject<SynergyQR>("{\"su\":\"http://synergy.local:5080\",\"un\":\"jan\"}");

            Assert.Equal("http://synergy.local:5080", plain.SynergyUrl);
            Assert.Null(plain.ClientID);
            Assert.Null(plain.Authority);
            Assert.Null(plain.WaadResource);
        }
    }
}
