/*
 * Automates unattended installation and setup of a desktop product on Windows. It launches
 * installer programs and waits on a static exit flag that an Exited handler sets, and it runs
 * PowerShell scripts in a private runspace. Before silent setup runs it writes response (.iss)
 * files from templates, then drives configuration dialogs by polling for windows by class and
 * caption and filling fields or clicking buttons through WindowsHelper. Waits are bounded by a
 * one-hour limit counted in static elapsed-time fields, not read from a clock. The DVD path
 * records the IDs of running setup processes first, so WaitInstallEnd tracks only setup processes
 * started afterwards.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace K3CloudAssistant.Common
{
    public partial class CSetupHelpr
    {

        /* 安装过程中的超时时间,单位毫秒 */
        private static int _elapsedTime = 0;
        // 生成配置工具获取标题时的超时时长
        private static int _elapsedTime4Web = 0;
        // 应用程序配置界面的超时时长
        private static int _elapsedTime4App = 0;
        // 组件配置界面超时时间
        private static int _elapsedTime4Comp = 0;
        // 超时时间
        private const int iLimitTime = 1 * 60 * 60 * 1000;

        /// <summary>
        /// Only Exep_Exited sets this flag, and each launch method resets it. Because it is static,
        /// one process exit ends every wait that polls it, so waiting launches must not overlap or
        /// they would see each other's exit.
        /// </summary>
        private static bool _eventHandled = false;
        private static bool _psHandled = false;
        /// <summary>
        /// 运行安装程序
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sVerb"></param>
        /// <returns></returns>
        public static WorkResult InstallSource(string sPath, string sVerb)
        {
            // Reset the shared wait state before launching; a true left over from an earlier
            // process would end the wait loop below at once.
            _elapsedTime = 0;
            _eventHandled = false;
            WorkResult wrRst = new WorkResult();
            try
            {
                Process p = new Process();
                // Without EnableRaisingEvents the Exited event never fires, and the loop below
                // would run until the one-hour limit.
                p.EnableRaisingEvents = true;
                p.StartInfo.FileName = sPath;
                // With UseShellExecute false the file is started directly as a program, so sPath
                // must name an executable, not a document.
                p.StartInfo.UseShellExecute = false;
                // A null sVerb leaves Arguments empty; any other string, even an empty one,
                // becomes the command line as given.
                if (sVerb != null)
                    p.StartInfo.Arguments = sVerb;

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // The handler only sets _eventHandled; the loop below polls that flag to find out
                // when the process has ended.
                p.Exited += new EventHandler(Exep_Exited);
                // Start throws when the file cannot be launched, for example a missing path; the
                // catch turns that into a failed WorkResult.
                p.Start();
            }
            catch (Exception ex)
            {
                // On a launch failure both flags are false, and callers such as InstallDVD combine
                // them into a false return.
                wrRst.IsSuccessful = false;
                wrRst.WorkStatus = false;
                wrRst.Message.Add(ResManager.LoadKDString("安装程序发生错误", "013001050918", SubSystemType.Tools));
                wrRst.ErrorMessage = ex.Message;
                LogHelper.Error("CSetupHelper->InstallSource: ", ex);
                return wrRst;
            }
            // Poll every 100 ms. _elapsedTime counts sleeps, not wall time, so the limit of
            // 3,600,000 ms is passed after 36,001 steps, about an hour plus scheduling delay.
            while (!_eventHandled)
            {
                _elapsedTime += 100;
                if (_elapsedTime > iLimitTime)
                    break;

                Thread.Sleep(100);
            }
            // The process exit code is never read; only a failure to launch produces an
            // unsuccessful result.
            wrRst.IsSuccessful = true;
            wrRst.WorkStatus = true;
            wrRst.Message.Add("安装程序运行完成！");
            return wrRst;
        }

        /// <summary>
        /// 运行PowerShell
        /// </summary>
        /// <param name="lScript"></param>
        /// <returns></returns>
        public static WorkResult RunPowerShell(List<string> lScript)
        {
            // 返回值
            WorkResult rtnResult = new WorkResult();

            // 创建 Runspace。Runspace 是一次 PowerShell 调用的环境。
            Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());

            // 打开 Runspace。
            runspace.Open();
            LogHelper.Debug("进入powerShell");
            // The runspace is created and opened before the try, so a failure there reaches the
            // caller as an exception instead of a failed WorkResult.
            try
            {
                // 创建 PowerShell 实例。这是一次 PowerShell  调用。
                var powershell = PowerShell.Create();

                // 将 PowerShell 实例的 Runspace 设置为上面创建的 Runspace。
                powershell.Runspace = runspace;

                // 脚本
                foreach (string sScript in lScript)
                {
                    // Each entry is added as a further command of the same pipeline, and the
                    // single Invoke below runs them all in list order.
                    powershell.AddScript(sScript);
                    LogHelper.Info(sScript);
                }
                // The returned objects are ignored. Success depends only on whether records
                // reached the error stream; a terminating error throws into the catch instead.
                var r = powershell.Invoke();
                if (powershell.Streams.Error.Count > 0)
                {//运行失败
                    rtnResult.IsSuccessful = false;
                    rtnResult.ErrorMessage = powershell.Streams.Error.ToString();
                    // Only the first error record's text is logged, even when several errors were
                    // written.
                    LogHelper.Debug("运行PowerShell返回错误" + powershell.Streams.Error[0].ToString());
                }
                else
                {//运行成功
                    rtnResult.IsSuccessful = true;
                    LogHelper.Debug("执行完成");
                }
                // WorkStatus true means the pipeline ran without throwing, separately from
                // IsSuccessful; only the catch sets it false.
                rtnResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                rtnResult.Message.Clear();
                rtnResult.WorkStatus = false;
                rtnResult.IsSuccessful = false;
                rtnResult.ErrorMessage = ex.Message;
                LogHelper.Error("CSetupHelper->RunPowerShell:", ex);
            }
            // The catch swallows exceptions, so Close and Dispose run after both outcomes.
            runspace.Close();
            runspace.Dispose();
            return rtnResult;
        }

        /// <summary>
        /// 运行PowerShell
        /// </summary>
        /// <param name="lScript"></param>
        /// <returns></returns>
        public static WorkResult RunPowerShell(List<string> lScript, out List<string> sOutput)
        {
            // 返回值
            WorkResult rtnResult = new WorkResult();
            // 创建 Runspace。Runspace 是一次 PowerShell 调用的环境。
            Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());

            // 打开 Runspace。
            runspace.Open();
            LogHelper.Debug("进入powerShell");
            try
            {
                // Same flow as the overload above, but the output is collected as text for the
                // caller.
                var powershell = PowerShell.Create();

                // 将 PowerShell 实例的 Runspace 设置为上面创建的 Runspace。
                powershell.Runspace = runspace;

                // 脚本
                foreach (string sScript in lScript)
                {
                    powershell.AddScript(sScript);
                    LogHelper.Info(sScript);
                }
                // Out-String is appended as the final pipeline command, so the script output comes
                // back as formatted strings rather than objects.
                var r = powershell.AddCommand("Out-String").Invoke<string>();
                sOutput = r.ToList();
                LogHelper.Info("返回字符串数组个数" + sOutput.Count);
                // If the result list is empty, indexing [0] throws; the catch then sets sOutput to
                // null and reports failure even though the scripts ran.
                LogHelper.Info("返回字符串第一个：" + sOutput[0]);
                if (powershell.Streams.Error.Count > 0)
                {//运行失败
                    rtnResult.IsSuccessful = false;
                    rtnResult.ErrorMessage = powershell.Streams.Error.ToString();
                    LogHelper.Debug("运行PowerShell返回错误" + powershell.Streams.Error[0].ToString());
                }
                else
                {//运行成功
                    rtnResult.IsSuccessful = true;
                    LogHelper.Debug("执行完成");
                }
                rtnResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // An out parameter must be assigned on every path, so the failure path sets it to
                // null; callers must check for null before using it.
                sOutput = null;
                rtnResult.Message.Clear();
                rtnResult.WorkStatus = false;
                rtnResult.IsSuccessful = false;
                rtnResult.ErrorMessage = ex.Message;
                LogHelper.Error("CSetupHelper->RunPowerShell:", ex);
            }
            runspace.Close();
            runspace.Dispose();
            return rtnResult;
        }

        /// <summary>
        /// 运行安装程序，此安装设置最有效安装超时时间 60分钟
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sDesc"></param>
        /// <param name="bShow">是否显示控制台</param>
        /// <returns></returns>
        public static WorkResult RunProgram(string sPath, string sDesc, bool bShow = false)
        {
            // Reset shared wait state; as in InstallSource, a stale true would end the wait at
            // once.
            _elapsedTime = 0;
            _eventHandled = false;
            WorkResult wrRst = new WorkResult();
            try
            {
                // The object initializer sets members on the Process's own StartInfo instance
                // instead of replacing it.
                Process p = new Process()
                {
                    StartInfo =
                    {
                        FileName = sPath,
                        Arguments = sDesc,
                        UseShellExecute = false
                    },
                    EnableRaisingEvents = true
                };

                // When bShow is false the window is hidden and CreateNoWindow suppresses a console
                // window for console programs; when true both keep their defaults.
                if (!bShow)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }

                // The handler sets the static flag that the loop below polls.
                p.Exited += new EventHandler(Exep_Exited);
                p.Start();
            }
            catch (Exception ex)
            {
                wrRst.IsSuccessful = false;
                wrRst.WorkStatus = false;
                wrRst.Message.Add(ResManager.LoadKDString("安装程序发生错误", "013001050918", SubSystemType.Tools));
                wrRst.ErrorMessage = ex.Message;
                LogHelper.Error("CSetupHelper->RunProgram: ", ex);
                return wrRst;
            }
            // Same 100 ms polling as InstallSource. After 36,001 steps the timeout is logged and
            // the loop exits, and the method still returns success below.
            while (!_eventHandled)
            {
                _elapsedTime += 100;
                if (_elapsedTime > iLimitTime)
                {
                    LogHelper.Error("安装程序超时！");
                    break;
                }

                Thread.Sleep(100);
            }
            wrRst.IsSuccessful = true;
            wrRst.WorkStatus = true;
            wrRst.Message.Add("安装程序运行完成！");
            return wrRst;
        }

        /// <summary>
        /// 运行光盘安装程序
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sDesc"></param>
        /// <param name="bShow"></param>
        /// <returns></returns>
        public static WorkResult RunProgramDVD(string sPath, string sDesc, bool bShow = false)
        {
            _elapsedTime = 0;
            _eventHandled = false;
            WorkResult wrRst = new WorkResult();
            try
            {
                Process p = new Process()
                {
                    StartInfo =
                    {
                        FileName = sPath,
                        Arguments = sDesc,
                        UseShellExecute = false
                    },
                    EnableRaisingEvents = true
                };

                if (!bShow)
                {
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                }

                // No Exited handler is attached here; completion is detected by WaitInstallEnd
                // from the process list, not from this process's own exit.
                p.Start();
            }
            catch (Exception ex)
            {
                wrRst.IsSuccessful = false;
                wrRst.WorkStatus = false;
                wrRst.Message.Add(ResManager.LoadKDString("安装程序发生错误", "013001050918", SubSystemType.Tools));
                wrRst.ErrorMessage = ex.Message;
                LogHelper.Error("CSetupHelper->RunProgram: ", ex);
                return wrRst;
            }
            // WaitInstallEnd has no time limit and relies on _existPid. GetExistSetupPid must run
            // first, or setup processes already running are counted as this install.
            WaitInstallEnd();//等待安装完成
            wrRst.IsSuccessful = true;
            wrRst.WorkStatus = true;
            wrRst.Message.Add("安装程序运行完成！");
            return wrRst;
        }

        /// <summary>
        /// 无需等待运行程序
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sDesc"></param>
        /// <param name="bShow"></param>
        public static Process RunProgramWithoutWait(string sPath, string sDesc, bool bShow = false)
        {
            // Resetting the static flag here also affects any other wait that is polling it at the
            // same moment.
            _elapsedTime = 0;
            _eventHandled = false;
            try
            {
                Process p = new Process()
                {
                    StartInfo =
                    {
                        FileName = sPath,
                        Arguments = sDesc,
                        UseShellExecute = false
                    },
                    EnableRaisingEvents = true
                };

                if (!bShow)
                {
                    // Unlike RunProgram, only WindowStyle is set; CreateNoWindow stays false even
                    // when bShow is false.
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // The process's exit still sets the shared flag even though this method returns at
                // once.
                p.Exited += new EventHandler(Exep_Exited);
                p.Start();
                // The caller owns the returned Process; SetAdminPrivilege kills it, while
                // AutoComponetConfig only checks it for null.
                return p;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->RunProgram: ", ex);
                // Null marks a launch failure; callers test for it rather than catch an exception.
                return null;
            }
        }

        /// <summary>
        /// 光盘安装
        /// </summary>
        /// <param name="sExePath"></param>
        /// <param name="sIssPath"></param>
        /// <returns></returns>
        public static bool InstallDVD(string sExePath, string sIssPath)
        {
            try
            {
                // InitIssFile writes its output to ConfigVar.m_IssPath, not to sIssPath, so
                // callers are expected to pass that same path. Its errors are only logged, so
                // setup still runs if the write fails.
                InitIssFile();
                WorkResult sRet = new WorkResult();
                // m_K3Version holds the enum's numeric value as a string. The member is therefore
                // converted to int and then to string; a member with value 7 would be compared
                // with "7".
                if (ConfigVar.m_K3Version == Convert.ToInt32(EnumK3Version.WISE_15_0).ToString())
                {
                    // For this version, the IDs of setup processes already running are recorded
                    // first, because the wait inside RunProgramDVD ignores those IDs.
                    GetExistSetupPid();
                    // The installer gets silent-mode switches and the response-file path after
                    // /f1; the path is quoted so spaces in it survive.
                    sRet = RunProgramDVD(sExePath, "/s /z\"kdsa\" /f1\"" + sIssPath + "\"");
                }
                else
                {
                    sRet = RunProgram(sExePath, "/s /z\"kdsa\" /f1\"" + sIssPath + "\"");
                }
                LogHelper.Debug("ISS文件为：" + sIssPath);

                // Success needs both flags. Exceptions are logged and rethrown, unlike most
                // helpers in this class, which return false.
                return sRet.WorkStatus && sRet.IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->InstallDVD: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs when a subscribed process exits, on a thread-pool thread because no synchronizing
        /// object is set. It only sets the flag that the polling loops read.
        /// </summary>
        private static void Exep_Exited(object sender, EventArgs e)
        {
            _eventHandled = true;
            return;
        }

        /// <summary>
        /// 初始化Iss文件
        /// </summary>
        private static void InitIssFile()
        {
            try
            {

                // The template path is BaseDirectory\CONFIG\template\<version>\<setup type>.iss.
                // Casting the numeric string to EnumK3Version makes the folder the member name, or
                // the bare number if no member matches.
                string FileContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\" + (EnumK3Version)Convert.ToInt32(ConfigVar.m_K3Version) + "\\" + ConfigVar.m_K3SetupType + ".iss");

                //替换设置内容
                FileContent = FileContent.Replace("[[CustomerName]]", "K3 Cloud Assistant User");
                FileContent = FileContent.Replace("[[CompanyName]]", "Kingdee");
                FileContent = FileContent.Replace("[[SetupPath]]", ConfigVar.m_K3SteupPath);
                // GetK3Guid supplies the product code for the configured version. Each Replace
                // does nothing when its placeholder is absent from the template.
                FileContent = FileContent.Replace("[[K3Guid]]", GetK3Guid(ConfigVar.m_K3Version));
                // 写出文件
                File.WriteAllText(ConfigVar.m_IssPath, FileContent);
            }
            catch (Exception ex)
            {
                // Failures such as a missing template or a non-numeric version are only logged.
                // The caller goes on, so setup may use an older or missing response file.
                LogHelper.Error("CSteupHelper->InitIssFile: ", ex);
            }
        }


        /// <summary>
        /// 初始化Iss文件(卸载)
        /// </summary>
        private static void InitUninstallIssFile()
        {
            try
            {

                // Unlike the install template, the uninstall template is one file for all
                // versions. The result is written to CONFIG\Uninstall.iss, which UninstallK3New
                // passes to setup.
                string FileContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\Uninstall.iss");

                //替换设置内容
                FileContent = FileContent.Replace("[[K3Guid]]", GetUninstallK3Version());
                // 写出文件
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\Uninstall.iss", FileContent);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSteupHelper->InitIssFile: ", ex);
            }
        }

        /// <summary>
        /// 读取卸载文件
        /// </summary>
        private static string GetUninstallIssFile()
        {
            try
            {
                // This only builds the path to a prebuilt, version-specific Uninstall.iss and does
                // not check that the file exists. Convert.ToInt32 throwing on a non-numeric
                // version is caught and returns an empty string.
                string filepath = AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\" + (EnumK3Version)Convert.ToInt32(ConfigVar.m_K3Version) + "\\Uninstall.iss";
                return filepath;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSteupHelper->InitIssFile: ", ex);
                return "";
            }
        }
        #region "旧版卸载"
        /// <summary>
        /// K3组件卸载
        /// </summary>
        /// <param name="K3GUID"></param>
        /// <returns></returns>
        public static bool UninstallK3(string K3GUID)
        {
            try
            {
                // Remove(3, length - 3) keeps the first three characters of the system directory.
                // For example, C:\Windows\system32 becomes C:\, the root of the system drive.
                int iLength = System.Environment.SystemDirectory.Length;
                string sDrive = System.Environment.SystemDirectory.Remove(3, iLength - 3);
                string sNewDirectory = sDrive + "Program Files" + "\\" + "InstallShield Installation Information" + "\\" + K3GUID;
                // On 64-bit Windows the cache folder sits under Program Files (x86) instead.
                if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
                {
                    sNewDirectory = sDrive + "Program Files (x86)" + "\\" + "InstallShield Installation Information" + "\\" + K3GUID;
                }
                // A folder named after the GUID at the drive root is copied into sNewDirectory
                // before uninstalling. CopyDir throws if a file already exists there, and the
                // catch rethrows it.
                if (Directory.Exists(sDrive + K3GUID))
                {
                    CopyDir(sDrive + K3GUID, sNewDirectory);
                }
                // msiexec /X with the product code removes the product, and /qn shows no UI.
                // RunProgram waits up to an hour for msiexec to exit.
                WorkResult sRet = RunProgram("MSIEXEC", "/X " + K3GUID + " /qn");
                if (Directory.Exists(sNewDirectory))
                {
                    // The cache folder is deleted afterwards whether or not the uninstall
                    // succeeded.
                    new DirectoryInfo(sNewDirectory).Delete(true);
                }
                return (sRet.WorkStatus && sRet.IsSuccessful);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->UninstallK3: ", ex);
                throw;
            }
        }
        #endregion

        #region "新版卸载"
        /// <summary>
        /// K3组件卸载
        /// </summary>
        /// <param name="K3GUID"></param>
        /// <returns></returns>
        public static bool UninstallK3New(string K3GUID)
        {

            try
            {
                int iLength = System.Environment.SystemDirectory.Length;
                // Same drive-root derivation as UninstallK3: the first three characters of the
                // system directory.
                string sDrive = System.Environment.SystemDirectory.Remove(3, iLength - 3);
                string sNewDirectory = sDrive + "Program Files" + "\\" + "InstallShield Installation Information" + "\\" + K3GUID;
                if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
                {
                    sNewDirectory = sDrive + "Program Files (x86)" + "\\" + "InstallShield Installation Information" + "\\" + K3GUID;
                }

                if (Directory.Exists(sDrive + K3GUID))
                {
                    // As in UninstallK3, the root-level GUID folder is copied into the cache path
                    // before setup runs from there.
                    CopyDir(sDrive + K3GUID, sNewDirectory);
                }
                //初始化卸载文件，卸载文件存储在CONFIG文件夹下
                string iss_filepath = "";
                // For one fixed product GUID a prebuilt, version-specific response file is used;
                // for any other value the uninstall template is filled in. The K3GUID parameter
                // plays no part in this choice.
                if ((GetUninstallK3Version()) == ("{AB5CE46F-E16E-4BFC-933D-C30164F869F9}"))
                {
                    iss_filepath = GetUninstallIssFile();
                }
                else
                {
                    InitUninstallIssFile();
                    iss_filepath = AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\Uninstall.iss";
                }

                // Only GetUninstallIssFile can produce an empty path here, when building its path
                // throws.
                if (string.IsNullOrEmpty(iss_filepath))
                    return false;

                // setup.exe runs from the cache folder with the response file. If that folder was
                // neither present nor copied, Start fails and RunProgram returns a failed result
                // rather than throwing.
                WorkResult sRet = RunProgram(sNewDirectory + @"\setup.exe", " /s /z\"kdsa\" /f1\"" + iss_filepath + "\"");
                if (Directory.Exists(sNewDirectory))
                {
                    // The cache folder is removed whatever the result of setup.
                    new DirectoryInfo(sNewDirectory).Delete(true);
                }
                return (sRet.WorkStatus && sRet.IsSuccessful);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->UninstallK3: ", ex);
                throw;
            }
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="fromDir">原始路径</param>
        /// <param name="toDir">新路径</param>
        public static void CopyDir(string fromDir, string toDir)
        {
            // A missing source is a silent no-op, so callers need not check for it first.
            if (!Directory.Exists(fromDir))
                return;

            if (!Directory.Exists(toDir))
            {
                // CreateDirectory also creates any missing parent folders of toDir.
                Directory.CreateDirectory(toDir);
            }

            foreach (string f in Directory.GetFiles(fromDir))
            {
                string fileName = Path.GetFileName(f);
                string toFile = Path.Combine(toDir, fileName);
                // File.Copy without overwrite throws if the target file exists, so copying into a
                // populated folder stops partway and leaves a partial copy.
                File.Copy(f, toFile);
            }

            foreach (string fromSubDir in Directory.GetDirectories(fromDir))
            {
                string subdirName = Path.GetFileName(fromSubDir);
                string toSub = Path.Combine(toDir, subdirName);
                // Recurses once per subdirectory, using one stack frame per nesting level.
                CopyDir(fromSubDir, toSub);
            }
        }
        #endregion

        /// <summary>
        /// 后台配置全方式或中间方式
        /// </summary>
        /// <param name="sUser"></param>
        /// <param name="sPwd"></param>
        /// <returns></returns>
        public static bool BgConfgFullOrMid(string sUser, string sPwd)
        {
            try
            {
                var productPath = "";
                if ((WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits))
                {
                    // On 64-bit Windows the 32-bit registry view under Wow6432Node is read.
                    // Appending an empty string turns a missing value into "", which leaves the
                    // paths below relative.
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") + "";
                }
                else
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + "";
                }

                // File names are appended directly, so the registry Path must end with a
                // backslash. The tool is copied from the application folder only when it is
                // absent.
                if (!File.Exists(productPath + @"KDSYSTEM\WebCnfgS.exe"))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "WebCnfgS.exe", productPath + @"KDSYSTEM\WebCnfgS.exe");
                }

                // Both programs below get the same argument string. The first must succeed or the
                // second never starts.
                var comMtsSpIns = productPath + @"KDSYSTEM\KDCOM\MtsSpIns.exe";//全方式

                WorkResult sRet = new WorkResult();
                // 注意：在4.4安静安装中，如果路径名称中包含空格 
                // "NotSelSys" + " " + sUser + " " + sPwd 会导致安静安装中的 配置WebDAV 报错，
                // 但是不会中断安装程序的运行。
                if (!RunProgram(comMtsSpIns, string.Format("NotSelSys {0} {1}", sUser, sPwd)).IsSuccessful)
                {
                    return false;
                }
                // The web configuration tool runs second, once the component installer has
                // finished or timed out.
                return RunProgram(productPath + @"KDSYSTEM\WebCnfgS.exe", string.Format("NotSelSys {0} {1}", sUser, sPwd)).IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSteupHelper->BgConfgFullOrMid", ex);
                // Any exception, including a failed copy of the tool, becomes false.
                return false;
            }
        }

        public static void CloseWebcnfg()
        {
        }

        /// <summary>
        ///后台配置（WEB服务器）
        /// </summary>
        /// <param name="sUser"></param>
        /// <param name="sPwd"></param>
        /// <returns></returns>
        public static bool BgConfgWeb(string sUser, string sPwd, string sServerIp)
        {
            try
            {
                var productPath = "";
                if ((WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits))
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") + "";
                }
                else
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + "";
                }

                if (!File.Exists(productPath + @"KDSYSTEM\WebCnfgS.exe"))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "WebCnfgS.exe", productPath + @"KDSYSTEM\WebCnfgS.exe");
                }
                WorkResult sRet = new WorkResult();
                // Same registry lookup and copy as BgConfgFullOrMid, but only the web tool runs,
                // with the server address as a third argument.
                return RunProgram(productPath + @"KDSYSTEM\WebCnfgS.exe", string.Format("NotSelSys {0} {1} {2}", sUser, sPwd, sServerIp)).IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSteupHelper->BgConfgWeb", ex);
                return false;
            }
        }

        /// <summary>
        /// 后台配置客户端
        /// </summary>
        /// <param name="sServerIp"></param>
        /// <returns></returns>
        public static bool BgConfgClient(string sServerIp)
        {
            try
            {
                var productPath = "";
                if ((WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits))
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") + "";
                }
                else
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + "";
                }

                // The client variant uses a different executable name, again copied from the
                // application folder only when missing.
                if (!File.Exists(productPath + @"KDSYSTEM\WebCnfgNS.exe"))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "WebCnfgNS.exe", productPath + @"KDSYSTEM\WebCnfgNS.exe");
                }
                WorkResult sRet = new WorkResult();
                // The only argument after NotSelSys is the server address; the tool is waited on
                // through RunProgram.
                return RunProgram(productPath + @"KDSYSTEM\WebCnfgNS.exe", string.Format("NotSelSys {0}", sServerIp)).IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSteupHelper->BgConfgClient", ex);
                return false;
            }
        }

        /// <summary>
        /// 枚举对应的光盘文件是否存在
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool FindInstallExist(string sPath)
        {
            try
            {
                // Checks <ResPath>\<language folder>\<sPath>. For example, under culture zh-CN
                // with sPath setup.exe it tests ResPath\OS_CHS\setup.exe.
                return (File.Exists(ConfigVar.m_ResPath + "\\" + GetSysLanguageFolder() + "\\" + sPath));
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->FindInstallExist: ", ex);
                return false;
            }
        }
        /// <summary>
        /// 获得当前系统语言版本
        /// </summary>
        /// <returns></returns>
        public static string GetSysLanguageFolder()
        {
            // Matches the current thread's culture name exactly. Any name not listed, such as
            // fr-FR or en-IN, maps to OTHER.
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.Name)
            {
                case "zh-CN":
                case "zh-Hans":
                    return "OS_CHS";
                case "zh-HK":
                case "zh-MO":
                case "zh-SG":
                case "zh-TW":
                case "zh-Hant":
                    return "OS_CHT";
                case "en":
                case "en-AU":
                case "en-BZ":
                case "en-CA":
                case "en-029":
                case "en-IE":
                case "en-JM":
                case "en-NZ":
                case "en-PH":
                case "en-ZA":
                case "en-TT":
                case "en-GB":
                case "en-US":
                case "en-ZW":
                    return "OS_ENG";
                default:
                    return "OTHER";
            }
        }
        /// <summary>
        /// 配置中间层并且安装
        /// </summary>
        /// <param name="sUserName"></param>
        /// <param name="sPwd"></param>
        /// <returns></returns>
        public static bool AutoSetAppServer2(string sUserName, string sPwd)
        {
            try
            {
                // Finds the top-level installer window by class and caption. If it is absent,
                // ipMain is zero and the lookups below fail or index out of range; the catch turns
                // that into false.
                IntPtr ipMain = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, "ThunderRT6FormDC", "金蝶K/3系统－中间层组件安装");
                // Takes the fourth frame in enumeration order. With fewer than four frames,
                // ToArray()[3] throws and the method returns false.
                IntPtr ip = WindowsHelper.EnumAllWindows(ipMain, "ThunderRT6Frame").ToArray()[3];
                IntPtr ipUserName;
                // Each call passes the handle returned by the previous call, so the three text
                // boxes are addressed in sequence, starting from IntPtr.Zero.
                if (!WindowsHelper.SetWndValueByParent(ip, "ThunderRT6TextBox", sUserName, 1000, IntPtr.Zero, out ipUserName) || ipUserName.Equals(IntPtr.Zero))
                {
                    return false;
                }

                IntPtr ipPwd;
                if (!WindowsHelper.SetWndValueByParent(ip, "ThunderRT6TextBox", sPwd, 1000, ipUserName, out ipPwd) || ipPwd.Equals(IntPtr.Zero))
                {
                    return false;
                }

                IntPtr ipPwd2;
                var bRes = WindowsHelper.SetWndValueByParent(ip, "ThunderRT6TextBox", sPwd, 1000, ipPwd, out ipPwd2);
                // The button is looked up inside the fourth AfxWnd40 child of the main window,
                // also chosen by position.
                IntPtr ipButton = WindowsHelper.EnumAllWindows(ipMain, "AfxWnd40").ToArray()[3];
                if (!bRes || ipPwd2.Equals(IntPtr.Zero))
                {
                    return false;
                }
                // True only when every field was filled and the install button click is reported
                // as done.
                return WindowsHelper.ClickWndButtonByParent(ipButton, "ThunderRT6CommandButton", "安装(&I)", 1000);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->AutoSetAppServer: ", ex);
                return false;
            }
        }

        /// <summary>
        /// 自动确认驾驶舱提示
        /// </summary>
        /// <returns></returns>
        public static bool AutoConfirmDriver()
        {
            // Polls once a second for a standard dialog with the given caption, giving up after
            // 3600 passes. The sleep also runs on the pass that finds the dialog.
            _elapsedTime4App = 0;
            IntPtr sAppWnd;
            do
            {
                sAppWnd = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, @"#32770", "问题");
                _elapsedTime4App += 1000;
                Thread.Sleep(1000);
                LogHelper.Debug(@"等待驾驶舱窗体！");
            } while (sAppWnd.Equals(IntPtr.Zero) && (_elapsedTime4App < iLimitTime));
            LogHelper.Debug(@"找到驾驶舱窗体！");
            // If the poll timed out, sAppWnd is still zero and the click is attempted anyway; its
            // result becomes the return value.
            bool bRet = WindowsHelper.ClickWndButtonByParent(sAppWnd, "Button", "是(&Y)", 1000);
            LogHelper.Debug(@"触发点击按钮结果为： "+bRet.ToString());
            return bRet;
        }

        /// <summary>
        /// 自动设置应用程序服务器
        /// </summary>
        /// <param name="sUserName"></param>
        /// <param name="sPwd"></param>
        /// <returns></returns>
        public static bool AutoSetAppServer(string sUserName, string sPwd)
        {
            try
            {
                // This counter is shared with AutoConfirmDriver and reset here, so each call gets
                // its own one-hour budget.
                _elapsedTime4App = 0;
                IntPtr sAppWnd;
                do
                {
                    sAppWnd = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, "ThunderRT6FormDC", "金蝶K/3系统－中间层组件安装");
                    _elapsedTime4App += 1000;
                    Thread.Sleep(1000);
                    LogHelper.Debug("等待中间层组件窗体！");
                } while (sAppWnd.Equals(IntPtr.Zero) && (_elapsedTime4App < iLimitTime));
                Thread.Sleep(1000);
                LogHelper.Debug("找到应用程序配置窗体！");
                IntPtr sUserNameWin;
                // Fields of the captioned window are addressed by index: 0 user name, 1 password,
                // 2 confirmation. Each must return true and a nonzero handle, or the method
                // returns false before anything is clicked.
                var bUserName = WindowsHelper.SetWndValue("金蝶K/3系统－中间层组件安装", sUserName, 1000, 0, out sUserNameWin);
                LogHelper.Debug("应用程序配置赋值用户名！");
                if (!bUserName || sUserNameWin.Equals(IntPtr.Zero))
                {
                    return false;
                }
                IntPtr sPwdWin;
                var bPwd = WindowsHelper.SetWndValue("金蝶K/3系统－中间层组件安装", sPwd, 1000, 1, out sPwdWin);
                LogHelper.Debug("应用程序配置赋值密码！");
                if (!bPwd || sPwdWin.Equals(IntPtr.Zero))
                {
                    return false;
                }
                IntPtr sPwd2Win;
                var bPwd2 = WindowsHelper.SetWndValue("金蝶K/3系统－中间层组件安装", sPwd, 1000, 2, out sPwd2Win);
                LogHelper.Debug("应用程序配置赋值重复密码！");
                if (!bPwd2 || sPwd2Win.Equals(IntPtr.Zero))
                {
                    return false;
                }

                // Clicking install is the last step; its result is the method's return value.
                var bInstall = WindowsHelper.ClickWndButton("金蝶K/3系统－中间层组件安装", "ThunderRT6CommandButton", "安装(&I)", 1000, 2);
                LogHelper.Debug("应用程序配置点击安装！");
                return bInstall;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->AutoSetAppServer: ", ex);
                return false;
            }
        }

        /// <summary>
        /// 自动组建配置
        /// </summary>
        /// <param name="sAppServerAdd"></param>
        /// <returns></returns>
        public static bool AutoComponetConfig(string sAppServerAdd)
        {
            try
            {
                // The path is the registry product path plus KDSYSTEM\WebCnfgN.exe, read from
                // Wow6432Node on 64-bit Windows. The @ before RegistryHelper is only a verbatim
                // identifier prefix and changes nothing.
                string sCompConfFilePath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits ?
                    RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") +
                    @"KDSYSTEM\WebCnfgN.exe" :
                    @RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + @"KDSYSTEM\WebCnfgN.exe";
                if (!File.Exists(sCompConfFilePath))
                {
                    return false;
                }
                // Launched visible and not waited on. Its exit will set the shared _eventHandled
                // flag, which nothing here reads.
                if (RunProgramWithoutWait(sCompConfFilePath, @"", true) == null)
                {
                    return false;
                }
                IntPtr ipGuid;
                string sTitle = "金蝶组件配置及测试工具";
                _elapsedTime4Comp = 0;
                do
                {
                    ipGuid = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, @"ThunderRT6FormDC", sTitle);
                    _elapsedTime4Comp += 1000;
                    Thread.Sleep(1000);
                    LogHelper.Debug("等待金蝶组件配置及测试工具窗体！");
                } while (ipGuid.Equals(IntPtr.Zero) && (_elapsedTime4Comp < iLimitTime));
                LogHelper.Debug("设置IP地址");
                // Fixed three-second pause after the tool window is found, before the address is
                // written.
                Thread.Sleep(3000);
                IntPtr ipCombo;
                var bK3CloudAppIp = WindowsHelper.SetWndValue(sTitle, sAppServerAdd, 1000, 0, out ipCombo, "ThunderRT6ComboBox");
                WindowsHelper.ClickWndButtonByParent(ipGuid, "ThunderRT6CommandButton", "确定(&O)", 1000);
                // The counter reset gives the second poll, for a standard dialog with the prompt
                // caption, its own one-hour budget.
                _elapsedTime4Comp = 0;
                sTitle = "金蝶提示";
                ipGuid = IntPtr.Zero;
                do
                {
                    ipGuid = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, @"#32770", sTitle);
                    _elapsedTime4Comp += 1000;
                    Thread.Sleep(1000);
                    LogHelper.Debug("等待完成确认窗体！");
                } while (ipGuid.Equals(IntPtr.Zero) && (_elapsedTime4Comp < iLimitTime));
                WindowsHelper.ClickWndButtonByParent(ipGuid, "Button", "确定", 1000);
                // The tool is then ended by process name. Only the first WebCnfgN process found is
                // killed, whether or not it is the one started above.
                var processes = Process.GetProcessesByName("WebCnfgN");
                var _process = processes.FirstOrDefault();
                if (_process != null)
                {
                    _process.Kill();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->AutoComponetConfig:", ex);
                return false;
            }
        }

        /// <summary>
        /// 自动设置Web服务器
        /// </summary>
        /// <param name="sUserName"></param>
        /// <param name="sPwd"></param>
        /// <returns></returns>
        public static bool AutoSetWebServer(string sUserName, string sPwd, string sAppServAdd)
        {
            try
            {
                // Same one-second polling with a one-hour bound, using the web-specific counter.
                _elapsedTime4Web = 0;
                IntPtr sAppWnd;
                do
                {
                    sAppWnd = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, "ThunderRT6FormDC", "Web系统配置工具");
                    LogHelper.Debug("等待Web服务器配置窗体！");
                    _elapsedTime4Web += 1000;
                    Thread.Sleep(1000);
                } while (sAppWnd.Equals(IntPtr.Zero) && (_elapsedTime4Web < iLimitTime));
                LogHelper.Debug("找到Web服务器配置窗体！");

                #region "1设置应用程序"
                // Only for the WEBServer setup type is the middle-tier address typed into the
                // fourth frame's text box and Next pressed. Other types start at the Advanced
                // button.
                if (ConfigVar.m_K3SetupType == "WEBServer")//如果是安装的WEBServer，需要先添加应用程序内容
                {
                    //需要先设置中间应用程序
                    IntPtr ipSvrName;
                    // The window is searched again rather than reusing sAppWnd. A zero handle or
                    // fewer than four frames throws, and the catch returns false.
                    var bSvrName = WindowsHelper.SetWndValueByParent(WindowsHelper.EnumAllWindows(WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, "ThunderRT6FormDC", "Web系统配置工具"), "ThunderRT6Frame").ToArray()[3],
                        "ThunderRT6TextBox", sAppServAdd, 1000, IntPtr.Zero, out ipSvrName);
                    if (!bSvrName || ipSvrName.Equals(IntPtr.Zero))
                    {
                        return false;
                    }
                    var bNext = WindowsHelper.ClickWndButton("Web系统配置工具", @"ThunderRT6CommandButton", "下一步(&N)", 1000, 0);
                    Thread.Sleep(1000);
                    if (!bNext)
                    {
                        return false;
                    }
                }
                #endregion
                #region "2. 单击高级按钮"
                var bAdv = WindowsHelper.ClickWndButton("Web系统配置工具", @"ThunderRT6CommandButton", "高级(&V)", 1000, 0);
                LogHelper.Debug("Web服务器点击高级！");
                if (!bAdv)
                {
                    return false;
                }
                #endregion
                #region "3. 单击 “相同域”方式 单选按钮"
                // Steps 3 to 8 act on the property dialog opened by Advanced, found by its own
                // caption. Each step must succeed in order, or the method returns false with the
                // dialogs left open.
                var bSame = WindowsHelper.ClickWndButton("中间层组件运行属性设置", @"ThunderRT6OptionButton", "“相同域”方式(&S)", 1000, 0);
                LogHelper.Debug("Web服务器点击相同于！");
                if (!bSame)
                {
                    return false;
                }
                #endregion
                #region "4. 单击 “信任” 方式 单选按钮"
                var bTrust = WindowsHelper.ClickWndButton("中间层组件运行属性设置", @"ThunderRT6OptionButton", "“信任”方式(&A)", 1000, 0);
                LogHelper.Debug("Web服务器点击信任方式！");
                if (!bTrust)
                {
                    return false;
                }
                #endregion
                #region "5. 用户名输入框输入用户名"

                IntPtr ipUserName;
                // Index order here is the reverse of AutoSetAppServer: 2 receives the user name, 1
                // the password and 0 the confirmation.
                var bResUserName = WindowsHelper.SetWndValue("中间层组件运行属性设置", sUserName, 1000, 2, out ipUserName);
                LogHelper.Debug("Web服务器输入用户名！");
                if (!bResUserName || ipUserName.Equals(IntPtr.Zero))
                {
                    return false;
                }
                #endregion
                #region "6. 密码输入框输入密码"

                IntPtr ipPwd;
                var bResPwd = WindowsHelper.SetWndValue("中间层组件运行属性设置", sPwd, 1000, 1, out ipPwd);
                LogHelper.Debug("Web服务器输入密码！");
                if (!bResPwd || ipPwd.Equals(IntPtr.Zero))
                {
                    return false;
                }
                #endregion
                #region "7. 确认密码输入框输入密码"

                IntPtr ipConfPwd;
                var bResConfPwd = WindowsHelper.SetWndValue("中间层组件运行属性设置", sPwd, 1000, 0, out ipConfPwd);
                LogHelper.Debug("Web服务器输入确认密码！");
                if (!bResConfPwd || ipConfPwd.Equals(IntPtr.Zero))
                {
                    return false;
                }
                #endregion
                #region "8. 单击确认按钮"
                var bConf = WindowsHelper.ClickWndButton("中间层组件运行属性设置", @"ThunderRT6CommandButton", "确认(&O)", 1000, 0);
                LogHelper.Debug("Web服务器点击确认！");
                if (!bConf)
                {
                    return false;
                }
                #endregion
                #region "9. 单击完成按钮"
                var bSuccess = WindowsHelper.ClickWndButton("Web系统配置工具", @"ThunderRT6CommandButton", "完成(&F)", 1000, 0);
                LogHelper.Debug("Web服务器点击完成！");
                if (!bSuccess)
                {
                    return false;
                }
                #endregion
                #region "10. 配置成功单击确定"
                IntPtr ipConfRes;
                // The counter reset gives the result window its own one-hour budget. On timeout
                // ipConfRes is zero and the click result decides the return.
                _elapsedTime4Web = 0;
                do
                {
                    ipConfRes = WindowsHelper.SearchWindows(IntPtr.Zero, IntPtr.Zero, "ThunderRT6FormDC", @"配置情况");
                    _elapsedTime4Web += 1000;
                    Thread.Sleep(1000);
                    LogHelper.Debug("等待配置成功界面！");
                } while (ipConfRes.Equals(IntPtr.Zero) && (_elapsedTime4Web < iLimitTime));
                var bOk = WindowsHelper.ClickWndButtonByParent(ipConfRes, @"ThunderRT6CommandButton", "确定(&O)", 1000);
                return bOk;
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->AutoSetWebServer: ", ex);
                return false;
            }
        }

        /// <summary>
        /// 重启电脑
        /// </summary>
        public static bool ReStartComputer()
        {
            try
            {
                // The helper executable is waited on like an installer, so success means it
                // launched and either exited or hit the time limit.
                WorkResult sRet = RunProgram(AppDomain.CurrentDomain.BaseDirectory + "shutdownb.exe", "");
                return sRet.WorkStatus && sRet.IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->ReStartComputer: ", ex);
                return false;
            }
        }

        /// <summary>
        /// 设置管理员级别权限
        /// 可用于处理引用程序名称与目录路径程序名称不一致情况
        /// </summary>
        public static void SetAdminPrivilege()
        {
            try
            {

                var productPath = "";
                if ((WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits))
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") + "";
                }
                else
                {
                    productPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + "";
                }
                // Maps m_K3Version to the client program name: "5" and "6" give K3MainNet, "4"
                // gives KDMainNet, and anything else gives kdmain. CloseK3 uses the same mapping,
                // so change both together.
                var sTemp = "K3MainNet";
                switch (ConfigVar.m_K3Version)
                {
                    case "6":
                    case "5":
                        sTemp = "K3MainNet";
                        break;
                    case "4":
                        sTemp = "KDMainNet";
                        break;
                    default:
                        sTemp = "kdmain";
                        break;
                }
                // Started from the registry product path without waiting; the returned Process is
                // used below to end it.
                var ps = RunProgramWithoutWait(productPath + sTemp + ".exe", "");
                LogHelper.Debug(@"启动路径：" + ps);
                if (ps != null)
                {
                    // Polls every 500 ms, with no time limit, until any process with that name
                    // appears in the process list.
                    do
                    {
                        Thread.Sleep(500);
                    } while (!Process.GetProcesses().Select(p => p.ProcessName).Contains(sTemp));
                    Thread.Sleep(500);
                    // Kills the Process started above, not the one found by name, after a further
                    // half second.
                    ps.Kill();
                }
                else
                    System.Windows.Forms.MessageBox.Show("创建进程失败！");
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelpr->SetAdminPrivilege", ex);
                return;
            }
        }

        /// <summary>
        /// 关闭金蝶
        /// </summary>
        public static void CloseK3()
        {
            try
            {
                // One snapshot serves both the name check and the lookup, so they see the same set
                // of processes.
                var processes = Process.GetProcesses();
                List<string> lProcess = processes.Select(p => p.ProcessName).ToList();
                var sClentExe = "K3MainNet";
                switch (ConfigVar.m_K3Version)
                {
                    case "6":
                    case "5":
                        sClentExe = "K3MainNet";
                        break;
                    case "4":
                        sClentExe = "KDMainNet";
                        break;
                    default:
                        sClentExe = "kdmain";
                        break;
                }
                // Only the first process with the matching name is killed; other instances keep
                // running.
                if (lProcess.Contains(sClentExe))
                {
                    var process = processes.FirstOrDefault(pr => pr.ProcessName == sClentExe);
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CSetupHelper->CloseK3", ex);
                return;
            }
        }

        /// <summary>
        /// IDs of setup processes that existed before a DVD install started; WaitInstallEnd skips
        /// them. Each call replaces the list rather than adding to it.
        /// </summary>
        private static List<int> _existPid = new List<int>();
        public static void GetExistSetupPid()
        {
            _existPid = new List<int>();
            foreach (var p in Process.GetProcesses())
            {
                // ProcessName has no .exe extension and == is case-sensitive, so only processes
                // named exactly setup are recorded.
                if (p.ProcessName == "setup")
                {
                    _existPid.Add(p.Id);
                }
            }
        }

        /// <summary>
        /// 等待安装进程执行完成
        /// </summary>
        public static void WaitSetupEnd()
        {
            // Three phases with no time limit. First wait for any setup process to appear; then,
            // for WEBServer only, wait for Webcnfg and kill it; then poll every five seconds until
            // no setup process remains. _existPid is ignored, so any unrelated setup process
            // counts.
            do
            {
                Thread.Sleep(1000);
            } while (!Process.GetProcesses().Select(p => p.ProcessName).ToList().Contains("setup"));
            if (ConfigVar.m_K3SetupType == ("WEBServer"))
            {
                Thread.Sleep(1000);
                Process[] processes;
                do
                {
                    Thread.Sleep(1000);
                    processes = Process.GetProcesses();
                } while (!processes.Select(p => p.ProcessName).ToList().Contains("Webcnfg"));
                // Only the first Webcnfg process found is killed.
                var process = processes.FirstOrDefault(pr => pr.ProcessName == "Webcnfg");
                process.Kill();
            }
            do
            {
                Thread.Sleep(5000);
            } while (Process.GetProcesses().Select(p => p.ProcessName).ToList().Contains("setup"));
        }

        /// <summary>
        /// 等待安装程序结束(设置参数)
        /// </summary>
        public static void WaitInstallEnd()
        {
            // Two phases with no time limit: wait in one-second steps for a setup process whose ID
            // is not in _existPid, then wait in five-second steps until none remains. For example,
            // with _existPid {120} and a new setup as ID 300, phase one ends once 300 is listed
            // and phase two ends when 300 exits, whatever 120 does.
            do
            {
                Thread.Sleep(1000);
            } while (!Process.GetProcesses().Where(r => !_existPid.Contains(r.Id)).Select(p => p.ProcessName).ToList().Contains("setup"));
            do
            {
                Thread.Sleep(5000);
            } while (Process.GetProcesses().Where(r => !_existPid.Contains(r.Id)).Select(p => p.ProcessName).ToList().Contains("setup"));
        }
    }
}
