/*
 * Checks that DotNetFrameworkDetector decides on .NET 2.0 from the 50727 value under the
 * Policy\v2.0 key in the 32-bit registry view. It also checks that RepairMode follows the outcome:
 * Manual when the value is missing and None when it is found.
 */
using System.Collections.Generic;
using K3CloudAssistant.Common;
using K3CloudAssistant.Common.CheckPlugIn.SystemCheck;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class SystemInfoTests
    {
        [Fact]
        public void DotNetFrameworkDetectorFindsFx20ByItsPolicyValue()
        {
            const string sKey = @"SOFTWARE\Microsoft\.NETFramework\Policy\v2.0";
            var tDetector = new DotNetFrameworkDetector();
            // The Registry32 view is opened explicitly, so on a 64-bit system the value lands
            // where the detector looks.
            using (RegistryKey tBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey tKey = tBase.CreateSubKey(sKey))
            {
                // Removing the value first keeps the missing case independent of the machine, and
                // passing false avoids a throw when it is already absent.
                tKey.DeleteValue("50727", false);
                WorkResult tMissing = tDetector.Check(new List<DetectorClass>(), "");
                Assert.True(tMissing.WorkStatus);
                Assert.False(tMissing.IsSuccessful);
                Assert.Equal(enu_RepairMode.Manual, tDetector.RepairMode);

                tKey.SetValue("50727", "50727-50727");
                WorkResult tFound = tDetector.Check(new List<DetectorClass>(), "");
                Assert.True(tFound.IsSuccessful);
                Assert.Equal(enu_RepairMode.None, tDetector.RepairMode);
            }
        }
    }
}
