/*
 * Tests the advanced check items end to end: seeding the item file from its template, loading the
 * enabled items for a server role into CDetectHelper.m_lAdvEnvItem, then reading, checking and
 * repairing one item by its position in that list. The tests share the file on disk and
 * CDetectHelper's static list, so each one starts with Seed and sets the role before loading.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    /// <summary>
    /// Advanced items: CONFIG\AdvItem.json, seeded from CONFIG\template\AdvItem.json, names whole
    /// sections of both kinds.
    /// </summary>
    public class AdvItemTests
    {
        private static readonly string sAdvFile = AppDomain.CurrentDomain.BaseDirectory + "CONFIG/AdvItem.json";

        /// <summary>
        /// Deleting first matters: the first test shows that InitAdvItem leaves an existing file
        /// alone, so only a missing file is copied from the template.
        /// </summary>
        private static void Seed()
        {
            File.Delete(sAdvFile);
            CDetectHelper.InitAdvItem();
        }

        [Fact]
        public void InitAdvItemSeedsFromTheTemplateAndKeepsUserEdits()
        {
            Seed();
            Assert.Equal(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "CONFIG/template/AdvItem.json"), File.ReadAllText(sAdvFile));

            AdvCheckListModel tList = CJsonHelper.LoadAdvanItemJson();
            tList.FItemList.ForEach(t => t.FEnable = false);
            CJsonHelper.WriteAdvanItemJson(tList);
            CDetectHelper.InitAdvItem();
            Assert.All(CJsonHelper.LoadAdvanItemJson().FItemList, t => Assert.False(t.FEnable));
            // Reseeding puts back the template's enabled items, which the other tests in this
            // class rely on after this test turned them all off.
            Seed();
        }

        [Fact]
        public void LoadAdvCheckItemKeepsTheEnabledItemsOfTheRole()
        {
            Seed();
            ResItemTests.SetUp("DBServer");
            // Loading returns the number of enabled items for the role set just before; the
            // DBServer role gives these three, in this order.
            Assert.Equal(3, CDetectHelper.LoadAdvCheckItem());
            Assert.Equal(new[] { "SqlServerTcpEnvDetector", "MSDTCEnvDetector", "MDAC28ResDetector" },
                CDetectHelper.m_lAdvEnvItem.Select(t => t.ToString()));

            ResItemTests.SetUp("AppServer");
            // The same file gives four items for AppServer, and the SQL Server TCP item is not
            // among them, so the role filters the list.
            Assert.Equal(4, CDetectHelper.LoadAdvCheckItem());
            Assert.DoesNotContain("SqlServerTcpEnvDetector", CDetectHelper.m_lAdvEnvItem.Select(t => t.ToString()));

            File.Delete(sAdvFile);
            // With no item file, loading yields no items instead of failing.
            Assert.Equal(0, CDetectHelper.LoadAdvCheckItem());
        }

        [Fact]
        public void AdvancedEnvItemIsCheckedAndRepaired()
        {
            Seed();
            EnvItemTests.SqlTcpOff();
            ResItemTests.SetUp("DBServer");
            CDetectHelper.LoadAdvCheckItem();
            // Items are addressed by their position in m_lAdvEnvItem, so the index is looked up by
            // name after loading rather than fixed.
            int i = CDetectHelper.m_lAdvEnvItem.FindIndex(t => t.ToString() == "SqlServerTcpEnvDetector");
            Hashtable hInfo = CDetectHelper.LoadAdvEnvItemInfo(i);
            Assert.Equal("SQL Server TCP/IP", hInfo["FName"]);
            Assert.Equal("EnvDetector", hInfo["FType"]);

            // The check reports Install while TCP is off; after the repair, both the repair result
            // and a fresh check report Ready.
            Assert.Equal(EnumItemState.Install, CDetectHelper.CheckAdvEnvItem(i)["FCheckResult"]);
            Assert.Equal(EnumItemState.Ready, CDetectHelper.RepairAdvEnvItem(i)["FRepairResult"]);
            Assert.Equal(EnumItemState.Ready, CDetectHelper.CheckAdvEnvItem(i)["FCheckResult"]);
        }

        [Fact]
        public void AdvancedResItemIsCheckedAndSetUp()
        {
            Seed();
            ResItemTests.SetUp("DBServer");
            CDetectHelper.LoadAdvCheckItem();
            int i = CDetectHelper.m_lAdvEnvItem.FindIndex(t => t.ToString() == "MDAC28ResDetector");
            Hashtable hInfo = CDetectHelper.LoadAdvEnvItemInfo(i);
            Assert.Equal("MDAC2.8", hInfo["FName"]);
            Assert.Equal("ResDetector", hInfo["FType"]);
            Assert.Equal(EnumItemState.Install, CDetectHelper.CheckAdvEnvItem(i)["FCheckResult"]);

            // The installer here sets nothing, so setup runs and the check after it fails.
            string sRan = ResItemTests.Installer(@"MDAC28\MDAC_TYP.EXE");
            Assert.Equal(EnumItemState.Install, CDetectHelper.RepairAdvEnvItem(i)["FRepairResult"]);
            // The file that Installer returns shows that setup was started, even though the repair
            // result stays Install.
            Assert.True(File.Exists(sRan));
        }
    }
}
