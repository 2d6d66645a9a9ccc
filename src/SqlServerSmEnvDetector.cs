/*
 * Checks and repairs whether the Shared Memory protocol of the default SQL Server instance is
 * enabled, using the registry. Both methods confirm InstalledInstances exists and resolve the
 * MSSQLSERVER entry under Instance Names\SQL to the instance folder. They then read Enabled under
 * SuperSocketNetLib\Sm. Results go into a WorkResult: IsSuccessful holds the protocol state or
 * repair outcome, and Message holds user-facing text. WorkStatus turns false only when an
 * exception interrupts the run. The deteClass argument is not read.
 */
using System;
using System.Collections.Generic;
namespace K3CloudAssistant.Common
{
    public class SqlServerSmEnvDetector : AbstractEnvDetector
    {

        /// <summary>
        /// sImg is assigned after base.setDefaultVal, so it overrides any image the base sets.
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
                // Registry.GetValue gives null here both for a missing key and a missing value,
                // because null is the supplied default; either way the result is marked failed
                // with a message.
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server",
                "InstalledInstances", null) == null)
                {
                    res.IsSuccessful = false;
                    res.WorkStatus = true;
                    res.Message.Add("SQL Server未安装，无法检测“MSSQLSERVER 的协议”启用Shared Memory");
                }

                //InstanceName
                object objInstanceName = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL",
                 "MSSQLSERVER", null
                 );
                // The instance name read above, trimmed, becomes a folder such as
                // MSSQLnn.MSSQLSERVER in the protocol key path.
                if (objInstanceName != null)
                {
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Sm",
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        // Disabled means exactly "0"; any other stored value leaves the result
                        // successful.
                        if (objTcpEnabled.ToString() == "0")
                        {
                            res.IsSuccessful = false;
                            res.Message.Add("SQL Server 未启用Shared Memory协议");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server协议Shared Memory项，检测失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，检测失败！");
                }
                // WorkStatus true signals the check completed, independent of whether the protocol
                // is on.
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerSmEnvDetector->Check", ex);
                res.Message.Add(ResManager.LoadKDString("检测SQL Server协议Shared Memory项发生异常。" + ex, "013004050838", SubSystemType.Tools));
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
                    res.Message.Add("SQL Server未安装，无法修复“MSSQLSERVER 的协议”启用Shared Memory");
                }
                sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL";
                object objInstanceName = Microsoft.Win32.Registry.GetValue(sRegPath,
                 "MSSQLSERVER", null
                 );
                if (objInstanceName != null)
                {
                    sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Sm";
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue(sRegPath,
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        if (objTcpEnabled.ToString() == "0")
                        {
                            // Writes Enabled as a DWord only when it reads "0"; an already enabled
                            // protocol produces no write and no message, leaving IsSuccessful
                            // true.
                            Microsoft.Win32.Registry.SetValue(sRegPath,
                            "Enabled", "1", Microsoft.Win32.RegistryValueKind.DWord);
                            res.Message.Add("SQL Server协议Shared Memory已启用");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server协议Shared Memory项，修复失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，修复Shared Memory失败！");
                }
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerSmEnvDetector->Check", ex);
                res.Message.Add(ResManager.LoadKDString("修复SQL Server协议Shared Memory项失败", "013004050840", SubSystemType.Tools));
                res.ErrorMessage = ex.Message;
                res.WorkStatus = false;
                // A failed repair reports both WorkStatus and IsSuccessful as false, unlike
                // Check's catch, which leaves IsSuccessful untouched.
                res.IsSuccessful = false;
            }

            return res;
        }

    }
}
