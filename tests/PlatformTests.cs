/*
 * IISHelper.IsIISInstalled must return false while the InetStp VersionString is empty, and true
 * once that same value holds a version.
 */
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
    }
}
