/*
 * Detector whose check needs two files and whose install can fetch its setup package when the
 * configured resources are not usable. SpecialCheck tests two DLLs under %PROGRAMFILE% with
 * CCommonHelper.CheckFileExist and succeeds only if both pass. SpecialInstall picks an installer
 * path, downloading and unzipping an archive into AssistConst.sResPath if needed. It runs the
 * installer with "/silent" and then verifies by calling Check.
 */
using System;
using System.IO;

namespace K3CloudAssistant.Common
{
    class VBAResDetector : AbstractResDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.NameEx = "VBA";
            this.sImg = "VBA";
            this.sFilePath = @"VBA\setup.exe";
            DetectType = EnuResDetectType.SPECIAL;
            RepairMode = EnuResRepairMode.Auto;
            this.sFileCheckPath = @"%PROGRAMFILE%";
            this.sFileCheckValue = @"Common Files\Microsoft Shared\VBA\VBA6\VBE6.DLL";
            this.sFileVersion = null;
            this.sRunVerb = @"/silent";
            InstallType = EnuResInstallType.SPECIAL;
        }

        /// <summary>
        /// Checks the second DLL by reassigning sFileCheckPath, sFileCheckValue and sFileVersion
        /// before the second CheckFileExist call.
        /// </summary>
        public override WorkResult SpecialCheck()
        {
            WorkResult result = new WorkResult();
            result = CCommonHelper.CheckFileExist(this.NameEx,
                        this.sFileCheckPath, this.sFileCheckValue, this.sFileVersion);
            WorkResult result1 = new WorkResult();
            this.sFileCheckPath = @"%PROGRAMFILE%";
            this.sFileCheckValue = @"Common Files\Microsoft Shared\VBA\VBA6\APC62.dll";
            this.sFileVersion = null;
            result1 = CCommonHelper.CheckFileExist(this.NameEx,
                        this.sFileCheckPath, this.sFileCheckValue, this.sFileVersion);
            WorkResult result2 = new WorkResult();
            // Success needs both flags true on both results. Otherwise the first file's result is
            // returned if it failed, else the second's, so the caller sees the first failing
            // check.
            if (result.WorkStatus && result.IsSuccessful && result1.WorkStatus && result1.IsSuccessful)
            {
                result2.IsSuccessful = true;
                result2.WorkStatus = true;
                result2.Message.Add(NameEx+"已存在该组件，无需安装");
                return result2;
            }
            else
            {
                if (result.IsSuccessful && result.WorkStatus)
                {
                    return result1;
                }
                return result;
            }
        }

        public override WorkResult SpecialInstall()
        {
            var result = new WorkResult();
            try
            {
                // The preferred path is under the configured resource root and language folder, as
                // in AbstractResDetector.Setup. When CCheckHelper.CheckK3Res rejects
                // ConfigVar.m_ResPath, the path becomes AssistConst.sResPath\VBA\setup.exe.
                string installFullPath = ConfigVar.m_ResPath + @"\" + CSetupHelpr.GetSysLanguageFolder() + @"\" + sFilePath;
                if (!CCheckHelper.CheckK3Res(ConfigVar.m_ResPath))
                {
                    installFullPath = AssistConst.sResPath + @"\" + sFilePath;
                    if (!File.Exists(installFullPath))
                    {
                        var weburl = @"http://resources.example/K3Service/WISE_RES/VBA.zip";
                        Int32 t = 0;
                        // The archive is downloaded only when no VBA.zip is already in
                        // AssistConst.sResPath. It is then extracted into that folder, which must
                        // produce VBA\setup.exe for the install below to find it.
                        if (!File.Exists(AssistConst.sResPath + @"\VBA.zip"))
                        {
                            CDownloadHelper.DowLoadFileO(weburl, AssistConst.sResPath + @"\VBA.zip", ref t, 0);
                        }
                        CZipHelper.unZipFile(AssistConst.sResPath + @"\VBA.zip", AssistConst.sResPath + @"\");
                    }
                }

                result = CSetupHelpr.InstallSource(installFullPath, sRunVerb);

                // Same verification as AbstractResDetector.Setup: a failed recheck clears the
                // messages and marks the result unsuccessful with a check-failed line.
                if (result.IsSuccessful && result.WorkStatus)
                {
                    WorkResult checkresult = Check();
                    if (!checkresult.IsSuccessful || !checkresult.WorkStatus)
                    {
                        result.IsSuccessful = false;
                        result.Message.Clear();
                        result.Message.Add(this.NameEx + "安装完检测不通过！");
                        result.ErrorMessage = "安装失败！";
                    }
                }

                result.WorkStatus = true;
            }
            catch (Exception e)
            {
                // Any exception in the try block, including download or unzip errors, becomes a
                // failed result with the exception text as ErrorMessage.
                result.Message.Clear();
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.ErrorMessage = e.ToString();
                LogHelper.Error("VBAResDetector->SpecialInstall", e);
            }
            return result;
        }
    }
}
