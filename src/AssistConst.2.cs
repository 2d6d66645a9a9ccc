/*
 * Sets up two resource detectors, one for .NET Framework 3.5 and one for 4.0, which detect the
 * framework through a registry value and install it through a special routine. setDefaultVal fills
 * the base-class fields that the base Check reads. SpecialInstall looks for the installer under
 * the language-specific resource folder and otherwise falls back to a local resource folder,
 * downloading and unzipping an archive there when needed. It then runs the installer silently and
 * calls Check again to confirm the install. Exceptions are caught, logged and returned inside a
 * WorkResult instead of being thrown.
 */
using System;
using System.IO;

namespace K3CloudAssistant.Common
{
    public class NETFramework35ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            // Base defaults are applied first so that the assignments below override them.
            base.setDefaultVal();
            NameEx = ".NET 3.5";
            sImg = "_NET_Framework";
            sFilePath = @"DOTNETFX35\dotnetfx35.exe";
            // REGVALUE detection passes when the Install value under the NDP key given below
            // equals 1.
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            sRegCheckRoot = "HKEY_LOCAL_MACHINE";
            sRegCheckSub = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5\";
            sRegCheckKey = "Install";
            sRegCheckValue = "1";
            // These are the installer arguments, which run it quietly and suppress any restart.
            sRunVerb = "/q /norestart";
            // SPECIAL routes installation to SpecialInstall rather than a generic install path.
            InstallType = EnuResInstallType.SPECIAL;
        }

        public override WorkResult SpecialInstall()
        {
            WorkResult wkResult = new WorkResult();
            try
            {
                // The primary location is the resource path, then the OS language folder, then
                // sFilePath.
                string runPath = ConfigVar.m_ResPath + @"\" + CSetupHelpr.GetSysLanguageFolder() + @"\" + sFilePath;

                // When CheckK3Res rejects the resource path, the installer is taken from
                // AssistConst.sResPath instead. The archive is downloaded and extracted only if
                // that executable is missing.
                if (!CCheckHelper.CheckK3Res(ConfigVar.m_ResPath))
                {
                    runPath = AssistConst.sResPath + @"\DOTNETFX35\dotnetfx35.exe";
                    if (!File.Exists(runPath))
                    {
                        if (!Directory.Exists(AssistConst.sResPath))
                        {
                            Directory.CreateDirectory(AssistConst.sResPath);
                        }
                        String url = "http://res-server.example/K3Service/WISE_RES/DOTNETFX35.zip";
                        int iF_Encrypt = 0;
                        CDownloadHelper.DowLoadFileO(url, AssistConst.sResPath + @"\DOTNETFX35.zip", ref iF_Encrypt, 0);
                        CZipHelper.unZipFile(AssistConst.sResPath + @"\DOTNETFX35.zip", AssistConst.sResPath + @"\");
                    }
                }
                // The installer's own result replaces the empty WorkResult created above.
                wkResult = CSetupHelpr.InstallSource(runPath, sRunVerb);
                if (wkResult.IsSuccessful && wkResult.WorkStatus)
                {
                    //安装完检查
                    WorkResult wkResult_Check = this.Check();
                    // A successful install still counts as failed when Check no longer finds the
                    // registry value, and the messages are replaced by a single post-install
                    // failure note.
                    if (!wkResult_Check.IsSuccessful || !wkResult_Check.WorkStatus)
                    {
                        wkResult.IsSuccessful = false;
                        wkResult.Message.Clear();
                        wkResult.Message.Add(this.NameEx + "安装完检测不通过！");
                        wkResult.ErrorMessage = "安装失败！";
                    }
                }
                // WorkStatus ends up true on every path that does not throw, so callers must read
                // IsSuccessful to learn whether the install worked.
                wkResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // On an exception both flags are false, and the full exception text becomes the
                // error message.
                wkResult.Message.Clear();
                wkResult.IsSuccessful = false;
                wkResult.WorkStatus = false;
                wkResult.ErrorMessage = ex.ToString();
                LogHelper.Error("NETFramework35ResDetector->SpecialInstall", ex);
            }
            return wkResult;
        }
    }

    public class NETFramework40ResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            NameEx = ".Net 4.0";
            sImg = "_NET_Framework";
            sFilePath = @"DOTNETFX40\dotnetfx40.exe";
            DetectType = EnuResDetectType.REGVALUE;
            RepairMode = EnuResRepairMode.Auto;
            sRegCheckRoot = "HKEY_LOCAL_MACHINE";
            sRegCheckSub = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            sRegCheckKey = "Install";
            sRegCheckValue = "1";
            sRunVerb = "/q /norestart";
            InstallType = EnuResInstallType.SPECIAL;
        }

        public override WorkResult SpecialInstall()
        {
            WorkResult wkResult = new WorkResult();
            try
            {
                string runPath = ConfigVar.m_ResPath + @"\" + CSetupHelpr.GetSysLanguageFolder() + @"\" + sFilePath;
                // Unlike the 3.5 detector, the fallback here depends on the installer file being
                // absent, not on CheckK3Res.
                if (!File.Exists(runPath))
                {
                    runPath = AssistConst.sResPath + @"\" + sFilePath;
                    if (!File.Exists(runPath))
                    {
                        String url = "http://res-server.example/K3Service/WISE_RES/DOTNETFX40.zip";
                        int iF_Encrypt = 0;
                        // An archive already in the folder is reused rather than downloaded again,
                        // but extraction runs either way.
                        if (!File.Exists(AssistConst.sResPath + @"\DOTNETFX40.zip"))
                        {
                            CDownloadHelper.DowLoadFileO(url, AssistConst.sResPath + @"\DOTNETFX40.zip", ref iF_Encrypt, 0);
                        }
                        CZipHelper.unZipFile(AssistConst.sResPath + @"\DOTNETFX40.zip", AssistConst.sResPath + @"\");
                    }
                }

                wkResult = CSetupHelpr.InstallSource(runPath, sRunVerb);
                if (wkResult.IsSuccessful && wkResult.WorkStatus)
                {
                    //安装完检查
                    WorkResult wkResult_Check = this.Check();
                    if (!wkResult_Check.IsSuccessful || !wkResult_Check.WorkStatus)
                    {
                        wkResult.IsSuccessful = false;
                        wkResult.Message.Clear();
                        wkResult.Message.Add(this.NameEx + "安装完检测不通过！");
                        wkResult.ErrorMessage = "安装失败！";
                    }
                }
                wkResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wkResult.Message.Clear();
                wkResult.IsSuccessful = false;
                wkResult.WorkStatus = false;
                wkResult.ErrorMessage = ex.ToString();
                LogHelper.Error("NETFramework40ResDetector->SpecialInstall", ex);
            }
            return wkResult;
        }
    }
}
