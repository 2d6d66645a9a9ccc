/*
 * Registry detector that, unlike the others, checks under HKEY_CLASSES_ROOT, passing a class
 * subkey with no value name or expected value. It installs sFilePath from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    public class LodopResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Lodop";
            this.sFilePath = @"Lodop\install_lodop32.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_CLASSES_ROOT";
            this.sRegCheckSub = @"Lodop.LodopX\Clsid";
            this.sRegCheckKey = null;
            this.sRegCheckValue = null;
        }
    }
}
