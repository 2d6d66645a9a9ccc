/*
 * Registry detector whose RepairMode is Manual, with sManualDesc holding the instruction text for
 * that mode. Check passes an HKEY_LOCAL_MACHINE uninstall subkey to
 * RegistryHelper.CompRegistryValue with a null value name and a null expected value.
 */
namespace K3CloudAssistant.Common
{
    public class Check360ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Check360";
            this.sFilePath = @"Check360\Check360.cmd";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Manual;
            this.sManualDesc = "360安全卫士会拦截安装，请手动退出后再继续！";
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\360安全卫士\notexist";
            this.sRegCheckKey = null;
            this.sRegCheckValue = null;
        }
    }
}
