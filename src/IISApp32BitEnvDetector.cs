/*
 * Checks and turns on the 32-bit-applications-on-64-bit flag of one fixed IIS application pool on
 * the local machine, and reports the outcome through WorkResult objects. Check and Repair both
 * return early on a 32-bit OS and when IIS is not installed. Otherwise they read or write the
 * pool's Enable32BitAppOnWin64 property through its ADSI IIS path. Any exception in either method
 * is logged and turned into a failed result whose messages are cleared. The static helpers read
 * the IIS major version from the registry and choose an ADSI route (version 6) or a ServerManager
 * route (version 7) for a given server and pool.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;


namespace K3CloudAssistant.Common
{
    /// <summary>
    /// IIS 32位兼容设置检测器
    /// </summary>
    public class IISApp32BitEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Keeps the base defaults, then sets the image key used for this detector.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "iis";
        }
        /// <summary>
        /// 检查：IIS应用程序的32位兼容选项
        /// </summary>
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            // IsSuccessful starts true, so a pool whose flag is already on reports success unless
            // a branch below clears it. WorkStatus says whether the check ran to completion rather
            // than ending in an exception.
            WorkResult wr = new WorkResult();
            wr.IsSuccessful = true;
            try
            {
                // On a 32-bit OS the setting does not apply, so the check passes before IIS is
                // even probed.
                if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS32Bits)
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = true;
                    wr.Message.Add("32位机器无需开启兼容！");
                    return wr;
                }
                // A missing IIS sets WorkStatus true but IsSuccessful false: the check completed,
                // but the environment is not acceptable.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = false;
                    wr.ErrorMessage = "IIS未开启";
                    return wr;
                }
                // The path is built from the local machine name and the fixed pool name, so the
                // deteClass argument plays no part in which pool is read.
                using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", Environment.MachineName, "KingdeeK3Net")))
                {
                    // Convert.ToBoolean turns a null property value into false, so a flag that was
                    // never set is reported as not enabled.
                    var val = Convert.ToBoolean(appPool.Properties["Enable32BitAppOnWin64"].Value);
                    if (!val)
                    {
                        wr.IsSuccessful = false;
                        wr.Message.Add("[KingdeeK3Net] IIS 32位兼容未开启！");
                    }
                }
                wr.WorkStatus = true;

            }
            catch (Exception exc)
            {
                LogHelper.Error("IISApp32BitEnvDetector->Check", exc);
                // Messages gathered before the failure are dropped, so only ErrorMessage, which
                // carries the full exception text, describes the outcome.
                wr.Message.Clear();
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.ErrorMessage = "检查IIS 32位兼容发生错误:" + exc.ToString();
            }
            return wr;
        }
        /// <summary>
        /// 修复：IIS 32位兼容
        /// </summary>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult wr = new WorkResult();
            try
            {
                // Repair tests for IIS first and the OS width second, the reverse of Check. On a
                // 32-bit machine without IIS, Repair therefore reports failure where Check reports
                // success.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = false;
                    wr.Message.Add("IIS未开启,无法修复");
                    return wr;
                }
                if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS32Bits)
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = true;
                    wr.Message.Add("32位机器无需开启兼容！");
                    return wr;
                }
                // The flag is written unconditionally, so calling Repair when it is already on
                // just writes true again. CommitChanges writes the cached property change back to
                // the pool configuration.
                using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", Environment.MachineName, "KingdeeK3Net")))
                {
                    appPool.Properties["Enable32BitAppOnWin64"].Value = true;
                    appPool.CommitChanges();
                    wr.IsSuccessful = true;
                    wr.WorkStatus = true;
                    wr.Message.Add("IIS 32位兼容开启成功！");
                }
            }
            catch (Exception exc)
            {
                LogHelper.Error("IISApp32BitEnvDetector->Repair:", exc);
                wr.Message.Clear();
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.ErrorMessage = "修复IIS 32位兼容发生错误:" + exc.ToString();
            }
            return wr;
        }

        #region 私有静态方法
        /// <summary>
        /// Reads MajorVersion and MinorVersion from the InetStp registry key; for example, values 7
        /// and 5 give Version 7.5.
        /// </summary>
        private static Version GetIISVerion()
        {
            using (var iis = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
              @"Software\Microsoft\InetStp"))
            {
                var majorVersion = (int)iis.GetValue("MajorVersion");
                var minorVersion = (int)iis.GetValue("MinorVersion");

                return new Version(majorVersion, minorVersion);
            }
        }

        private static void Enable32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                appPool.Enable32BitAppOnWin64 = true;
                serverManager.CommitChanges();
            }
        }

        private static bool Get32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                return appPool.Enable32BitAppOnWin64;
            }
        }

        private static void Enable32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                appPool.Properties["Enable32BitAppOnWin64"].Value = true;
                appPool.CommitChanges();
            }
        }

        private static bool Get32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                return Convert.ToBoolean(appPool.Properties["Enable32BitAppOnWin64"].Value);
            }
        }
        #endregion 私有静态方法
        #region 静态方法
        /// <summary>
        /// Dispatches on the major version only: 6 uses ADSI, 7 uses ServerManager, and any other
        /// major version returns false without touching the pool.
        /// </summary>
        public static bool Get32BitAppOnWin64(string serverName, string appPoolName)
        {
            var iisVer = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", iisVer);

            if (iisVer.Major == 6)
            {
                return Get32BitAppOnWin64IIS6(serverName, appPoolName);
            }
            else if (iisVer.Major == 7)
            {
                return Get32BitAppOnWin64IIS7(appPoolName);
            }

            return false;

        }
        /// <summary>
        /// Unlike the getter, this method throws ApplicationException for any major version other
        /// than 6 or 7.
        /// </summary>
        public static void Enable32BitAppOnWin64(string serverName, string appPoolName)
        {
            var iisVer = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", iisVer);

            if (iisVer.Major == 6)
            {
                Enable32BitAppOnWin64IIS6(serverName, appPoolName);
            }
            else if (iisVer.Major == 7)
            {
                Enable32BitAppOnWin64IIS7(appPoolName);
            }
            else
            {
                throw new ApplicationException(string.Format("Unknown IIS version: {0}", iisVer));
            }

        }
        #endregion 静态方法

    }
}
