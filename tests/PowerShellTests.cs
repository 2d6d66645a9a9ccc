/*
 * RunPowerShell runs a list of script lines, and its out overload hands back the output lines. An
 * unknown command still gives WorkStatus true, but IsSuccessful is false and ErrorMessage names
 * the command.
 */
using System.Collections.Generic;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class PowerShellTests
    {
        [Fact]
        public void RunPowerShellGivesTheScriptOutput()
        {
            List<string> lOutput;
            WorkResult tResult = CSetupHelpr.RunPowerShell(new List<string> { "echo hello" }, out lOutput);

            Assert.True(tResult.WorkStatus);
            Assert.True(tResult.IsSuccessful);
            Assert.Contains("hello", lOutput[0]);
        }

        [Fact]
        public void RunPowerShellReportsAFailingScript()
        {
            WorkResult tResult = CSetupHelpr.RunPowerShell(new List<string> { "no-such-command-k3" });

            Assert.True(tResult.WorkStatus);
            Assert.False(tResult.IsSuccessful);
            Assert.Contains("no-such-command-k3", tResult.ErrorMessage);
        }
    }
}
