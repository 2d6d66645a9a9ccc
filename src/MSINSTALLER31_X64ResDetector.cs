/*
 * Uses the same NameEx and installer path as MSINSTALLER31ResDetector but checks by registry
 * instead of by file. It compares the InstallerLocation value under the Installer key with a fixed
 * system32 path string.
 */
namespace K3CloudAssistant.Common
{
    public class MSINSTALLER31_X64ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Microsoft Windows Installer 3.1";
            this.sFilePath = @"MSINSTALLER\31\WindowsInstaller31.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            this.sRegCheckRoot = @"HKEY_LOCAL_MACHINE";
            this.sRegCheckSub = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\";
            this.sRegCheckKey = @"InstallerLocation";
            this.sRegCheckValue = @"C:\Windows\system32\";
        }
    }
}
