/*
 * File-version detector: it looks for a DLL under the %PROGRAMFILE% placeholder path and compares
 * it with a version string. InstallType stays at the base RESOURCE default, so Setup runs
 * sFilePath from the resource folder.
 */
namespace K3CloudAssistant.Common
{
    class AccessDataBaseEngineResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "AccessDataBaseEngine";
            this.sFilePath = @"ace\AccessDatabaseEngine.exe";
            this.DetectType = EnuResDetectType.FILEVER;
            this.RepairMode = EnuResRepairMode.Auto;
            this.sFileCheckPath = @"%PROGRAMFILE%";
            this.sFileCheckValue = @"Microsoft Office\Office12\STSLIST.DLL";
            this.sFileVersion = @"12.0.4518.1014";
        }
    }
}
