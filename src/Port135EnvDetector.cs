/*
 * Decides whether TCP port 135 is usable by combining PerfService.CheckPortUse with the firewall
 * rule state from CFirewallHelper. The port probe sets IsSuccessful first. A missing enabled rule
 * can then only turn it to false, never back to true. Repair mode stays Manual and Repair returns
 * null.
 */
using System;
using System.Collections.Generic;

using WindowsFirewallHelper;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 端口环境135修复类
    /// </summary>
    public class Port135EnvDetector : AbstractEnvDetector
    {
        public override  void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "Firewall";
            m_repairMode = EnuEnvRepairMode.Manual;
            //手工修复时的描述
            sManualDesc = "TCP135端口未开放或者已占用，请手动修复！";
            
        }

         public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            
            WorkResult rs = new WorkResult();
            try
            {
                // The verdict comes straight from the port probe. The firewall step below can only
                // change a true value to false.
                rs.IsSuccessful = PerfService.CheckPortUse(135);
                rs.Message.Add(rs.IsSuccessful ? "TCP135端口已开启！" : "TCP135端口未开启!");
                LogHelper.Debug(rs.IsSuccessful ? "TCP135端口已开启！" : "TCP135端口未开启!");
                // The rule is looked up only when CheckFirewallState returns false. When it
                // returns true, the lookup is skipped and the result rests on the port probe
                // alone.
                if (!CFirewallHelper.CheckFirewallState())
                {
                    if (!CFirewallHelper.CheckPortRuleEnable(135))
                    {
                        LogHelper.Debug("TCP135端口防火墙已拦截！");
                        rs.IsSuccessful = false;
                        rs.Message.Add("TCP135端口防火墙已拦截！");
                    }
                }
                else
                {
                    LogHelper.Debug("TCP135端口防火墙已关闭！");
                }

                rs.WorkStatus = true;
                // Check sets the mode back to Manual on both the normal path and the exception
                // path, so no run of Check leaves this detector in another mode.
                m_repairMode = EnuEnvRepairMode.Manual;

            }
            catch (Exception ex)
            {
                LogHelper.Error("Port135EnvDetector->Check", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查TCP135端口端口发生错误:" + ex;
                //手工修复,不允许修复
                m_repairMode = EnuEnvRepairMode.Manual;
            }
            return rs;  
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            return null;
        }
    }
}
