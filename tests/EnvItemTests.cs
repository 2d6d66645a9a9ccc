/*
 * Drives environment check items through CDetectHelper. ResItemTests.SetUp picks a role, and
 * LoadEnvCheckItem("SetUp") returns the item count. LoadEnvItemInfo(i) gives each item's hashtable
 * with its FName, and CheckEnvItem and RepairEnvItem act on that same index.
 * CDetectHelper.m_lEnvItem and ConfigVar.m_EnvcheckResultList are static and shared between tests,
 * so each test sets up and loads before it checks or repairs. Several tests share one HKLM value,
 * the SQL Server TCP/IP Enabled flag: SqlTcpOff writes it as off before a test, and SqlTcpEnabled
 * reads it back afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    /// <summary>
    /// Env items as a caller runs them through CDetectHelper, on the SQL Server TCP/IP flag that the
    /// test keeps in the registry.
    /// </summary>
    public class EnvItemTests
    {
        /// <summary>
        /// sTcp is the TCP protocol key of the default instance folder MSSQL12.MSSQLSERVER, below
        /// the sSql root.
        /// </summary>
        private const string sSql = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        private const string sTcp = sSql + @"\MSSQL12.MSSQLSERVER\MSSQLServer\SuperSocketNetLib\Tcp";

        /// <summary>
        /// A default instance with TCP/IP turned off.
        /// </summary>
        internal static void SqlTcpOff()
        {
            // Registers one default instance named MSSQLSERVER, maps it to its instance folder,
            // and sets the Tcp Enabled DWORD to 0. CreateSubKey opens keys that already exist, so
            // running this again just overwrites the values.
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(sSql))
                tKey.SetValue("InstalledInstances", new[] { "MSSQLSERVER" }, RegistryValueKind.MultiString);
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(sSql + @"\Instance Names\SQL"))
                tKey.SetValue("MSSQLSERVER", "MSSQL12.MSSQLSERVER");
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(sTcp))
                tKey.SetValue("Enabled", 0, RegistryValueKind.DWord);
        }

        internal static object SqlTcpEnabled()
        {
            // Registry.GetValue returns null for a missing value and boxes a DWORD as int, so
            // callers compare the result with the int 1.
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + sTcp, "Enabled", null);
        }

        private static int SqlTcpIndex()
        {
            ResItemTests.SetUp("DBServer");
            int iCount = CDetectHelper.LoadEnvCheckItem("SetUp");
            // First throws if no item loaded for the role carries this FName, which fails the test
            // at once.
            return Enumerable.Range(0, iCount).First(i => (string)CDetectHelper.LoadEnvItemInfo(i)["FName"] == "SQL Server TCP/IP");
        }

        [Fact]
        public void SqlServerTcpItemFailsRepairsAndPasses()
        {
            SqlTcpOff();
            int i = SqlTcpIndex();
            Hashtable hCheck = CDetectHelper.CheckEnvItem(i);
            Assert.Equal(EnumItemState.Install, hCheck["FCheckResult"]);
            Assert.Contains("未启用TCP/IP", (string)hCheck["FCheckInfo"]);

            // Repairing the TCP/IP item must report Ready and turn the registry flag to 1. A fresh
            // check of the same index must then also report Ready.
            Assert.Equal(EnumItemState.Ready, CDetectHelper.RepairEnvItem(i)["FRepairResult"]);
            Assert.Equal(1, SqlTcpEnabled());
            Assert.Equal(EnumItemState.Ready, CDetectHelper.CheckEnvItem(i)["FCheckResult"]);
        }

        [Fact]
        public void ManualEnvItemIsNotRepairedButExplained()
        {
            ResItemTests.SetUp("DBServer");
            int iCount = CDetectHelper.LoadEnvCheckItem("SetUp");
            int i = Enumerable.Range(0, iCount).First(j => (string)CDetectHelper.LoadEnvItemInfo(j)["FName"] == "SQL Server安装");
            Hashtable hRepair = CDetectHelper.RepairEnvItem(i);
            // This item is found by a different FName, and its repair result is RepairManua with
            // the fixed explanatory message.
            Assert.Equal(EnumItemState.RepairManua, hRepair["FRepairResult"]);
            Assert.Equal("SQL Server未安装，请手动修复！", hRepair["FRepairInfo"]);
        }

        [Fact]
        public void DatabaseRoleChecksTheDatabasePort()
        {
            ResItemTests.SetUp("DBServer");
            int iCount = CDetectHelper.LoadEnvCheckItem("SetUp");
            int i = Enumerable.Range(0, iCount).First(j => (string)CDetectHelper.LoadEnvItemInfo(j)["FName"] == "端口");
            // For the DBServer role the port item's check message must mention 1433.
            Assert.Contains("1433", (string)CDetectHelper.CheckEnvItem(i)["FCheckInfo"]);
        }

        [Fact]
        public void EnvActionRepairsWhatFails()
        {
            SqlTcpOff();
            ResItemTests.SetUp("DBServer");
            // EnvAction takes no index, so the test asserts only the end state: the TCP/IP flag
            // that SqlTcpOff turned off must read 1.
            new CDetectHelper().EnvAction();
            Assert.Equal(1, SqlTcpEnabled());
        }

        [Fact]
        public void EnvCheckActionGivesOneResultPerItemAndRepairActionRepairsThem()
        {
            SqlTcpOff();
            int i = SqlTcpIndex();
            CDetectHelper tHelper = new CDetectHelper();
            tHelper.EnvCheckAction();
            // EnvCheckAction stores one result per loaded item, in item order, so the index from
            // SqlTcpIndex also selects that item's result.
            Assert.Equal(CDetectHelper.m_lEnvItem.Count, ConfigVar.m_EnvcheckResultList.Count);
            Assert.Equal(EnuCheckResult.Install, ConfigVar.m_EnvcheckResultList[i]);

            tHelper.RepairAction();
            Assert.Equal(1, SqlTcpEnabled());
        }

        [Fact]
        public void InitEnvCheckItemsNamesTheItemsOfTheRole()
        {
            ResItemTests.SetUp("WEBServer");
            // For WEBServer, InitEnvCheckItems must name exactly these five items in this order.
            Assert.Equal(new[] { "端口", "Hosts文件", "中间层网络连接", "IIS功能启用", "IIS组件设置(安装前)" },
                CDetectHelper.InitEnvCheckItems().Select(h => (string)h["FName"]));
        }

        [Fact]
        public void RepairInsAfterEnvItemRepairsTheAfterInstallItems()
        {
            ResItemTests.SetUp("AppServer");
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa"))
                tKey.SetValue("forceguest", 0, RegistryValueKind.DWord);
            CDetectHelper.RepairInsAfterEnvItem();
            // forceguest is written as 0 first, so reading 1 shows that RepairInsAfterEnvItem
            // rewrote it.
            Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa", "forceguest", null));
        }

        [Fact]
        public void AnEnvItemWithNoSectionGivesAnError()
        {
            // Replaces the loaded list with one name that matches no section. RepairEnvItem(0)
            // must then report Error, with a message holding that name followed by EnvDetector.
            CDetectHelper.m_lEnvItem = new List<JToken> { "NoSuch" };
            Hashtable hRepair = CDetectHelper.RepairEnvItem(0);
            Assert.Equal(EnumItemState.Error, hRepair["FRepairResult"]);
            Assert.Contains("NoSuchEnvDetector", (string)hRepair["FRepairInfo"]);
        }
    }
}
