/*
 * Detector that checks the Install value under the v3.5 setup key against "1" and installs through
 * SpecialInstall. SpecialInstall enables the NetFx3 Windows feature with DISM, with arguments
 * chosen from the Windows version string. AbstractResDetector.Setup then reruns Check to confirm
 * that the registry value appeared.
 */
using System;

namespace K3CloudAssistant.Common
{
    public class NETFramework35_ServerResDetector:AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = ".NET 3.5";
            this.sImg = "_NET_Framework";
            this.sFilePath = @"DOTNETFX35\dotnetfx35_Server.cmd";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5\";
            this.sRegCheckKey = @"Install";
            this.sRegCheckValue = "1";
            InstallType = EnuResInstallType.SPECIAL;
        }

        /// <summary>
        /// Only "Windows Server 2008 R2" omits /All; every other version string, including the two
        /// named cases, passes /All, which also enables parent features. Both flags become true
        /// once RunProgram returns. An exception is logged and rethrown, so callers get the
        /// exception rather than a failed result.
        /// </summary>
        public override WorkResult SpecialInstall()
        {
            var result = new WorkResult();
            try
            {
                switch (CCommonHelper.GetWinVersionStr())
                {
                    case "Windows Server 2008 R2":
                        CSetupHelpr.RunProgram("dism", "/NoRestart /quiet /Online /Enable-Feature /FeatureName:NetFx3");
                        break;
                    case "Windows Server 2012 R2":
                    case "Windows 10":
                        CSetupHelpr.RunProgram("dism", "/NoRestart /quiet /Online /Enable-Feature /FeatureName:NetFx3 /All");
                        break;
                    default:
                        CSetupHelpr.RunProgram("dism", "/NoRestart /quiet /Online /Enable-Feature /FeatureName:NetFx3 /All");
                        break;
                }
                result.IsSuccessful = true;
                result.WorkStatus = true;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
                result.IsSuccessful = false;
                result.WorkStatus = false;
                throw;
            }
            return result;
        }
    }
}
