using System;
using System.IO;
using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class ResDetectorTests
    {
        [Fact]
        public void RegValueDetectorPassesOnlyOnTheExpectedValue()
        {
            try
            {
                ELITEIV_x64ResDetector detector = new ELITEIV_x64ResDetector();
                Assert.False(detector.Check().IsSuccessful);

                // Written under the detector's own key name: Mono's registry keeps the values of
                // "SenseLock\" and "SenseLock" apart, Windows does not.
                Registry.LocalMachine.CreateSubKey(detector.sRegCheckSub).SetValue("Driver", "2300000");
                WorkResult result = detector.Check();
                Assert.True(result.WorkStatus);
                Assert.False(result.IsSuccessful);

                Registry.LocalMachine.CreateSubKey(detector.sRegCheckSub).SetValue("Driver", "2400001");
                Assert.True(detector.Check().IsSuccessful);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\SenseLock", false);
            }
        }

        [Fact]
        public void FileVerDetectorNeedsTheFileAtLeastAtItsVersion()
        {
            // %PROGRAMFILE% is where 32-bit programs go: Program Files (x86), here a folder of the test.
            string sOld = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string sRoot = AppDomain.CurrentDomain.BaseDirectory + "ProgramFiles";
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", sRoot);
            string sDir = Path.Combine(sRoot, "Microsoft Office", "Office12");
            string sFile = Path.Combine(sDir, "STSLIST.DLL");
            Directory.CreateDirectory(sDir);
            try
            {
                AccessDataBaseEngineResDetector detector = new AccessDataBaseEngineResDetector();
                Assert.False(detector.Check().IsSuccessful);

                // xunit.core is 2.x, below the 12.0.4518.1014 asked for.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "xunit.core.dll", sFile, true);
                WorkResult result = detector.Check();
                Assert.True(result.WorkStatus);
                Assert.False(result.IsSuccessful);

                // Newtonsoft.Json is 13.x.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Newtonsoft.Json.dll", sFile, true);
                Assert.True(detector.Check().IsSuccessful);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", sOld);
                File.Delete(sFile);
            }
        }
    }
}
