/*
 * Tests the appSettings round trip through DataHelper and the ConfigInfo that LoadConfig builds
 * from those settings. Values written with the encrypt flag are stored in a form that differs from
 * the plain text and read back as written only when GetAppSetting is also asked to decrypt. A
 * missing key reads as an empty string. ConfigInfo reflects changed settings only after LoadConfig
 * runs, which is why the cleanup both clears App.MachineName and reloads.
 */
using System;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SetAppSettingStoresPlainAndEncryptedValuesThatGetAppSettingReads()
        {
            DataHelper.SetAppSetting("Test.Plain", "值1");
            DataHelper.SetAppSetting("Test.Secret", "口令 pass", true);
            Assert.Equal("值1", DataHelper.GetAppSetting("Test.Plain"));
            Assert.NotEqual("口令 pass", DataHelper.GetAppSetting("Test.Secret"));
            Assert.Equal("口令 pass", DataHelper.GetAppSetting("Test.Secret", true));
            Assert.Equal("", DataHelper.GetAppSetting("Test.Missing", true));
        }

        [Fact]
        public void LoadConfigGivesGetOptionConfigALocalAndARemoteRole()
        {
            try
            {
                // These writes persist after the test ends, and only App.MachineName is reset in
                // finally.
                DataHelper.SetAppSetting("IsLocalhost", "1");
                DataHelper.SetAppSetting("BaseReadFrequence", "5");
                DataHelper.SetAppSetting("Client.IsLocalHost", "1");
                DataHelper.SetAppSetting("App.IsLocalHost", "0");
                DataHelper.SetAppSetting("App.MachineName", "k3app01");
                DataHelper.SetAppSetting("App.UserName", "administrator");
                DataHelper.SetAppSetting("App.Pwd", "口令 pass", true);
                DataHelper.LoadConfig();

                OptionConfig tClient = ConfigInfo.GetOptionConfig(DetectorClass.Client);
                Assert.True(tClient.IsLocalHost);
                // A local role takes this machine's name rather than a stored one.
                Assert.Equal(Environment.MachineName, tClient.MachineName);
                OptionConfig tApp = ConfigInfo.GetOptionConfig(DetectorClass.App);
                Assert.False(tApp.IsLocalHost);
                Assert.Equal("k3app01", tApp.MachineName);
                Assert.Equal("administrator", tApp.UserName);
                Assert.Equal("口令 pass", tApp.Password);
                // BaseReadFrequence of 5 comes back as MonitorFrequence.
                Assert.Equal(5, ConfigInfo.MonitorFrequence);
            }
            finally
            {
                DataHelper.SetAppSetting("App.MachineName", "");
                DataHelper.LoadConfig();
            }
        }

        [Fact]
        public void ProductLinkFallsBackToTheDemoValuesWithoutTheComLink()
        {
            // With no link configured, customer, product number and account name fall back to the
            // demo values.
            Assert.Equal("金蝶软件", ConfigInfo.CustomerName);
            Assert.Equal(CheckConst.DEMOPRODUCT, ConfigInfo.ProductNo);
            Assert.Equal("示例制造", ConfigInfo.AcctName);
        }
    }
}
