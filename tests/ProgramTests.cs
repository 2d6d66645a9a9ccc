/*
 * Tests RunProgram and InstallSource with /bin/sh running a script that sleeps half a second and
 * then writes a marker file. If the marker exists as soon as the call returns, the call waited for
 * the process to exit. A path that does not exist must leave both WorkStatus and IsSuccessful
 * false.
 */
using System;
using System.ComponentModel;
using System.IO;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class ProgramTests
    {
        private static string MarkerScript(string sMarker)
        {
            // The old marker is deleted first, so a file left from an earlier run cannot satisfy
            // the assertion.
            File.Delete(sMarker);
            return "-c \"sleep 0.5; echo done > " + sMarker + "\"";
        }

        [Fact]
        public void RunProgramAwaitsTheExitAndReportsAMissingProgram()
        {
            string sMarker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runprogram.done");
            WorkResult tResult = CSetupHelpr.RunProgram("/bin/sh", MarkerScript(sMarker));
            Assert.True(tResult.WorkStatus && tResult.IsSuccessful);
            Assert.True(File.Exists(sMarker));

            tResult = CSetupHelpr.RunProgram("/no/such/setup.exe", "");
            Assert.False(tResult.WorkStatus || tResult.IsSuccessful);
            Assert.NotEmpty(tResult.ErrorMessage);
        }

        [Fact]
        public void InstallSourceAwaitsTheExitAndReportsAMissingProgram()
        {
            string sMarker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installsource.done");
            WorkResult tResult = CSetupHelpr.InstallSource("/bin/sh", MarkerScript(sMarker));
            Assert.True(tResult.WorkStatus && tResult.IsSuccessful);
            Assert.True(File.Exists(sMarker));

            tResult = CSetupHelpr.InstallSource("/no/such/setup.exe", null);
            Assert.False(tResult.WorkStatus || tResult.IsSuccessful);
            // For a missing program, InstallSource puts a fixed error text first in Message, while
            // RunProgram's check above only asks for a non-empty ErrorMessage.
            Assert.Equal("安装程序发生错误", tResult.Message[0]);
        }

        [Fact]
        public void ExecutCommandNeedsTheWindowsCommandInterpreter()
        {
            // ExecutCommand must throw Win32Exception here instead of returning a result.
            Assert.Throws<Win32Exception>(() => ExecutCmd.ExecutCommand("ver"));
        }
    }
}
