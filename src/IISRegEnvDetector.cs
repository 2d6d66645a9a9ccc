/*
 * Handles ASP.NET registration with IIS as a detector. Check performs no inspection and returns
 * WorkStatus true with IsSuccessful false on every call. Repair runs aspnet_regiis -i for .NET 2.0
 * and 4.0 in the framework folder matching the OS bitness, the same commands as
 * IISEnableEnvDetector.RegIIS, and reports success unless a call throws.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class IISRegEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "IISConfig";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();
            try
            {
                // The result is fixed rather than measured, so this item always reads as needing
                // repair.
                ret.IsSuccessful = false;
                ret.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("IISRegEnvDetector->Check", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = "检查.NET注册IIS发生错误:" + ex;
            }

            return ret;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();
            try
            {
                // Reduces the system directory to its drive root, for example
                // "C:\Windows\System32" becomes "C:\", then appends "WINDOWS\" to reach the
                // framework folders.
                int winLength = Environment.SystemDirectory.Length;
                string vol = Environment.SystemDirectory.Remove(3, winLength - 3);


                // Framework64 is used only when the OS reports 64 bits; otherwise the 32-bit
                // Framework folders are used.
                if(WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
                {
                    WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework64\v2.0.50727\aspnet_regiis -i");
                    WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis -i");
                }
                else
                {
                    WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework\v2.0.50727\aspnet_regiis -i");
                    WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework\v4.0.30319\aspnet_regiis -i");
                }
                // Success is reported whenever no exception was thrown; the output of the commands
                // is not inspected.
                ret.IsSuccessful = true;
                ret.WorkStatus = true;
                ret.Message.Add(".NET注册IIS成功！");
            }
            catch (Exception ex)
            {
                LogHelper.Error("IISRegEnvDetector->Repair:", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = ".NET注册IIS发生错误:" + ex;
            }

            return ret;
        }
    }
}
