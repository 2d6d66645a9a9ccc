/*
 * Describes one resource item: the installer to run and the registry value that shows it is
 * already applied, all set in setDefaultVal after the base defaults.
 */
namespace K3CloudAssistant.Common
{
    public class SQL2014SP2_x64ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "SQL Server 2014 SP2_x64";
            this.sImg = "SQL";
            this.sFilePath = @"SQL2014SP2_x64\SQLServer2014SP2-x64.exe";
            // REGVALUE selects detection by the registry value at the root, sub key and key below,
            // checked against sRegCheckValue.
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL12.MSSQLSERVER\Setup";
            this.sRegCheckKey = "PatchLevel";
            this.sRegCheckValue = "12.2.5000.0";
            // These are SQL Server setup switches for an unattended patch of all instances with
            // the license terms accepted.
            this.sRunVerb = "/quiet /IAcceptSQLServerLicenseTerms /Action=Patch /AllInstances";
        }
    }
}
