/*
 * Registry detector that reads the "FullInstallVer" value under an HKEY_LOCAL_MACHINE subkey with
 * no expected value. It installs sFilePath from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    public class MDAC28ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "MDAC2.8";
            this.sFilePath = @"MDAC28\MDAC_TYP.EXE";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\DataAccess";
            this.sRegCheckKey = "FullInstallVer";
            this.sRegCheckValue = null;
        }
    }
}
