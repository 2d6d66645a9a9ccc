/*
 * Checks whether a 32-bit SQL Server host with 3072 MB or more of memory has /3GB or /PAE set in
 * boot.ini. It reads memory and platform with xp_msver and chooses the needed switch from the
 * memory size. It then enables xp_cmdshell and uses it to find boot.ini, first on C: and then on
 * the drives from xp_fixeddrives, and types the file. Any partition line in the [operating
 * systems] section without the switch fails the check with Manual repair. A 64-bit host, or one
 * under 3072 MB, passes without boot.ini being read. Repair returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// PAE检测插件
    /// </summary>
    public class PAEDetector : AbstractDetector
    {
        /// <summary>
        /// When true, Check turns xp_cmdshell and the advanced options back off before it finishes.
        /// </summary>
        bool m_cmdShellEnabled = false;//是否需要禁用xp_cmdshell回退
        /// <summary>
        /// 检测数据库服务器是否开启了/3GB或/PAE
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName">检测名称</param>
        /// <returns>检测结果</returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            if (deteClass.Count > 0)
            {
                DetectorClass dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                // Without a database connection no query runs. WorkStatus is not set on this early
                // return.
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    Wr.Message.Add("是否开启3GB或者PAE检测失败。");
                    Wr.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.IsSuccessful = false;
                    return Wr;
                }
                // xp_msver returns one row per requested item. The Name, Internal_Value and
                // Character_Value columns are read below.
                string sql = "exec master..xp_msver N'PhysicalMemory',N'Platform'";
                string tip = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，不需要开启/3GB和/PAE。", "013002051550", SubSystemType.Tools);
                // Placeholders: {0} is the platform, {1} the memory in MB, {2} a line break and
                // {3} an example boot line. Doubled backslashes in the resource text are reduced
                // to one.
                string tip1 = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB。{2}请检查BOOT.INI文件（通常路径为c:\\boot.ini）中的配置，内存大于等于3GB小于4GB时，增加/3GB参数，内存大于等于4GB时，增加/PAE参数。{2}示例：{3}，设置完成后重启数据库服务器后生效。{2}注：如果是64-bit系统不需要设置。", "013002051551", SubSystemType.Tools).Replace("\\\\", "\\");
                string tip2 = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，已开启了 {2}。", "013002051552", SubSystemType.Tools);
                string opt = "";
                DataTable result = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sql).Tables[0];
                if (result != null && result.Rows.Count > 0)
                {
                    // Manual stays in effect unless a branch below settles the result otherwise.
                    m_repairMode = enu_RepairMode.Manual;
                    int aware = 0;
                    string os = "";
                    foreach (DataRow row in result.Rows)
                    {
                        switch (row["Name"].ToString().ToLower())
                        {
                            case "physicalmemory"://物理内存
                                // The value is taken as megabytes, matching the MB in the messages
                                // and the 3072/4096 limits.
                                aware = Convert.ToInt32(row["Internal_Value"]);
                                break;
                            case "platform"://操作系统架构
                                // Any Character_Value without "X86" is treated as 64-bit.
                                if (row["Character_Value"].ToString().Contains("X86"))
                                {
                                    os = "32-bit";
                                }
                                else
                                {
                                    os = "64-bit";
                                }
                                break;
                        }
                    }
                    int ram_i = aware;
                    // For a 32-bit host, 3584 MB chooses /3GB and 8192 MB chooses /PAE. A 64-bit
                    // host, or 2048 MB, goes to the else branch and passes.
                    if (os == "32-bit" && ram_i >= 3072)
                    {
                        if (ram_i >= 3072 && ram_i < 4096)
                        {
                            opt = "/3GB";
                        }
                        else if (ram_i >= 4096)
                        {
                            opt = "/PAE";
                        }

                        //调用命令行查询是否有/3GB和/PAE
                        SqlHelper.EnableCmdShell();//开启支持
                        string cmd = "";
                        if (IsFileExists("C:\\boot.ini"))
                        {
                            cmd = "exec master..xp_cmdshell N'type c:\\boot.ini'";
                        }
                        else
                        {
                            // xp_fixeddrives lists drive letters in the first column. The first
                            // drive holding boot.ini is used.
                            DataTable dtFileNames = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, "exec master..xp_fixeddrives").Tables[0];
                            foreach (DataRow rowTemp in dtFileNames.Rows)
                            {
                                if (IsFileExists(rowTemp[0].ToString() + ":\\boot.ini"))
                                {
                                    // Single quotes in the drive text are doubled to keep the
                                    // N'...' literal intact.
                                    cmd = "exec master..xp_cmdshell N'type " + rowTemp[0].ToString().Replace("'", "''") + ":\\boot.ini'";
                                    break;
                                }
                            }
                        }
                        if (cmd.Length > 0)
                        {
                            DataTable runResult = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, cmd).Tables[0];
                            if (runResult != null && runResult.Rows.Count > 0)
                            {
                                bool start = false;
                                foreach (DataRow runRow in runResult.Rows)
                                {
                                    // xp_cmdshell returns each line of the command's output in the
                                    // output column. Lines are upper-cased so the matches below
                                    // ignore case.
                                    string row = runRow["output"].ToString().ToUpper();
                                    // Scanning starts after the [OPERATING SYSTEMS] header. The
                                    // first partition line lacking opt adds the guidance message
                                    // and ends the scan.
                                    if (!start && row == "[OPERATING SYSTEMS]")//开始行
                                    {
                                        start = !start;
                                    }
                                    else if (start && row.Contains("PARTITION") && !row.Contains(opt))
                                    {
                                        Wr.Message.Add(string.Format(tip1, os, aware, Environment.NewLine, "multi(0)disk(0)rdisk(0)partition(1)\\WINDOWS=\"Windows Server 2003, Standard\" /PAE"));
                                        m_repairMode = enu_RepairMode.Manual;
                                        Wr.IsSuccessful = false;
                                        break;
                                    }
                                }
                                // The list is empty only if no failing line was found, so the
                                // check passes with tip2.
                                if (Wr.Message.Count == 0)
                                {
                                    Wr.Message.Add(string.Format(tip2, os, aware, opt));
                                    m_repairMode = enu_RepairMode.None;
                                    Wr.IsSuccessful = true;
                                }
                            }
                        }
                        else
                        {
                            Wr.Message.Add(ResManager.LoadKDString("没有找到启动操作系统的配置文件'BOOT.ini'。", "013002051553", SubSystemType.Tools));
                            m_repairMode = enu_RepairMode.Manual;
                            Wr.IsSuccessful = false;
                        }
                    }
                    else
                    {
                        Wr.Message.Add(string.Format(tip, os, aware));
                        m_repairMode = enu_RepairMode.None;
                        Wr.IsSuccessful = true;
                    }
                }
                // When the check failed, a header line is put ahead of the details.
                if (!Wr.IsSuccessful)
                {
                    Wr.Message.Insert(0, "是否开启3GB或者PAE检测失败。");
                }
                if (m_cmdShellEnabled)
                {
                    string sqlCmd = @"exec sp_configure 'show advanced options', 1 
                            reconfigure
                            exec sp_configure N'xp_cmdshell', 0
                            reconfigure
                            exec sp_configure 'show advanced options', 0 
                            reconfigure";
                    SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, sqlCmd);
                }
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.Message.Add(ResManager.LoadKDString("检测SQL Server的操作系统是否开启了/3GB和/PAE失败。", "013002051554", SubSystemType.Tools));
                Wr.ErrorMessage = ex.Message;
                Wr.WorkStatus = false;
                Wr.IsSuccessful = false;
            }
            return Wr;
        }
        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>文件存在标识</returns>
        private bool IsFileExists(string filePath)
        {
            bool result = false;
            SqlDataReader reader = null;
            try
            {
                // "if exist ... @echo true" prints true only when the file exists, and the first
                // output row is compared with "true". A null path is turned into an empty string.
                string cmd = "exec master..xp_cmdshell N'if exist " + (filePath ?? "").Replace("'", "''") + " @echo true'";
                reader = SqlHelper.ExecuteReader(ConfigInfo.ConnectString, CommandType.Text, cmd);
                if (reader.Read() && reader.GetValue(0).ToString() == "true")
                {
                    result = true;
                }
            }
            finally
            {
                // The reader is closed here even when the query throws, before the exception
                // propagates.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// PAE修正
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
