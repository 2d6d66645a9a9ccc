/*
 * Runs resource items end to end through CDetectHelper, with ConfigVar set as a caller would set
 * it, so the chosen role decides which items load. SetUp fills shared static ConfigVar fields and
 * must run before any loader. Installer writes a shell script at the media path an item's setup
 * resolves to, and the script leaves a .ran mark file when run, so a test can see whether repair
 * or install launched it. Items are found by FName rather than by position, and registry keys or
 * config files a test alters are put back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    /// <summary>
    /// Res items as a caller runs them through CDetectHelper: the role, Windows version and bitness
    /// in ConfigVar choose the items of CONFIG\ResConfig.json, each resolved from its App.config section.
    /// </summary>
    public class ResItemTests
    {
        /// <summary>
        /// These fields are process-wide statics, so whichever test calls SetUp last decides the
        /// state. Windows 7 and Bit64 stay fixed, which leaves only the role to vary the item set.
        /// </summary>
        internal static void SetUp(string sRole)
        {
            ConfigVar.m_AssistType = "SetUp";
            ConfigVar.m_K3SetupType = sRole;
            ConfigVar.m_WindowsVersion = "Windows 7";
            ConfigVar.m_WindowsBit = "Bit64";
            // The res folder beside the test binaries is where Installer places its scripts.
            ConfigVar.m_ResPath = AppDomain.CurrentDomain.BaseDirectory + "res";
        }

        /// <summary>
        /// Puts an installer for sFilePath in the media folder: a script that leaves a mark file.
        /// </summary>
        internal static string Installer(string sFilePath)
        {
            // Joins the res path, the language folder and the relative path with backslashes
            // turned into slashes. For example, MDAC28\MDAC_TYP.EXE becomes res/<language
            // folder>/MDAC28/MDAC_TYP.EXE.
            string sFile = ConfigVar.m_ResPath + "/" + CSetupHelpr.GetSysLanguageFolder() + "/" + sFilePath.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            // Removes a mark left by an earlier run, so File.Exists only sees this run's launch.
            File.Delete(sFile + ".ran");
            File.WriteAllText(sFile, "#!/bin/sh\ntouch '" + sFile + ".ran'\n");
            // The script needs the execute bit before it can be started as a program, and
            // WaitForExit ensures chmod has finished before the path is returned.
            System.Diagnostics.Process.Start("chmod", "+x '" + sFile + "'").WaitForExit();
            return sFile + ".ran";
        }

        /// <summary>
        /// Calls fInfo for indexes 0 to iCount-1 and returns the first index whose FName matches.
        /// First throws when none matches, which fails the test.
        /// </summary>
        private static int IndexOf(string sName, int iCount, Func<int, Hashtable> fInfo)
        {
            return Enumerable.Range(0, iCount).First(i => (string)fInfo(i)["FName"] == sName);
        }

        [Fact]
        public void RegValueItemFailsThenPassesOnceTheValueIsSet()
        {
            SetUp("AppServer");
            // The AppServer role on Windows 7 64-bit loads five items.
            Assert.Equal(5, CDetectHelper.LoadResCheckItem());
            int i = IndexOf("MDAC2.8", 5, CDetectHelper.LoadResItemInfo);
            try
            {
                // With FullInstallVer absent, the check asks for installation.
                Assert.Equal(EnumItemState.Install, CDetectHelper.CheckResItem(i)["FCheckResult"]);
                // The installer runs, but leaves the value unset: the check after setup fails.
                string sRan = Installer(@"MDAC28\MDAC_TYP.EXE");
                Hashtable hRepair = CDetectHelper.RepairResItem(i);
                Assert.True(File.Exists(sRan));
                // FRepairResult stays Install because the value is still missing after the script
                // ran.
                Assert.Equal(EnumItemState.Install, hRepair["FRepairResult"]);

                // Writing FullInstallVer 2.80.1022.0 is what turns the next check to Ready.
                using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\DataAccess"))
                    tKey.SetValue("FullInstallVer", "2.80.1022.0");
                Hashtable hCheck = CDetectHelper.CheckResItem(i);
                Assert.Equal(EnumItemState.Ready, hCheck["FCheckResult"]);
                Assert.Contains("已存在该组件", (string)hCheck["FCheckInfo"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\DataAccess", false);
            }
        }

        [Fact]
        public void ManualItemIsNotInstalledButExplained()
        {
            SetUp("DBServer");
            int iCount = CDetectHelper.LoadResCheckItem();
            Hashtable hRepair = CDetectHelper.RepairResItem(IndexOf("Check360", iCount, CDetectHelper.LoadResItemInfo));
            // A manual item gets RepairManua and an info text that mentions 360, instead of an
            // installer launch.
            Assert.Equal(EnumItemState.RepairManua, hRepair["FRepairResult"]);
            Assert.Contains("360", (string)hRepair["FRepairInfo"]);
        }

        [Fact]
        public void InitResCheckItemsNamesTheItemsOfTheRole()
        {
            SetUp("DBServer");
            // The expected names are compared in sequence, so both the order and the set of
            // DBServer items are checked.
            Assert.Equal(new[] { "MDAC2.8", "SQL Server 2000 SP4", "Check360", "AccessDataBaseEngine", "SQL Server 2014 SP2_x64" },
                CDetectHelper.InitResCheckItems().Select(h => (string)h["FName"]));
        }

        [Fact]
        public void InstallActionReachesTheItemsAfterASkippedOne()
        {
            // DBServer: MDAC28 and AccessDataBaseEngine have no installer and are skipped; SQL2KSP4,
            // Check360 (manual) and SQL2014SP2_x64 are kept.
            SetUp("DBServer");
            // Clearing res removes installers left by other tests, so only the two scripts written
            // below exist.
            if (Directory.Exists(ConfigVar.m_ResPath))
                Directory.Delete(ConfigVar.m_ResPath, true);
            string sRan2K = Installer(@"SQL2KSP4\setup.bat");
            string sRan2014 = Installer(@"SQL2014SP2_x64\SQLServer2014SP2-x64.exe");
            CDetectHelper tHelper = new CDetectHelper();
            tHelper.ResCheckAction();
            // There is one Install result for each of the three kept items.
            Assert.Equal(new[] { EnuCheckResult.Install, EnuCheckResult.Install, EnuCheckResult.Install }, ConfigVar.m_RescheckResultList.ToArray());

            tHelper.InstallAction();
            // Both marks existing shows that the install pass went on past the skipped items and
            // reached both kept installers.
            Assert.True(File.Exists(sRan2K));
            Assert.True(File.Exists(sRan2014));
        }

        [Fact]
        public void RepairInsAfterResItemSetsUpTheAfterInstallItems()
        {
            SetUp("AppServer");
            // This is the driver installer of an after-install item for AppServer, and its mark
            // proves that RepairInsAfterResItem launched it.
            string sRan = Installer(@"EliteIV v2.40.0.1\ELITEIV_DRIVERS_64\InstWiz3.exe");
            CDetectHelper.RepairInsAfterResItem();
            Assert.True(File.Exists(sRan));
        }

        [Fact]
        public void GenJsonWritesTheFileTheReadersRead()
        {
            // The current JSON is kept both as the expected content and for the restore in
            // finally.
            string sFile = AppDomain.CurrentDomain.BaseDirectory + "CONFIG/ResConfig.json";
            string sJson = File.ReadAllText(sFile);
            try
            {
                File.Delete(sFile);
                CJsonHelper.GenJson();
                // The second call runs over the file the first call wrote and must still produce
                // the same document.
                CJsonHelper.GenJson();
                // DeepEquals compares parsed structure and values, so differences in formatting
                // and whitespace do not matter.
                Assert.True(JToken.DeepEquals(JToken.Parse(sJson), JToken.Parse(File.ReadAllText(sFile))));
            }
            finally
            {
                File.WriteAllText(sFile, sJson);
            }
        }

        [Fact]
        public void AnItemWithNoSectionGivesTheDocumentedFailures()
        {
            // Replaces the static item list with one item that names a section which does not
            // exist.
            CDetectHelper.m_lResItem = new List<JToken> { "NoSuch" };
            Assert.Equal(EnumItemState.Error, CDetectHelper.RepairResItem(0)["FRepairResult"]);
            // RepairResItem reports Error in its result, whereas CheckResItem throws for the same
            // item.
            Assert.ThrowsAny<Exception>(() => CDetectHelper.CheckResItem(0));
            string sFile = AppDomain.CurrentDomain.BaseDirectory + "CONFIG/ResConfig.json";
            string sJson = File.ReadAllText(sFile);
            try
            {
                // Renaming MDAC28 makes one DBServer item point at a missing section, and
                // InitResCheckItems then returns null rather than a partial list.
                File.WriteAllText(sFile, sJson.Replace("\"MDAC28\"", "\"NoSuch\""));
                SetUp("DBServer");
                Assert.Null(CDetectHelper.InitResCheckItems());
            }
            finally
            {
                File.WriteAllText(sFile, sJson);
            }
        }
    }
}
