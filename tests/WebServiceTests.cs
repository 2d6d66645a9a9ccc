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

                var tCall = Assert.Single(tService.Received);
                Assert.Equal("CollectionInformation", tCall.Operation);
                Assert.Equal(sJson, Assert.Single(tCall.Parameters.Values));
            }
        }

        [Fact]
        public void CollectionInformationIsFalseWithNoServiceListening()
        {
            Assert.False(CWebServiceHelper.CollectionInformation("{}"));
        }

        [Fact]
        public void SaveOperInfoIsFalseWhereNoMacIsFound()
        {
            using (var tService = new UsageService.UsageService(CloudServiceUrl))
            {
                Assert.False(CWebServiceHelper.SaveOperInfo(EnumOperType.ClickSetup));
                Assert.Empty(tService.Received);
            }
        }
    }
}
