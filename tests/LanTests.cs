using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class LanTests
    {
        [Fact]
        public void IsInnerIpKnowsThePrivateRangesAndLoopback()
        {
            Assert.True(CLanScanHelper.IsInnerIp("10.1.2.3"));
            Assert.True(CLanScanHelper.IsInnerIp("172.31.255.255"));
            Assert.True(CLanScanHelper.IsInnerIp("192.168.0.1"));
            Assert.True(CLanScanHelper.IsInnerIp("127.0.0.1"));
            Assert.False(CLanScanHelper.IsInnerIp("172.32.0.1"));
            Assert.False(CLanScanHelper.IsInnerIp("8.8.8.8"));
        }
    }
}
