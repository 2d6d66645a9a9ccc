/*
 * Applies the same logic as the other port checks to TCP port 80. The port probe gives the first
 * verdict. When CheckFirewallState returns false and no enabled rule for port 80 is found, the
 * check fails with an extra message. Repair mode stays Manual and Repair returns null.
 */
using System;
using System.Collections.Generic;

using WindowsFirewallHelper;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 端口环境80修复类
    /// </summary>
    public class Port80EnvDetector : AbstractEnvDetector
    {

        public override  void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "Firewall";
            m_repairMode = EnuEnvRepairMode.Manual;
            //手工修复时的描述
            sManualDesc = "TCP80端口未开放或者已占用，请手动修复！";
            
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            
            WorkResult rs = new WorkResult();
            try
            {
                rs.IsSuccessful = PerfService.CheckPortUse(80);
                rs.Message.Add(rs.IsSuccessful ? "TCP80端口已开启！" : "TCP80端口未开启!");

                // When CheckFirewallState returns true, no rule lookup happens and only the port
                // probe counts.
                if (!CFirewallHelper.CheckFirewallState())
                {
                    if (!CFirewallHelper.CheckPortRuleEnable(80))
                    {
                        rs.IsSuccessful = false;
                        rs.Message.Add("TCP80端口防火墙已拦截！");
                    }
                }
                rs.WorkStatus = true;
                m_repairMode = EnuEnvRepairMode.Manual;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Port80EnvDetector->Check", ex);
                // Messages added before the exception are removed, so the result carries only
                // ErrorMessage.
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查TCP80端口端口发生错误:" + ex;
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
