/*
 * Registry detector that reads the same subkey and "Driver" value name as ELITEIV_x64ResDetector
 * but with a null expected value. It installs sFilePath from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    public class InstWiz3ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "InstWiz3";
            this.sFilePath = @"InstWiz3\InstWiz3.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\SenseLock\";
            this.sRegCheckKey = "Driver";
            this.sRegCheckValue = null;
        }
    }
}
