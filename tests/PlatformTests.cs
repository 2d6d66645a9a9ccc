using System;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void IsIISInstalledReadsTheInetStpVersionFromTheRegistry()
        {
            RegistryKey tKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp");
            tKey.SetValue("VersionString", "");
            Assert.False(IISHelper.IsIISInstalled());
            tKey.SetValue("VersionString", "Version 7.5");
            Assert.True(IISHelper.IsIISInstalled());
        }

        [Fact]
        public void WmiQueriesWithoutOwnHandlingHandTheErrorToTheCaller()
        {
            Assert.ThrowsAny<Exception>(() => ServiceHelper.IsServiceExists("MSDTC"));
            Assert.ThrowsAny<Exception>(() => PerfService.GetOSVersion(DetectorClass.Local));
        }
    }
}
