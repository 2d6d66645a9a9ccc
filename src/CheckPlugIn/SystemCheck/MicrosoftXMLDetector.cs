/*
 * Looks for an MSXML library of major version 6 or above in the target's system32 folder. The
 * Windows folder comes from the windir environment variable locally, or from the SystemRoot
 * registry value for a remote target. DLL names matching msxml*.dll are parsed for a leading
 * version number, and the first one at 6 or higher passes the check. When none qualifies, the
 * check fails with Manual repair, and Repair returns null.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// 微软XML组件
    /// </summary>
    public class MicrosoftXMLDetector : AbstractDetector
    {
        /// <summary>
        /// 微软XML组件
        /// </summary>
        /// <param name="deteClass"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();

            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }

            try
            {
                string winDir = "";

                if (dc == DetectorClass.Local)
                {
                    winDir = Environment.GetEnvironmentVariable("windir");
                }
                else
                {
                    // For a remote target, the Windows folder is read from SystemRoot in that
                    // machine's registry.
                    winDir = RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "SystemRoot", RegistryValueKind.String, dc).ToString();
                }

                // Upper-casing only changes the path's case. Windows file paths are
                // case-insensitive, so the lookup below still matches.
                winDir = winDir.ToUpper();
                string sys32Path = string.Format("{0}\\system32\\", winDir);

                //1、判断硬盘中是否存在msxml6*.dll
                string[] files = Directory.GetFiles(sys32Path, "msxml*.dll");
                bool exists = false;
                string validFilePath = "";
                foreach (string f in files)
                {
                    string[] fparts = f.Split('\\');
                    // "msxml" is removed from the file name to leave the version part. msxml6.dll
                    // leaves "6.dll" and msxml3.dll leaves "3.dll". msxml.dll leaves ".dll", whose
                    // length of 4 fails the test below and skips it.
                    string flastFileName = fparts[fparts.Length - 1].Replace("msxml", "");

                    //file  name required with 6.0 or above，because required msxml6.10.31.dll however msxml.dll
                    if (flastFileName.Length > 4)
                    {
                        int parsedFileNameVersion;
                        // The text before the first dot must parse as an integer. "6" passes at 6
                        // or more, "3" fails, and a prefix such as "6r" fails TryParse.
                        if (int.TryParse(flastFileName.Split('.')[0], out parsedFileNameVersion) && parsedFileNameVersion>=6)
                        {
                            exists = true;
                            validFilePath = f;
                            // Only the first qualifying file is reported.
                            break;
                        }
                    }
                }
                //2、处理结果
                if (exists)
                {
                    m_repairMode = enu_RepairMode.None;
                    result.IsSuccessful = true;
                    result.Message.Add(string.Format("已经安装{0}，客户端打印可正常执行。", validFilePath));
                }
                else
                {
                    m_repairMode = enu_RepairMode.Manual;
                    result.IsSuccessful = false;
                    result.Message.Add("未安装Microsoft XML6或以上版本，客户端打印不能正常执行。");
                }
                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.WorkStatus = false;
                result.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
                result.Message.Add("是否安装Microsoft XML6或以上版本补丁检测失败");
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 修正
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
