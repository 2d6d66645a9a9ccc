/*
 * Detector that checks the Install value under the v4 Full setup key against "1". SpecialInstall
 * enables server features through two DISM runs instead of running sFilePath.
 */
using System;

namespace K3CloudAssistant.Common
{
    public class NETFramework40_ServerResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = ".NET 4.0";
            this.sImg = "_NET_Framework";
            this.sFilePath = @"DOTNETFX40\dotnetfx40_Server.cmd";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            this.sRegCheckKey = @"Install";
            this.sRegCheckValue = "1";
            this.sRunVerb = null;
            InstallType = EnuResInstallType.SPECIAL;
        }

        /// <summary>
        /// Enables the framework feature first and then the server core and GUI feature set, both
        /// with /All and /NoRestart. If either call throws, messages are cleared, both flags are
        /// set false and the exception text goes to ErrorMessage, so the failure is returned, not
        /// thrown.
        /// </summary>
        public override WorkResult SpecialInstall()
        {
            var result = new WorkResult();
            try
            {
                CSetupHelpr.RunProgram("dism", "/NoRestart /quiet /Online /Enable-Feature /FeatureName:AS-NET-Framework /All");
                CSetupHelpr.RunProgram("dism", "/NoRestart /quiet /Online /Enable-Feature /All /FeatureName:servercore-fullserver /featurename:server-gui-shell /featurename:server-gui-mgmt");
                result.WorkStatus = true;
            }
            catch (Exception e)
            {
                result.Message.Clear();
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.ErrorMessage = e.ToString();
                LogHelper.Error("NETFramework40ResDetector->SpecialInstall", e);
            }
            return result;
        }
    }
}
