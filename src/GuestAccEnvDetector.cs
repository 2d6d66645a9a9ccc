/*
 * Reports whether the local guest account is active by running a net user query, and activates it
 * on repair. Each method builds a fresh WorkResult, where WorkStatus says the step ran without an
 * exception and IsSuccessful gives the outcome.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;


namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 检查guest账号是否开启
    /// </summary>	
    public class GuestAccEnvDetector : AbstractEnvDetector
    {
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            try
            {
                LogHelper.Debug("进入来宾检测！");
                // findstr keeps only the output line that contains the localized active label, so
                // the result holds that line or nothing.
                string sql = "net user guest | findstr /C:\"启用\"";
                var result = WindowsHelper.RunCmd(sql);
                // Any "No" in the filtered output counts as inactive; empty output falls through
                // to the enabled branch.
                if (result.Contains("No"))
                {
                    res.IsSuccessful = false;
                    res.Message.Add("来宾账号未开启！");
                }
                else
                {
                    res.Message.Add("来宾账户已开启！");
                    res.IsSuccessful = true;
                }
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("GuestAccDetector->Check", ex);
                res.Message.Clear();
                res.IsSuccessful = false;
                res.WorkStatus = false;
                res.ErrorMessage = "检查来宾账号开启发生错误:" + ex;
            }
            return res;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            try
            {
                string sql = "net user guest /active:yes";
                // The command output is not inspected, so success is reported whenever RunCmd
                // returns without throwing.
                WindowsHelper.RunCmd(sql);
                res.IsSuccessful = true;
                res.WorkStatus = true;
                res.Message.Add("来宾账户开启成功！");
            }
            catch (Exception ex)
            {
                LogHelper.Error("GuestAccDetector->Repair:", ex);
                res.Message.Clear();
                res.IsSuccessful = false;
                res.WorkStatus = false;
                res.ErrorMessage = "修复来宾账号开启发生错误:" + ex;
            }
            return res;
        }
    }
}
