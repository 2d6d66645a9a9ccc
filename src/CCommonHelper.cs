/*
 * Resource-check helpers. CheckFileExist turns a placeholder root and a relative path into a file
 * path, then tests whether the file exists and, when a minimum is given, checks the file version.
 * GetWinVersionStr shortens the registry product name to Windows plus its version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 资源检测的公共方法：文件及版本检测、操作系统名称
    /// </summary>
    public class CCommonHelper
    {
        /// <summary>
        /// 检测文件是否存在，给出版本时文件版本不得低于该版本
        /// </summary>
        /// <param name="NameEx">检测项名称</param>
        /// <param name="sFileCheckPath">路径根，%PROGRAMFILE% 或 %SYSTEMDIR%</param>
        /// <param name="sFileCheckValue">根下的相对路径</param>
        /// <param name="sFileVersion">最低版本，可为空</param>
        public static WorkResult CheckFileExist(string NameEx, string sFileCheckPath, string sFileCheckValue, string sFileVersion)
        {
            WorkResult wr = new WorkResult();
            try
            {
                // ProgramFiles(x86) is defined only on 64-bit Windows, so the 32-bit Program Files
                // folder is used there and ProgramFiles on 32-bit Windows; a root with neither
                // placeholder is used unchanged.
                string sRoot = sFileCheckPath
                    .Replace("%PROGRAMFILE%", Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles"))
                    .Replace("%SYSTEMDIR%", Environment.SystemDirectory);
                string sFile = Path.Combine(sRoot, sFileCheckValue);
                wr.IsSuccessful = File.Exists(sFile);
                if (wr.IsSuccessful && !string.IsNullOrEmpty(sFileVersion))
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(sFile);
                    wr.IsSuccessful = new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart) >= new Version(sFileVersion);
                }
                wr.Message.Add(NameEx + (wr.IsSuccessful ? "已存在该组件，无需安装" : "不存在该组件或版本过低，需重新安装"));
                wr.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.Message.Clear();
                wr.Message.Add(ResManager.LoadKDString(NameEx + "查找文件发生错误", "013001050918", SubSystemType.Tools));
                // Only the exception message is kept here, without the stack trace; the log
                // receives the full exception.
                wr.ErrorMessage = ex.Message;
                LogHelper.Error("CCommonHelper->CheckFileExist: ", ex);
            }
            return wr;
        }

        /// <summary>
        /// 操作系统名称，如 "Windows 7"、"Windows Server 2008 R2"
        /// </summary>
        public static string GetWinVersionStr()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // A missing key or value yields an empty name, which the pattern cannot match, so the
            // result is empty.
            string sProductName = key == null ? "" : key.GetValue("ProductName", "").ToString();
            // "Windows Server 2008 R2 Enterprise" gives "Windows Server 2008 R2" and "Windows 8.1
            // Pro" gives "Windows 8.1"; a name the pattern misses is returned whole.
            Match m = Regex.Match(sProductName, @"Windows (Server \d{4}( R2)?|XP|Vista|\d+(\.\d)?)");
            return m.Success ? m.Value : sProductName;
        }
    }
}
