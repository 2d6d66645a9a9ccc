/*
 * Registry detector that passes a fixed HKEY_LOCAL_MACHINE subkey with no value name or expected
 * value. The installer at sFilePath comes from the resource folder through the base RESOURCE
 * install type.
 */
namespace K3CloudAssistant.Common
{
    class FlashResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Flash10.0";
            this.sFilePath = @"flash_player\flash_player.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Macromedia\FlashPlayer\SafeVersions";
            this.sRegCheckKey = null;
            this.sRegCheckValue = null;
        }
    }
}
