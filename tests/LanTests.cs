/*
 * Checks the LAN helpers: IsInnerIp on private and loopback addresses, and GetLocalNetInfo against
 * addresses the test works out itself from NetworkInterface. It also covers the JSON round trip of
 * scanned hosts, PerfService port probes against a listener the test controls, and how
 * CommonHelper recognises this machine's names.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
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

        [Fact]
        public void GetLocalNetInfoListsThePrivateAddressesOfTheWiredAndWirelessAdapters()
        {
            // Expected addresses are the IPv4 unicast addresses of adapters that are up and of
            // Ethernet or Wi-Fi type, kept only when IsInnerIp accepts them.
            var lExpected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && CLanScanHelper.IsInnerIp(a.Address.ToString()))
                .Select(a => a.Address.ToString()).OrderBy(s => s).ToList();
            var lInfo = CLanScanHelper.GetLocalNetInfo();
            // Both lists are sorted, so adapter order doesn't matter. Every entry must also carry
            // a non-empty FIPv4mask.
            Assert.Equal(lExpected, lInfo.Select(h => (string)h["FIPaddress"]).OrderBy(s => s).ToList());
            Assert.All(lInfo, h => Assert.NotEqual("", h["FIPv4mask"]));
        }

        [Fact]
        public void WriteNetInfoJsonThenLoadNetInfoJsonRoundTrips()
        {
            // WriteNetInfoJson writes under CONFIG, so the folder is created first.
            System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "CONFIG");
            CJsonHelper.WriteNetInfoJson(new LanInfosModel(new System.Collections.Generic.List<LanInfoDetailModel>
            {
                new LanInfoDetailModel("192.168.1.10", "K3APP01"),
                new LanInfoDetailModel("192.168.1.11", "K3DB01")
            }));
            LanInfosModel tInfos = CJsonHelper.LoadNetInfoJson();
            // The hosts must come back in the order they were written, each address still paired
            // with its computer name.
            Assert.Equal(new[] { "192.168.1.10", "192.168.1.11" }, tInfos.FLanInfos.Select(i => i.FIPAddress));
            Assert.Equal(new[] { "K3APP01", "K3DB01" }, tInfos.FLanInfos.Select(i => i.FComputerName));
        }

        [Fact]
        public void CheckPortUseSeesAListenerTheTestOpensAndNotAClosedPort()
        {
            // Binding to port 0 lets the system choose a free port. After the listener stops, that
            // port number is used for the two probes that must report it as not in use.
            var tProbe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            tProbe.Start();
            int iClosed = ((System.Net.IPEndPoint)tProbe.LocalEndpoint).Port;
            tProbe.Stop();
            Assert.False(PerfService.CheckPortUse(iClosed));
            Assert.False(PerfService.CheckPortUseByTelnet(iClosed));

            var tListener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            tListener.Start();
            try
            {
                int iOpen = ((System.Net.IPEndPoint)tListener.LocalEndpoint).Port;
                // While the listener runs, both CheckPortUse and CheckPortUseByTelnet must see the
                // port as in use.
                Assert.True(PerfService.CheckPortUse(iOpen));
                Assert.True(PerfService.CheckPortUseByTelnet(iOpen));
            }
            finally
            {
                // The listener is stopped in finally, so the port is released even when an
                // assertion fails.
                tListener.Stop();
            }
        }

        [Fact]
        public void IsLocalhostAndParseMachineNameKnowThisMachine()
        {
            // IsLocalhost accepts an empty name, "(LOCAL)", this machine's name in lower case with
            // a leading space, and any 127.x address. It rejects another address and a name that
            // cannot resolve.
            Assert.True(CommonHelper.IsLocalhost(""));
            Assert.True(CommonHelper.IsLocalhost("(LOCAL)"));
            Assert.True(CommonHelper.IsLocalhost(" " + Environment.MachineName.ToLower()));
            Assert.True(CommonHelper.IsLocalhost("127.0.0.5"));
            Assert.False(CommonHelper.IsLocalhost("203.0.113.7"));
            Assert.False(CommonHelper.IsLocalhost("no-such-host.invalid"));
            // ParseMachineName turns "." into this machine's name and null into "", and passes
            // other names through unchanged.
            Assert.Equal(Environment.MachineName, CommonHelper.ParseMachineName("."));
            Assert.Equal("", CommonHelper.ParseMachineName(null));
            Assert.Equal("srv01", CommonHelper.ParseMachineName("srv01"));
        }
    }
}
