/*
 * Checks and repairs whether the Named Pipes protocol of the default SQL Server instance is
 * enabled, using the registry. Check and Repair follow the same path: test for the
 * InstalledInstances value, map the MSSQLSERVER entry under Instance Names\SQL to the instance's
 * folder, then read Enabled under SuperSocketNetLib\Np. IsSuccessful reports the protocol state or
 * repair outcome, and Message collects user-facing text. WorkStatus is false only when an
 * exception interrupts the run. The deteClass argument is not read.
 */
using System;
using System.Collections.Generic;
namespace K3CloudAssistant.Common
{
    public class SqlServerNpEnvDetector : AbstractEnvDetector
    {

        /// <summary>
        /// Base defaults are applied first, and then sImg is set, so this value replaces any image
        /// the base assigns.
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
                // With null as the default, Registry.GetValue returns null whether the key or the
                // value is missing; either case marks the result failed and adds a message.
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server",
                "InstalledInstances", null) == null)
                {
                    res.IsSuccessful = false;
                    res.WorkStatus = true;
                    res.Message.Add("SQL Server未安装，无法检测“MSSQLSERVER 的协议”启用Named Piers");
                }

                //InstanceName
                object objInstanceName = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL",
                 "MSSQLSERVER", null
                 );
                // The MSSQLSERVER value names the default instance's folder under Microsoft SQL
                // Server, of the form MSSQLnn.MSSQLSERVER; it is trimmed before being spliced into
                // the key path.
                if (objInstanceName != null)
                {
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Np",
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        // Only the exact text "0" counts as disabled; any other value, such as 1,
                        // leaves IsSuccessful as it was.
                        if (objTcpEnabled.ToString() == "0")
                        {
                            res.IsSuccessful = false;
                            res.Message.Add("SQL Server 未启用Named Piers协议");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server协议Named Piers项，检测失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，检测失败！");
                }
                // Reaching this point means the check itself ran, so WorkStatus is true even when
                // IsSuccessful is false.
                res.WorkStatus = true;

            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerNpEnvDetector->Check", ex);
                res.Message.Add(ResManager.LoadKDString("检测SQL Server协议Named Piers项发生异常。" + ex, "013004050838", SubSystemType.Tools));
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
                    res.Message.Add("SQL Server未安装，无法修复“MSSQLSERVER 的协议”启用Named Piers");
                }
                sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL";
                object objInstanceName = Microsoft.Win32.Registry.GetValue(sRegPath,
                 "MSSQLSERVER", null
                 );
                if (objInstanceName != null)
                {
                    sRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server\\" + objInstanceName.ToString().Trim() + "\\MSSQLServer\\SuperSocketNetLib\\Np";
                    object objTcpEnabled = Microsoft.Win32.Registry.GetValue(sRegPath,
                    "Enabled", null
                    );
                    if (objTcpEnabled != null)
                    {
                        if (objTcpEnabled.ToString() == "0")
                        {
                            // Turns Enabled from 0 to 1 in place. When it was already on, nothing
                            // is written and no message is added, so the result is successful with
                            // an empty Message.
                            Microsoft.Win32.Registry.SetValue(sRegPath,
                            "Enabled", "1", Microsoft.Win32.RegistryValueKind.DWord);
                            res.Message.Add("SQL Server协议Named Piers已启用");
                        }
                    }
                    else
                    {
                        res.IsSuccessful = false;
                        res.Message.Add("无法发现SQL Server协议Named Piers项，修复失败！");
                    }
                }
                else
                {
                    res.IsSuccessful = false;
                    res.Message.Add("无法发现数据库实例，修复Named Piers失败！");
                }
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerNpEnvDetector->Check", ex);
                res.Message.Add(ResManager.LoadKDString("修复SQL Server协议Named Piers项失败", "013004050840", SubSystemType.Tools));
                res.ErrorMessage = ex.Message;
                res.WorkStatus = false;
                // Unlike Check's catch, a repair exception also forces IsSuccessful to false.
                res.IsSuccessful = false;
            }

            return res;
        }

    }
}
