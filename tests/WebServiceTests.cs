/*
 * Tests CWebServiceHelper against a UsageService host started at the CloudServiceUrl from
 * appSettings, which records each operation it receives together with its parameters. Calls made
 * inside the using block are checked for operation name and arguments. The tests outside that
 * block expect false, not an exception, when nothing is listening.
 */
using System.Configuration;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class WebServiceTests
    {
        private static string CloudServiceUrl
        {
            get { return ConfigurationManager.AppSettings["CloudServiceUrl"]; }
        }

        [Fact]
        public void CollectionInformationReachesTheService()
        {
            using (var tService = new UsageService.UsageService(CloudServiceUrl))
            {
                string sJson = "{\"Machine\":\"test\",\"Items\":[1,2]}";

                Assert.True(CWebServiceHelper.CollectionInformation(sJson));

                // Assert.Single also proves that exactly one call reached the service.
                var tCall = Assert.Single(tService.Received);
                Assert.Equal("CollectionInformation", tCall.Operation);
                // The JSON must arrive unchanged as the only parameter.
                Assert.Equal(sJson, Assert.Single(tCall.Parameters.Values));
            }
        }

        [Fact]
        public void CollectionInformationIsFalseWithNoServiceListening()
        {
            Assert.False(CWebServiceHelper.CollectionInformation("{}"));
        }

        [Fact]
        public void SaveOperInfoSendsTheSignedUseInfo()
        {
            using (var tService = new UsageService.UsageService(CloudServiceUrl))
            {
                Assert.True(CWebServiceHelper.SaveOperInfo(EnumOperType.FinishSetup));

                var tCall = Assert.Single(tService.Received);
                // The MAC is derived from the local IP address, so the expected value is computed
                // the same way here.
                string sMac = WindowsHelper.GetMacBySendARP(WindowsHelper.GetIPAddress());
                Assert.Equal("SaveAdvServiceUseInfo", tCall.Operation);
                Assert.Equal(sMac, tCall.Parameters["mac"]);
                // FinishSetup is sent as operType 3.
                Assert.Equal("3", tCall.Parameters["operType"]);
                // The sign is the lower-cased GetNormalLicense2 of the app id, MAC and app secret,
                // joined in that order.
                Assert.Equal(CWebServiceHelper.GetNormalLicense2("YOUR_APP_ID" + sMac + "YOUR_APP_SECRET").ToLower(), tCall.Parameters["sign"]);
            }
        }

        [Fact]
        public void SaveOperInfoIsFalseWithNoServiceListening()
        {
            Assert.False(CWebServiceHelper.SaveOperInfo(EnumOperType.ClickSetup));
        }
    }
}
