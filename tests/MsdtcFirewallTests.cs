/*
 * Runs three database-server detectors against state each test arranges first. That state is the
 * MSDTC security registry values and the Windows firewall rules, reached through FirewallManager.
 * Each test makes Check fail, then repairs or changes the rule, and checks again. Rules.Clear
 * removes every rule on the machine, so these tests replace the firewall's whole rule set.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using WindowsFirewallHelper;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class MsdtcFirewallTests
    {
        /// <summary>
        /// Only the DBServer role is passed to each detector.
        /// </summary>
        private static readonly List<EnvDetectorClass> s_local = new List<EnvDetectorClass> { EnvDetectorClass.DBServer };

        [Fact]
        public void MsdtcEnvDetectorRepairsDefaultSettings()
        {
            // With throwOnMissingSubKey set to false, the delete runs even when the key is already
            // gone. With no values left, the check must report network DTC access as not ticked.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\MSDTC\Security", false);
            MsdtcEnvDetector tDetector = new MsdtcEnvDetector();

            WorkResult tBefore = tDetector.Check(s_local);
            Assert.True(tBefore.WorkStatus);
            Assert.False(tBefore.IsSuccessful);
            Assert.Contains("网络DTC访问未勾选", tBefore.Message);

            Assert.True(tDetector.Repair(s_local).IsSuccessful);
            // Registry.GetValue falls back to 0 when the value is missing, so reading 1 shows that
            // Repair wrote NetworkDtcAccess.
            Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSDTC\Security", "NetworkDtcAccess", 0));
            Assert.True(tDetector.Check(s_local).IsSuccessful);
        }

        [Fact]
        public void MsdtcPortEnvDetectorOpensTheDynamicPorts()
        {
            FirewallManager.Instance.Rules.Clear();
            // A single unrelated TCP 7000 rule leaves the rule set non-empty but without the ports
            // this detector needs. After Repair, ports 6000 and 6500 must both pass
            // CheckPortRuleEnable.
            FirewallManager.Instance.Rules.Add(FirewallManager.Instance.CreatePortRule(FirewallProfiles.Private, "other", FirewallAction.Allow, 7000, FirewallProtocol.TCP));
            MsdtcPortEnvDetector tDetector = new MsdtcPortEnvDetector();

            WorkResult tBefore = tDetector.Check(s_local);
            Assert.True(tBefore.WorkStatus);
            Assert.False(tBefore.IsSuccessful);

            WorkResult tRepair = tDetector.Repair(s_local);
            Assert.True(tRepair.WorkStatus);
            Assert.True(tRepair.IsSuccessful);
            Assert.True(CFirewallHelper.CheckPortRuleEnable(6000));
            Assert.True(CFirewallHelper.CheckPortRuleEnable(6500));
            Assert.True(tDetector.Check(s_local).IsSuccessful);
        }
    
        [Fact]
        public void Port5159EnvDetectorNeedsAnEnabledRuleWhileTheFirewallIsOn()
        {
            FirewallManager.Instance.GetProfile().Enable = true;
            FirewallManager.Instance.Rules.Clear();
            // The profile is on, a rule for 5159 exists but is disabled, and a listener holds the
            // port, so the check must report the port as blocked by the firewall.
            FirewallRule tRule = FirewallManager.Instance.CreatePortRule(FirewallProfiles.Private, "5159", FirewallAction.Allow, 5159, FirewallProtocol.TCP);
            tRule.IsEnable = false;
            FirewallManager.Instance.Rules.Add(tRule);
            TcpListener tListener = new TcpListener(IPAddress.Loopback, 5159);
            tListener.Start();
            try
            {
                Port5159EnvDetector tDetector = new Port5159EnvDetector();
                WorkResult tBlocked = tDetector.Check(s_local);
                Assert.True(tBlocked.WorkStatus);
                Assert.False(tBlocked.IsSuccessful);
                Assert.Contains("TCP5159端口防火墙已拦截！", tBlocked.Message);

                // Enabling the same rule object is enough for the next Check to pass, without
                // calling Repair.
                tRule.IsEnable = true;
                Assert.True(tDetector.Check(s_local).IsSuccessful);
            }
            finally
            {
                // Stops the listener even if an assertion throws, which frees port 5159.
                tListener.Stop();
            }
        }
    }
}
