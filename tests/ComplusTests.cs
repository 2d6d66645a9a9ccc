/*
 * Tests AppAccessDetector against COM+ application entries in the registry: it must report and
 * repair only the product's application and leave any other application as it is.
 */
using System.Collections.Generic;
using K3CloudAssistant.Common.CheckPlugIn.AccessCheck;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class ComplusTests
    {
        private const string AppsKey = @"SOFTWARE\Microsoft\COM3\Applications";

        private static void PutApp(string sName, string sAccessChecks)
        {
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(AppsKey + "\\" + sName))
            {
                tKey.SetValue("Activation", 1, RegistryValueKind.DWord);
                // The flag is stored as the string "True", and the repair is expected to write the
                // string "False".
                tKey.SetValue("ApplicationAccessChecksEnabled", sAccessChecks);
            }
        }

        [Fact]
        public void AppAccessDetectorRepairsOnlyTheProductApplications()
        {
            ConfigInfo.IsLocalHost = true;
            // Clearing the whole Applications key leaves exactly the two entries added below, so
            // the check sees nothing else.
            Registry.LocalMachine.DeleteSubKeyTree(AppsKey, false);
            PutApp("kdsvrmgr", "True");
            PutApp("otherapp", "True");
            AppAccessDetector tDetector = new AppAccessDetector();
            List<DetectorClass> tLocal = new List<DetectorClass>();

            // WorkStatus true with IsSuccessful false means the check ran and found a problem; its
            // first message names the failing application in brackets.
            WorkResult tBefore = tDetector.Check(tLocal, "");
            Assert.True(tBefore.WorkStatus);
            Assert.False(tBefore.IsSuccessful);
            Assert.Contains("[kdsvrmgr]", tBefore.Message[0]);

            Assert.True(tDetector.Repair("").IsSuccessful);
            Assert.True(tDetector.Check(tLocal, "").IsSuccessful);
            Assert.Equal("False", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + AppsKey + @"\kdsvrmgr", "ApplicationAccessChecksEnabled", null));
            // The other application keeps "True", so the repair touches only kdsvrmgr.
            Assert.Equal("True", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + AppsKey + @"\otherapp", "ApplicationAccessChecksEnabled", null));
        }
    }
}
