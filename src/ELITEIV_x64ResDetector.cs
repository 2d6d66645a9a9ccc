/*
 * Registry detector that compares the "Driver" value under an HKEY_LOCAL_MACHINE subkey with a
 * fixed expected string. InstWiz3ResDetector reads the same key and value name but passes no
 * expected value.
 */
namespace K3CloudAssistant.Common
{
    public class ELITEIV_x64ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "EliteIV Drivers_x64";
            this.sFilePath = "EliteIV v2.40.0.1\\ELITEIV_DRIVERS_64\\InstWiz3.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\SenseLock\";
            this.sRegCheckKey = "Driver";
            this.sRegCheckValue = "2400001";
        }
    }
}
