/*
 * Checks whether Windows Firewall has an enabled rule for any port from 6000 to 6500, which the
 * messages call the MSDTC dynamic ports, and on repair covers each of those ports. Check reads the
 * rules through FirewallManager. Repair first asks CFirewallHelper to enable an existing rule for
 * each port and creates a new TCP allow rule only when that returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsFirewallHelper;

namespace K3CloudAssistant.Common
{
    public class MsdtcPortEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "AppPool";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                List<int> range = new List<int>();
                // 6000 through 6500 inclusive gives 501 ports.
                for (int i = 6000; i <= 6500; i++)
                {
                    range.Add(i);
                }
                // Each enabled rule's LocalPorts is converted to a single integer; a value that is
                // not one number, such as a range or a list, makes Convert.ToInt32 throw, and the
                // check ends in the catch with an error instead of a result.
                IEnumerable<int> rangeExcept = FirewallManager.Instance.Rules.ToArray().Where(r => r.IsEnable).
                    Select(rule => Convert.ToInt32(rule.LocalPorts)).ToList().
                    Intersect(range);

                // One matching port is enough to pass; for example, a single enabled rule on 6100
                // passes even if the other 500 ports have no rule.
                workResult.IsSuccessful = rangeExcept.Any();
                workResult.Message.Add(workResult.IsSuccessful ? "MTDTC动态端口已开启！" : "MSDTC动态端口未开启!");
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("MsdtcPortEnvDetector->Check", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查MSDTC动态端口发生错误:" + ex.ToString();
            }
            return workResult;

        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                for (int i = 6000; i <= 6500; i++)
                {
                    if (!CFirewallHelper.SetPortRuleEnable(i))
                    {
                        // The rule is created on the current profile type and named after its
                        // port; for example, port 6000 becomes "K3Assist - msdtc6000".
                        var rule = FirewallManager.Instance.CreatePortRule(
                        FirewallManager.Instance.GetProfile().Type,
                        "K3Assist - msdtc" + Convert.ToString(i),
                        FirewallAction.Allow,
                        Convert.ToUInt16(i),
                        FirewallProtocol.TCP);
                        FirewallManager.Instance.Rules.Add(rule);
                    }
                }
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("MsdtcPortEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复MSDTC动态端口发生错误:" + ex.ToString();
            }
            return workResult;
        }
    }
}
