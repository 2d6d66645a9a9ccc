/*
 * Registry detector that passes a fixed HKEY_LOCAL_MACHINE subkey with no value name or expected
 * value. It installs the executable at sFilePath from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    public class JAVAVMResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Microsoft Java VM";
            this.sFilePath = @"JAVAVM\msjavx86.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\Java VM";
            this.sRegCheckKey = null;
            this.sRegCheckValue = null;
        }
    }
}
