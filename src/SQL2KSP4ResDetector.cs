/*
 * Resource item for SQL Server 2000 SP4, detected through the CSDVersion registry value; it sets
 * no sRunVerb, so the base default stays.
 */
namespace K3CloudAssistant.Common
{
    public class SQL2KSP4ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "SQL Server 2000 SP4";
            this.sImg = "SQL";
            this.sFilePath = @"SQL2KSP4\setup.bat";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\MSSQLServer\MSSQLServer\CurrentVersion";
            this.sRegCheckKey = "CSDVersion";
            this.sRegCheckValue = "8.00.2039";
        }
    }
}
