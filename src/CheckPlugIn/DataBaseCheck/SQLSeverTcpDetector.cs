/*
 * Checks whether TCP/IP is enabled for the SQL Server instance named in ConfigInfo.ConnectString,
 * and can enable it by writing the registry. Check derives the instance name from the connection
 * string and maps it to the instance's registry key through Instance Names\SQL. It then reads the
 * Tcp key's Enabled value and stores that key path in subRepairKeyName. Repair writes Enabled = 1
 * to that stored path, so it changes something only after a Check has reached the Tcp key on the
 * same instance. Both methods stop when the database cannot be connected, or when a non-64-bit
 * process targets a remote 64-bit machine.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库服务器TCP/IP协议
    /// </summary>
    public class SQLSeverTcpDetector : AbstractDetector
    {
        /// <summary>
        /// 用于修复的Tcp注册表项
        /// </summary>
        string subRepairKeyName = "";

        /// <summary>
        /// 数据库服务器
        /// </summary>
        DetectorClass dc;


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                ///数据库服务器计算机
                dc = deteClass[0];
                ///用户选择的是否本机
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }

            try
            {
                // Without a database connection the check stops early with WorkStatus true,
                // IsSuccessful false and manual repair.
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.IsSuccessful = false;
                    result.Message.Add("SQL Server服务是否启用TCP/IP检测失败。");
                    result.Message.Add("数据库连接失败。");
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }

                //32位工具不支持远程检测的64位操作系统
                if (WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS64Bits && RegistryHelper.Is64BitSystem(dc) && dc != DetectorClass.Local)
                {
                    // Reached when this process is not 64-bit, the target reports a 64-bit OS and
                    // the target is remote. Local targets are never stopped by this guard.
                    result.IsSuccessful = false;
                    result.Message.Add("32位工具无法获取远程64位系统的注册表信息，检测失败");
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }

                string dbName = "";


                // Takes the first ;-separated segment, such as Data Source=HOST\SQLEXPRESS. The
                // piece after the backslash, SQLEXPRESS, becomes the instance name, and a segment
                // without a backslash means the default instance MSSQLSERVER.
                dbName = ConfigInfo.ConnectString.Split(';')[0];
                if (dbName.IndexOf("\\") >= 0)
                {
                    dbName = dbName.Split('\\')[1];
                }
                else
                {
                    dbName = "MSSQLSERVER";
                }
                // The value under this key that is named after the instance holds the instance's
                // own key name, which is then used to build the Tcp path.
                string keyName = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";
                string dbKey = "";
                if (dc == DetectorClass.Local)
                {
                    dbKey = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, keyName, dbName).ToString();

                }
                else
                {
                    dbKey = RegistryHelper.GetRemoteRegistryValue(
                        RegistryHive.LocalMachine, keyName, dbName,
                        RegistryValueKind.String,dc).ToString();
                }

                // An empty lookup means there is no matching instance entry. It is reported as a
                // failed check with manual repair.
                if (string.IsNullOrEmpty(dbKey))
                {
                    result.IsSuccessful = false;
                    result.Message.Add("SQL Server服务是否启用TCP/IP检测失败。");
                    result.Message.Add(string.Format("数据库实例名[{0}]未找到对应途径。", dbName));
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }


                // Trim removes any whitespace around the stored key name before it is placed in
                // the path.
                keyName = @"SOFTWARE\Microsoft\Microsoft SQL Server\" + dbKey.Trim() + @"\MSSQLServer\SuperSocketNetLib\Tcp";


                if (dc == DetectorClass.Local)
                {
                    dbKey = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, keyName, "Enabled").ToString();
                }
                else
                {
                    // Both branches are compared as text, so only a value whose string form is 1
                    // counts as enabled.
                    dbKey = RegistryHelper.GetRemoteRegistryValue(
                        RegistryHive.LocalMachine, keyName, "Enabled",
                        RegistryValueKind.DWord,dc).ToString();
                }
                

                // Saved before the comparison so that a later Repair writes to exactly this key.
                // It is stored even when TCP/IP is already enabled.
                subRepairKeyName = keyName;
                if (dbKey == "1")
                {
                    result.Message.Add(string.Format("数据库实例名[{0}]已启用TCP/IP协议。", dbName));
                    m_repairMode = enu_RepairMode.None;
                    result.IsSuccessful = true;
                    result.WorkStatus = true;
                    return result;
                }
                else
                {
                    result.Message.Add(string.Format("数据库实例名[{0}]未启用TCP/IP协议。", dbName));
                    // A disabled or differently valued Enabled entry is the only case that offers
                    // Auto repair.
                    m_repairMode = enu_RepairMode.Auto;
                    result.IsSuccessful = false;
                    result.WorkStatus = true;
                    return result;

                }

            }
            catch (Exception ex)
            {
                // Clear drops any messages added before the exception, so only the failure text
                // remains.
                result.Message.Clear();
                result.Message.Add("SQL Server服务是否启用TCP/IP检测失败。");
                m_repairMode = enu_RepairMode.Manual;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();

            try
            {
                // Repair first confirms through ServiceHelper that SQL Server is installed on dc,
                // then repeats Check's connection and bitness guards.
                if (string.IsNullOrEmpty(ServiceHelper.SqlServerVesion(dc)))
                {
                    result.IsSuccessful = false;
                    result.Message.Add("数据库服务器未安装Microsoft SQL Server版本。");
                    result.WorkStatus = true;
                    return result;
                }
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.IsSuccessful = false;
                    result.Message.Add("SQL Server服务是否启用TCP/IP修复失败。");
                    result.Message.Add("数据库连接失败。");
                    result.WorkStatus = true;
                    return result;
                }
                //32位工具不支持远程检测的64位操作系统
                if (WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS64Bits && RegistryHelper.Is64BitSystem(dc) && dc != DetectorClass.Local)
                {
                    result.IsSuccessful = false;
                    result.Message.Add("32位工具无法获取修改64位系统的注册表信息，修复失败");
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }

                // Empty when Check has not run or stopped before reaching the Tcp key. The write
                // is then skipped, and the lines after this block still run.
                if (!string.IsNullOrEmpty(subRepairKeyName))
                {

                    if (dc == DetectorClass.Local)
                    {
                        // Sets Enabled to the DWORD 1. SQL Server reads its network protocol
                        // settings when the service starts, so a running instance picks this up
                        // only after a restart.
                        RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, subRepairKeyName, "Enabled", 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        RegistryHelper.SetRemoteRegistryValue(RegistryHive.LocalMachine, subRepairKeyName,
                            "Enabled", 1,
                            RegistryValueKind.DWord,dc);
                    }
                }

                result.Message.Add("已成功修复SQL Server服务是否启用TCP/IP。");
                result.IsSuccessful = true;
                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.Message.Clear();
                result.Message.Add("SQL Server服务是否启用TCP/IP修复失败。");
                m_repairMode = enu_RepairMode.Manual;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }

            return result;
        }
    }
}
