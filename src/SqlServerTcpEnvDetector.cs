/*
 * Checks and repairs whether TCP/IP is enabled for the default SQL Server instance by reading and
 * writing the registry. Check and Repair share one path: confirm InstalledInstances, look up the
 * MSSQLSERVER entry under Instance Names\SQL to find the instance folder, then read Enabled under
 * SuperSocketNetLib\Tcp. IsSuccessful carries the protocol state or repair outcome, and Message
 * the user-facing text. WorkStatus is false only after an exception. The deteClass argument is not
 * read.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class SqlServerTcpEnvDetector : AbstractEnvDetector
    {

        /// <summary>
        /// The base defaults run first, so the "SQL" image set after them is the one that stays.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();

            sImg = "SQL";
        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            try
            {
                res.IsSuccessful = true;
                // A null from Registry.GetValue covers both a missing key and a missing value,
                // since null is passed as the default; the result is then marked failed with a
                // message.
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server",
                "InstalledInstances", null) == null)
                {
                    res.IsSuccessful = false;
                    res.WorkStatus = true;
                    res.Message.Add("SQL Server未安装，无法检测“MSSQLSERVER 的协议”启用TCP/IP");
                }

                //InstanceName
                object objInstanceName = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL",
                 "MSSQLSERVER", null
                 );
                // The trimmed MSSQLSERVER value, such as MSSQLnn.MSSQLSERVER, is the instance
                // folder used to build the Tcp key path.
                if (objInstanceName != null)
                {
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Tcp",
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        // Only the exact text "0" marks TCP/IP as disabled; a missing Enabled
                        // value is reported separately as a failed check.
                        if (objTcpEnabled.ToString() == "0")
                        {
                            res.IsSuccessful = false;
                            res.Message.Add("SQL Server 未启用TCP/IP协议");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server TCP项，检测失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，检测失败！");
                }
                // Set whenever the check completes, so callers can tell "protocol off" (WorkStatus
                // true, IsSuccessful false) from "check crashed" (WorkStatus false).
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerTcpEnvDetector->Check", ex);
                // The message added here carries no exception text; the details go to the log and
                // to ErrorMessage.
                res.Message.Add(ResManager.LoadKDString("检测SQL Server TCP项失败。", "013004050838", SubSystemType.Tools));
                res.ErrorMessage = ex.Message;
                res.WorkStatus = false;
            }
            return res;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            res.Message.Clear();
            try
            {
                res.IsSuccessful = true;
                string sRegPath;
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server",
                "InstalledInstances", null) == null)
                {
                    res.IsSuccessful = false;
                    res.WorkStatus = true;
                    res.Message.Add("SQL Server未安装，无法修复“MSSQLSERVER 的协议”启用TCP/IP");
                }
                sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL";
                object objInstanceName = Microsoft.Win32.Registry.GetValue(sRegPath,
                 "MSSQLSERVER", null
                 );
                if (objInstanceName != null)
                {
                    sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Tcp";
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue(sRegPath,
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        if (objTcpEnabled.ToString() == "0")
                        {
                            // Enables TCP/IP by writing 1 only when the stored value is "0"; when
                            // it is already on, nothing is written and Message stays empty with
                            // IsSuccessful true.
                            Microsoft.Win32.Registry.SetValue(sRegPath,
                            "Enabled", "1", Microsoft.Win32.RegistryValueKind.DWord);
                            res.Message.Add("SQL Server TCP/IP协议已启用");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server TCP项，修复失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，修复失败！");
                }

                res.WorkStatus = true;

            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerTcpEnvDetector->Check", ex);
                res.Message.Add(ResManager.LoadKDString("修复SQL Server TCP项失败", "013004050840", SubSystemType.Tools));
                res.ErrorMessage = ex.Message;
                res.WorkStatus = false;
                // An exception during repair sets both status flags false, so callers treat the
                // repair as failed and not run.
                res.IsSuccessful = false;
            }

            return res;
        }

    }
}
