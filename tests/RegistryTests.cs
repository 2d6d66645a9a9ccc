/*
 * Tests the registry helpers and two trust-site detectors against keys that each test creates or
 * deletes first. SetLocalRegistryValue writes only into a key that already exists, and
 * GetLocalRegistryValue returns "" for a missing key or value. CompRegistryValue reports both a
 * mismatch and a missing key as WorkStatus true with IsSuccessful false. SetAutoStart,
 * RegisterOperate and the two detectors are checked by reading back the run key, the Winlogon
 * values and the current user's zone map.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using K3CloudAssistant.Common;
using K3CloudAssistant.Common.CheckPlugIn.IISCheck;
using K3CloudAssistant.Common.CheckPlugIn.SystemCheck;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class RegistryTests
    {
        /// <summary>
        /// The helper tests work below this HKLM key, and the first test deletes its K3Test parent
        /// tree so that it starts without it.
        /// </summary>
        private const string sKey = @"SOFTWARE\K3Test\Registry";

        [Fact]
        public void SetLocalRegistryValueWritesOnlyIntoAnExistingKeyThatGetLocalRegistryValueReads()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\K3Test", false);
            RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, sKey, "Version", "1.0", RegistryValueKind.String);
            // The key is absent at this point, so the write is skipped and the read gives "".
            Assert.Equal("", RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, sKey, "Version"));

            Registry.LocalMachine.CreateSubKey(sKey).Close();
            RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, sKey, "Version", "1.0", RegistryValueKind.String);
            RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, sKey, "Port", 5159, RegistryValueKind.DWord);
            Assert.Equal("1.0", RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, sKey, "Version"));
            // A DWORD reads back boxed as int, so it compares with 5159. A value that is absent
            // from an existing key also reads as "".
            Assert.Equal(5159, RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, sKey, "Port"));
            Assert.Equal("", RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, sKey, "Missing"));
        }

        [Fact]
        public void CompRegistryValueReportsMatchMismatchAndMissingKey()
        {
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(sKey))
                tKey.SetValue("Level", "3");
            WorkResult tMatch = RegistryHelper.CompRegistryValue("组件", Registry.LocalMachine, sKey, "Level", "3");
            WorkResult tMismatch = RegistryHelper.CompRegistryValue("组件", Registry.LocalMachine, sKey, "Level", "4");
            WorkResult tMissing = RegistryHelper.CompRegistryValue("组件", Registry.LocalMachine, sKey + @"\None", "Level", "3");
            Assert.True(tMatch.WorkStatus && tMatch.IsSuccessful);
            Assert.True(tMismatch.WorkStatus);
            Assert.False(tMismatch.IsSuccessful);
            Assert.True(tMissing.WorkStatus);
            Assert.False(tMissing.IsSuccessful);
            // For a missing key the first message begins with the label passed in, here "组件",
            // followed by the fixed text.
            Assert.Equal("组件不存在该组件或版本过低，需重新安装", tMissing.Message[0]);
        }

        [Fact]
        public void SetAutoStartWritesTheProgramUnderAnExistingRunKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AssistConst.StartupKey, false);
            // With the run key deleted, SetAutoStart returns false. Once the key exists, it
            // returns true and stores Application.ExecutablePath under AssistConst.StartupValue.
            Assert.False(RegistryHelper.SetAutoStart());
            Registry.CurrentUser.CreateSubKey(AssistConst.StartupKey).Close();
            Assert.True(RegistryHelper.SetAutoStart());
            Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(AssistConst.StartupKey).GetValue(AssistConst.StartupValue));
        }

        [Fact]
        public void RegisterOperateCreatesModifiesAndFindsWinlogonValues()
        {
            // CreateSubKey makes sure the CurrentVersion parent exists before RegisterOperate
            // works below it in Winlogon.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").Close();
            var tReg = new RegisterOperate();
            Assert.False(tReg.IsExist("K3TestShell"));
            tReg.ModifyRegEditData("K3TestShell", "0");
            tReg.SetRegEditData("K3TestShell", "1");
            Assert.True(tReg.IsExist("K3TestShell"));
            // After ModifyRegEditData and SetRegEditData the value exists, and a second
            // ModifyRegEditData replaces it with "2".
            tReg.ModifyRegEditData("K3TestShell", "2");
            Assert.Equal("2", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon").GetValue("K3TestShell"));
        }

        [Fact]
        public void MachineTrustDetectorRepairAddsTheAppMachineToTheTrustedRanges()
        {
            ConfigInfo.MachineName = ConfigInfo.App_MachineName = "127.0.0.1";
            ConfigInfo.App_IsLocalHost = true;
            string sRange = @"SOFTWARE\MICROSOFT\WINDOWS\CURRENTVERSION\INTERNET SETTINGS\ZONEMAP\RANGES\Range127.0.0.1";
            Registry.CurrentUser.DeleteSubKeyTree(sRange, false);
            var tDetector = new MachineTrustDetector();
            var lRoles = new List<DetectorClass> { DetectorClass.Local };

            WorkResult tCheck = tDetector.Check(lRoles, "信任站点");
            // The check passes even before the repair. Repair must write the range key with :Range
            // holding the address and http holding the DWORD 2, and a later check still passes.
            Assert.True(tCheck.WorkStatus && tCheck.IsSuccessful);
            Assert.True(tDetector.Repair("信任站点").IsSuccessful);
            RegistryKey tRange = Registry.CurrentUser.OpenSubKey(sRange);
            Assert.Equal("127.0.0.1", tRange.GetValue(":Range"));
            Assert.Equal(2, tRange.GetValue("http"));
            Assert.True(tDetector.Check(lRoles, "信任站点").IsSuccessful);
        }

        [Fact]
        public void TrustDomainDetectorFailsThenRepairsThenPassesForAHostName()
        {
            string sDomains = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
            // CreateSubKey opens or creates the Domains key, and the k3web.test subkey is then
            // removed, so the first check fails. After Repair the same host name passes.
            Registry.CurrentUser.CreateSubKey(sDomains).DeleteSubKeyTree("k3web.test", false);
            ConfigInfo.MachineName = "k3web.test";
            var tDetector = new TrustDomainDetector();
            var lRoles = new List<DetectorClass> { DetectorClass.Local };

            WorkResult tCheck = tDetector.Check(lRoles, "可信站点");
            Assert.True(tCheck.WorkStatus);
            Assert.False(tCheck.IsSuccessful);
            Assert.True(tDetector.Repair("可信站点").WorkStatus);
            tCheck = tDetector.Check(lRoles, "可信站点");
            Assert.True(tCheck.WorkStatus && tCheck.IsSuccessful);
        }
    }
}
