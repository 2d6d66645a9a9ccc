/*
 * Tests how CCheckHelper finds an installed product from the registry and the file system, checks
 * installation media folders, reads the media version and validates addresses. Which registry
 * layout is read depends on PROCESSOR_ARCHITECTURE, so the registry tests run inside WithLayout,
 * which sets that variable, then restores it and deletes the product keys from both layouts. The
 * media tests build their folders under the test output directory with FreshDir.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using K3CloudAssistant.Common;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class CheckHelperTests
    {
        private static readonly string sBase = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs the body with the OS bitness the code reads, and removes the product keys afterwards.
        /// </summary>
        private static void WithLayout(string sArch, Action body)
        {
            // The old value is kept so the finally block can restore it; if it was null, setting
            // null removes the variable again.
            string sOld = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", sArch);
            try
            {
                body();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", sOld);
                // Passing false makes the delete do nothing when a key is absent, so cleanup works
                // whichever layout the body wrote to.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\KINGDEE", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\KINGDEE", false);
            }
        }

        /// <summary>
        /// An empty folder of the test; the output folder is kept between runs.
        /// </summary>
        private static string FreshDir(string sName)
        {
            // This only deletes the folder and does not create it; the tests then call
            // Directory.CreateDirectory on subfolders, which also makes the missing parents.
            string sDir = Path.Combine(sBase, sName);
            if (Directory.Exists(sDir))
            {
                Directory.Delete(sDir, true);
            }
            return sDir;
        }

        private static void SetPath(string sKey, string sPath)
        {
            // CreateSubKey opens the key when it already exists, so calling this twice for one key
            // just overwrites Path.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sKey))
            {
                key.SetValue("Path", sPath);
            }
        }

        [Fact]
        public void ProductIsReadFromThe32BitKeysWithRolesInOrder()
        {
            // A null architecture clears the variable, which the code under test reads as a 32-bit
            // system.
            WithLayout(null, () =>
            {
                string sProduct = sBase + @"K3Product32\";
                SetPath(@"SOFTWARE\KINGDEE\KDCLIENT", sProduct);
                // Without the product key nothing counts as installed.
                Assert.Equal("", CCheckHelper.GetInstallK3Type());
                Assert.False(CCheckHelper.CheckK3Exist());

                // The product key, its Version value, the middleware key and KDSYSTEM\PKDAc.dll
                // are added together; the role string below fixes the order Client, AppServer,
                // DBServer, joined by '+'.
                SetPath(@"SOFTWARE\KINGDEE\KDPRODUCT", sProduct);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\KINGDEE\KDPRODUCT").SetValue("Version", "14.3");
                SetPath(@"SOFTWARE\KINGDEE\KDMIDDLEWARE", sProduct);
                Directory.CreateDirectory(sProduct + "KDSYSTEM");
                File.WriteAllText(sProduct + @"KDSYSTEM\PKDAc.dll", "");

                Assert.Equal("Client+AppServer+DBServer", CCheckHelper.GetInstallK3Type());
                Assert.Equal(sProduct, CCheckHelper.GetK3Path());
                string sVersion;
                // The out overload also returns the Version value written above.
                Assert.True(CCheckHelper.CheckK3Exist(out sVersion));
                Assert.Equal("14.3", sVersion);
            });
        }

        [Fact]
        public void ProductIsReadFromWow6432NodeOnA64BitSystem()
        {
            // AMD64 selects the 64-bit layout, where the product keys live under Wow6432Node.
            WithLayout("AMD64", () =>
            {
                string sProduct = sBase + @"K3Product64\";
                // Keys in the 32-bit layout are not looked at on a 64-bit system.
                SetPath(@"SOFTWARE\KINGDEE\KDPRODUCT", sProduct);
                Assert.False(CCheckHelper.CheckK3Exist());

                SetPath(@"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", sProduct);
                SetPath(@"SOFTWARE\Wow6432Node\KINGDEE\KDSERVER", sProduct);
                // With only the server key present the role is WEBServer alone, and the path comes
                // from the product key.
                Assert.Equal("WEBServer", CCheckHelper.GetInstallK3Type());
                Assert.Equal(sProduct, CCheckHelper.GetK3Path());
                Assert.True(CCheckHelper.CheckK3Exist());
            });
        }

        [Fact]
        public void MediaFoldersAreCheckedForTheirKeyFiles()
        {
            string sDvd = FreshDir("dvd");
            Directory.CreateDirectory(Path.Combine(sDvd, "KDPRODUCT"));
            File.WriteAllText(Path.Combine(sDvd, "KDPRODUCT", "setup.exe"), "");
            // setup.exe alone is not enough; the media count only once Data1.cab is there too.
            Assert.False(CCheckHelper.CheckK3DVD(sDvd));
            File.WriteAllText(Path.Combine(sDvd, "KDPRODUCT", "Data1.cab"), "");
            Assert.True(CCheckHelper.CheckK3DVD(sDvd));

            string sRes = FreshDir("res");
            Directory.CreateDirectory(Path.Combine(sRes, "OS_CHS", "DOTNETFX35"));
            File.WriteAllText(Path.Combine(sRes, "OS_CHS", "DOTNETFX35", "dotnetfx35.exe"), "");
            // In the same way, the resource folder needs both the .NET 3.5 installer and the VBA
            // setup before it counts.
            Assert.False(CCheckHelper.CheckK3Res(sRes));
            Directory.CreateDirectory(Path.Combine(sRes, "OS_CHS", "VBA"));
            File.WriteAllText(Path.Combine(sRes, "OS_CHS", "VBA", "setup.exe"), "");
            Assert.True(CCheckHelper.CheckK3Res(sRes));
        }

        [Fact]
        public void DvdVersionComesFromTheSetupProductVersion()
        {
            string sDvd = FreshDir("dvd15");
            Directory.CreateDirectory(Path.Combine(sDvd, "KDPRODUCT"));
            // Unreadable media fall back to 14.3.
            Assert.Equal("5", CCheckHelper.GetDvdk3Version(sDvd));

            CompilerParameters cp = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(sDvd, "KDPRODUCT", "setup.exe") };
            CompilerResults cr = new CSharpCodeProvider().CompileAssemblyFromSource(cp,
                "[assembly: System.Reflection.AssemblyInformationalVersion(\"15.0.0.1\")] class Setup { static void Main() { } }");
            // A failed compile would leave no setup.exe, so this guards the assertion that
            // follows.
            Assert.False(cr.Errors.HasErrors);
            Assert.Equal("6", CCheckHelper.GetDvdk3Version(sDvd));
        }

        [Fact]
        public void AddressesAreValidated()
        {
            // An octet that is not a number is rejected; a path that starts with two backslashes
            // counts as UNC, while a bare folder name does not.
            Assert.True(CCheckHelper.CheckIpFormat("192.168.1.10"));
            Assert.False(CCheckHelper.CheckIpFormat("192.168.1.x"));
            Assert.True(CCheckHelper.CheckIsUnc(@"\\server\share\dvd"));
            Assert.False(CCheckHelper.CheckIsUnc("dvd"));
        }
    }
}
