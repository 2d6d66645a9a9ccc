/*
 * File-version detector that looks for MSI.dll under the %SYSTEMDIR% placeholder and compares it
 * with version string "3.1". It installs from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    class MSINSTALLER31ResDetector: AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "Microsoft Windows Installer 3.1";
            this.sFilePath = @"MSINSTALLER\31\WindowsInstaller31.exe";
            this.DetectType = EnuResDetectType.FILEVER;
            this.RepairMode = EnuResRepairMode.Auto;
            this.sFileCheckPath = @"%SYSTEMDIR%";
            this.sFileCheckValue = @"MSI.dll";
            this.sFileVersion = @"3.1";
        }
    }
}
