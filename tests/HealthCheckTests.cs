/*
 * Builds health-check detectors the way the program does: it finds a class name and an assembly
 * name in the rows of LoadCheckXML and creates the type through reflection. Each detector test
 * first sets a registry value the detector objects to. It then runs Check, Repair and Check again.
 * One test also requires the list to name exactly the AbstractDetector subclasses of the library.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    /// <summary>
    /// Health-check plug-ins created as a caller does, from the rows of XML\CheckList.xml.
    /// </summary>
    public class HealthCheckTests
    {
        /// <summary>
        /// Every check in these tests targets only the local machine.
        /// </summary>
        private static readonly List<DetectorClass> s_lLocal = new List<DetectorClass> { DetectorClass.Local };

        private static IDetector Create(string sClass)
        {
            // Single throws unless exactly one row's FClassName ends with "." plus the short name,
            // so a duplicate or missing entry fails the test. Type.GetType with throwOnError true
            // raises if the assembly-qualified name cannot be resolved.
            DataRow tRow = XMLHelper.LoadCheckXML().Rows.Cast<DataRow>().Single(r => r["FClassName"].ToString().EndsWith("." + sClass));
            return (IDetector)Activator.CreateInstance(Type.GetType(tRow["FClassName"] + ", " + tRow["FComName"], true));
        }

        [Fact]
        public void ListNamesEveryPlugInOfTheLibrary()
        {
            List<Type> lListed = XMLHelper.LoadCheckXML().Rows.Cast<DataRow>()
                .Select(r => Type.GetType(r["FClassName"] + ", " + r["FComName"], true)).ToList();
            // Both sides are sorted by full name, so the row order is free, but a missing, extra
            // or repeated entry breaks the equality.
            Assert.Equal(typeof(IDetector).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(AbstractDetector))).OrderBy(t => t.FullName),
                lListed.OrderBy(t => t.FullName));
        }

        [Fact]
        public void SystemCheckIeSettingsAreRepaired()
        {
            string sZone = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
            using (RegistryKey tKey = Registry.CurrentUser.CreateSubKey(sZone))
                tKey.SetValue("1400", "3");
            IDetector tDetector = Create("IESetingDetector");
            Assert.False(tDetector.Check(s_lLocal, "").IsSuccessful);
            Assert.Equal(enu_RepairMode.Auto, tDetector.RepairMode);
            Assert.True(tDetector.Repair("").IsSuccessful);
            Assert.True(tDetector.Check(s_lLocal, "").IsSuccessful);
            Assert.Equal("0", Registry.CurrentUser.OpenSubKey(sZone).GetValue("1400"));
        }

        [Fact]
        public void IisCheckTrustedSiteIsAdded()
        {
            ConfigInfo.MachineName = "k3web";
            // Only makes sure the Domains key exists; no entry for k3web is written, so the first
            // check must report it as not trusted.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains").Close();
            IDetector tDetector = Create("TrustDomainDetector");
            Assert.Contains("[k3web]不是本机的可信站点。", tDetector.Check(s_lLocal, "").Message);
            Assert.Equal(enu_RepairMode.Auto, tDetector.RepairMode);
            Assert.True(tDetector.Repair("").WorkStatus);
            Assert.Contains("[k3web]是本机的可信站点。", tDetector.Check(s_lLocal, "").Message);
            // RepairMode turns from Auto to None once the site is trusted, so it follows the
            // result of the latest Check.
            Assert.Equal(enu_RepairMode.None, tDetector.RepairMode);
        }

        [Fact]
        public void AccessCheckDcomIsEnabled()
        {
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Ole"))
                tKey.SetValue("EnableDCOM", "N");
            IDetector tDetector = Create("EnabledDCOMDetector");
            Assert.False(tDetector.Check(s_lLocal, "").IsSuccessful);
            Assert.True(tDetector.Repair("").IsSuccessful);
            Assert.True(tDetector.Check(s_lLocal, "").IsSuccessful);
        }
    }
}
