/*
 * Round-trips state through JSON files in the CONFIG folder under the base directory. WriteLogJson
 * saves ConfigVar's static fields to OperLog.json, and LoadLogJson reads them back, returning
 * false when the file is absent. WriteAdvanItemJson and LoadAdvanItemJson do the same for the
 * advanced check list in AdvItem.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class JsonStateTests
    {
        private static readonly string sConfigDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CONFIG");

        [Fact]
        public void WriteLogJsonThenLoadLogJsonBringsConfigVarBack()
        {
            Directory.CreateDirectory(sConfigDir);
            // File.Delete does not throw when the file is absent, and removing it forces
            // LoadLogJson onto its missing-file path, which must return false.
            File.Delete(Path.Combine(sConfigDir, "OperLog.json"));
            Assert.False(CJsonHelper.LoadLogJson());

            ConfigVar.m_K3SetupType = "AppServer";
            ConfigVar.m_WindowsVersion = "Windows 7";
            ConfigVar.m_SetUpNode = 3;
            ConfigVar.m_DvdPath = @"D:\DVD";
            ConfigVar.m_Password = "口令 Pass1";
            ConfigVar.m_NeedReg = true;
            ConfigVar.m_isStart = false;
            CJsonHelper.WriteLogJson();
            // The password must not appear in plain text in the file. The reload below still
            // restores it, so it is written in a reversible form.
            Assert.DoesNotContain("Pass1", File.ReadAllText(Path.Combine(sConfigDir, "OperLog.json")));

            // Every field is cleared before loading, so the asserts that follow can only pass if
            // the values came from the file.
            ConfigVar.m_K3SetupType = ConfigVar.m_WindowsVersion = ConfigVar.m_DvdPath = ConfigVar.m_Password = "";
            ConfigVar.m_SetUpNode = 0;
            ConfigVar.m_NeedReg = false;
            ConfigVar.m_isStart = true;
            Assert.True(CJsonHelper.LoadLogJson());
            Assert.Equal("AppServer", ConfigVar.m_K3SetupType);
            Assert.Equal("Windows 7", ConfigVar.m_WindowsVersion);
            Assert.Equal(3, ConfigVar.m_SetUpNode);
            Assert.Equal(@"D:\DVD", ConfigVar.m_DvdPath);
            Assert.Equal("口令 Pass1", ConfigVar.m_Password);
            Assert.True(ConfigVar.m_NeedReg);
            Assert.False(ConfigVar.m_isStart);
            // Puts m_isStart back to true, because ConfigVar is static and shared with the other
            // tests.
            ConfigVar.m_isStart = true;
        }

        [Fact]
        public void WriteAdvanItemJsonOverwritesAReadOnlyFileThatLoadAdvanItemJsonReads()
        {
            string sFile = Path.Combine(sConfigDir, "AdvItem.json");
            Directory.CreateDirectory(sConfigDir);
            File.WriteAllText(sFile, "{}");
            // The file is made read-only before the write, and WriteAdvanItemJson must still
            // replace it. The list then reads back with its names, flags and FK3Type, in order.
            File.SetAttributes(sFile, FileAttributes.ReadOnly);
            CJsonHelper.WriteAdvanItemJson(new AdvCheckListModel(new List<AdvCheckItemModel>
            {
                new AdvCheckItemModel("PingEnvDetector", true, "AppServer"),
                new AdvCheckItemModel("FlashResDetector", false, "Client")
            }));
            AdvCheckListModel tList = CJsonHelper.LoadAdvanItemJson();
            Assert.Equal(new[] { "PingEnvDetector", "FlashResDetector" }, tList.FItemList.Select(i => i.FCheckItemName));
            Assert.Equal(new[] { true, false }, tList.FItemList.Select(i => i.FEnable));
            Assert.Equal("Client", tList.FItemList[1].FK3Type);
            File.Delete(sFile);
        }
    }
}
