/*
 * Checks the proxy helper's URL validation: absolute http and https addresses, by host name or by
 * IP with a port, pass, while file URLs, a bare file name and a relative path fail.
 */
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using Xunit;

namespace EVVOTIA.V5.Shared.UI.Styles.Tests
{
    public class ProxyHelperTests
    {
        [Fact]
        public void OnlyAbsoluteWebAddressesAreValid()
        {
            Assert.True(ProxyHelper.ValidateURL("https://support.vendor.example/case?id=1"));
            Assert.True(ProxyHelper.ValidateUrl("http://127.0.0.1:18085/DocService", false));
            Assert.False(ProxyHelper.ValidateURL("file:///etc/passwd"));
            Assert.False(ProxyHelper.ValidateURL("calc.exe"));
            Assert.False(ProxyHelper.ValidateUrl("/DocService", false));
        }
    }
}
