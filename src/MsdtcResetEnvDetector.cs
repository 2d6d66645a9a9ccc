/*
 * Resets the MSDTC service through a sequence of commands and marks the service for automatic
 * start. Check reports the item as not passing without inspecting anything, so it is always
 * offered for repair. Repair runs the msdtc commands, sets the service Start value in the
 * registry, and raises the shared ConfigVar.m_RepairNeedRestart flag.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// MSTDC重置环境修复类
    /// </summary>
    public class MsdtcResetEnvDetector : AbstractEnvDetector
    {
        public override  void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "COM_Env";
           
        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
           
            WorkResult rs = new WorkResult();
            try
            {
                // Nothing is examined here. IsSuccessful false with WorkStatus true means the
                // check completed and the item needs repair on every run.
                rs.IsSuccessful = false;
                rs.WorkStatus = true;
             }
            catch (Exception ex)
            {
                LogHelper.Error("MsdtcResetEnvDetector->Check", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查MSTDC重置发生错误:" + ex;

            }
            return rs;     
            
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {
                // The commands run in this order: uninstall, install, reset the log, then start
                // the service. RunCmd results are not read, so success here means only that no
                // exception was thrown.
                WindowsHelper.RunCmd("msdtc -uninstall");
                WindowsHelper.RunCmd("msdtc -install");
                WindowsHelper.RunCmd("msdtc -resetlog");
                WindowsHelper.RunCmd("net start msdtc");
                // The key is opened writable. If it does not exist, OpenSubKey returns null and
                // the Start value is left unchanged.
                Microsoft.Win32.RegistryKey regObj = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSDTC", true);
                if (regObj != null)
                {
                    // In the Windows service registry, a Start value of 2 means automatic start.
                    regObj.SetValue("Start", 2);
                    regObj.Close();
                }
                rs.IsSuccessful = true;
                rs.WorkStatus = true;
                rs.Message.Add("MSTDC重置成功！");
                // This shared flag is set only on this success path. An exception in any earlier
                // step leaves it as it was.
                ConfigVar.m_RepairNeedRestart = true;
                
            }

            catch (Exception ex)
            {
                LogHelper.Error("MsdtcResetEnvDetector->Repair:", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "修复MSTDC重置发生错误:" + ex;
            }
            return rs;
        }
    }
}
