/*
 * Tests CSetupHelpr against the WISE 14.3 template, whose product GUID is sGuid14_3. InstallDVD
 * takes the version, role and install path from ConfigVar and writes the answer file before
 * launching setup, so the file can be checked even though the launch fails. GetUninstallK3Version
 * returns that GUID once a key with its name exists under Uninstall, and an empty string before
 * that.
 */
using System;
using System.IO;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class SetupHelprTests
    {
        private const string sGuid14_3 = "{AB5CE46F-E16E-4BFC-933D-C30164F869F9}";

        [Fact]
        public void InstallDvdWritesTheAnswerFileFromTheVersionTemplate()
        {
            ConfigVar.m_K3Version = Convert.ToInt32(EnumK3Version.WISE_14_3).ToString();
            ConfigVar.m_K3SetupType = "Client";
            ConfigVar.m_K3SteupPath = @"D:\Program Files\ERP\";
            ConfigVar.m_IssPath = AppDomain.CurrentDomain.BaseDirectory + "setup.iss";
            // The file is deleted first, so the assertions read only this run's output.
            File.Delete(ConfigVar.m_IssPath);

            // The installer cannot run here; the answer file is written before it starts.
            Assert.False(CSetupHelpr.InstallDVD(AppDomain.CurrentDomain.BaseDirectory + "no-setup.exe", ConfigVar.m_IssPath));

            string sIss = File.ReadAllText(ConfigVar.m_IssPath);
            Assert.Contains("[" + sGuid14_3 + "-DlgOrder]", sIss);
            Assert.Contains(@"szDir=D:\Program Files\ERP\", sIss);
            Assert.Contains("szName=K3 Cloud Assistant User", sIss);
            Assert.Contains("Result=Client", sIss);
            // Checks that no double-bracket marker from the template is left in the written file.
            Assert.DoesNotContain("[[", sIss);
        }

        [Fact]
        public void InstalledGuidIsTheTemplateGuidFoundUnderUninstall()
        {
            string sKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + sGuid14_3;
            Assert.Equal("", CSetupHelpr.GetUninstallK3Version());
            Registry.LocalMachine.CreateSubKey(sKey).Close();
            try
            {
                Assert.Equal(sGuid14_3, CSetupHelpr.GetUninstallK3Version());
            }
            finally
            {
                // No throw flag is needed here, because the key was created just above.
                Registry.LocalMachine.DeleteSubKeyTree(sKey);
            }
        }
    }
}
