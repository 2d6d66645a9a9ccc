/*
 * Tests IsapiCgiEnvDetector against an applicationHost.config written into the base directory and
 * an IIS version string set in the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class IsapiCgiTests
    {
        [Fact]
        public void IsapiCgiEnvDetectorAllowsTheRestrictedDlls()
        {
            string sFile = AppDomain.CurrentDomain.BaseDirectory + "applicationHost.config";
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "VersionString", "Version 7.5");
            // The file has two isapiCgiRestriction entries, both with allowed="false"; the
            // detector reads them by their description.
            File.WriteAllText(sFile,
                "<configuration><system.webServer><security><isapiCgiRestriction>" +
                "<add path=\"C:\\Windows\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_isapi.dll\" allowed=\"false\" description=\"ASP.NET v4.0.30319\" />" +
                "<add path=\"C:\\Windows\\system32\\inetsrv\\asp.dll\" allowed=\"false\" description=\"Active Server Pages\" />" +
                "</isapiCgiRestriction></security></system.webServer></configuration>");
            try
            {
                IsapiCgiEnvDetector tDetector = new IsapiCgiEnvDetector();
                List<EnvDetectorClass> tWeb = new List<EnvDetectorClass> { EnvDetectorClass.WEBServer };

                WorkResult tBefore = tDetector.Check(tWeb);
                Assert.True(tBefore.WorkStatus);
                Assert.False(tBefore.IsSuccessful);
                // Check returns WorkStatus true and IsSuccessful false, with one message per
                // blocked entry in document order: its description followed by 未启用.
                Assert.Equal(new[] { "ASP.NET v4.0.30319未启用", "Active Server Pages未启用" }, tBefore.Message);

                Assert.True(tDetector.Repair(tWeb).IsSuccessful);
                // Repair must set allowed="true" on every add element in the file, and a later
                // Check then passes.
                Assert.All(XDocument.Load(sFile).Descendants("add"), x => Assert.Equal("true", (string)x.Attribute("allowed")));
                Assert.True(tDetector.Check(tWeb).IsSuccessful);
            }
            finally
            {
                // The finally block deletes the file even when an assertion throws, so the next
                // run starts clean.
                File.Delete(sFile);
            }
        }
    }
}
