/*
 * Checks whether a 32-bit SQL Server host with at least 3 GB of memory has /3GB or /PAE set in
 * boot.ini. Check reads memory and platform through xp_msver. Only for a 32-bit platform with 3072
 * MB or more does it enable xp_cmdshell, look for boot.ini on C: or another fixed drive through
 * IsFileExists, and print the file with type. Partition lines after the [operating systems] header
 * that lack the expected switch produce the advice message and manual repair mode. Repair returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 检测Windows && SQL Server是否有扩展内存至3GB或4GB。
    /// </summary>
    public class PAEDetector : AbstractDetector
    {
        /// <summary>
        /// When true, Check turns xp_cmdshell and the advanced-options display back off at the end.
        /// </summary>
        private bool m_cmdShellEnabled = false;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            bool isLocalHost = false;
            if (deteClass.Count > 0)
            {
                isLocalHost = ConfigInfo.GetOptionConfig(deteClass[0]).IsLocalHost;
            }
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add("是否开启3GB或者PAE检测失败。");
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;

                    wrkR.IsSuccessful = false;
                    return wrkR;
                }

                string sqlmsver = "exec master..xp_msver N'PhysicalMemory',N'Platform'";
                string castCanNotIncrease = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，不需要开启/3GB和/PAE。", "013002051550", SubSystemType.Tools);
                string castCanIncrease = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB。{2}请检查BOOT.INI文件（通常路径为c:\\boot.ini）中的配置，内存大于等于3GB小于4GB时，增加/3GB参数，内存大于等于4GB时，增加/PAE参数。{2}示例：{3}，设置完成后重启数据库服务器后生效。{2}注：如果是64-bit系统不需要设置。", "013002051551", SubSystemType.Tools).Replace("\\\\", "\\");
                string castHadChanged = ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，已开启了 {2}。", "013002051552", SubSystemType.Tools);
                string sqlSfile = "";
                DataTable dtmsver = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlmsver).Tables[0];
                if (dtmsver != null && dtmsver.Rows.Count > 0)
                {
                    // Set before the analysis; the outcomes below may overwrite it.
                    this.m_repairMode = enu_RepairMode.Manual;
                    int physicalMemory = 0;
                    string platform = "";
                    foreach (DataRow dr in dtmsver.Rows)
                    {
                        // xp_msver returns one row per requested property; Name is lowercased so
                        // the case labels match whatever casing comes back.
                        switch (dr["Name"].ToString().ToLower())
                        {
                            case "physicalmemory":
                                // The PhysicalMemory Internal_Value is in megabytes, which the 3 *
                                // 1024 comparisons below rely on.
                                physicalMemory = Convert.ToInt32(dr["Internal_Value"]);
                                break;
                            case "platform":
                                // Any Character_Value containing X86 counts as 32-bit; every other
                                // value counts as 64-bit. A missing platform row leaves platform
                                // empty, which leads to the no-change message.
                                if (dr["Character_Value"].ToString().Contains("X86"))
                                {
                                    platform = "32-bit";
                                }
                                else
                                {
                                    platform = "64-bit";
                                }
                                break;
                        }
                    }
                    int i_physicalMemory = physicalMemory;
                    // Only 32-bit hosts with 3072 MB or more need a switch; 2048 MB or any 64-bit
                    // host takes the else branch. For example, 3500 MB selects /3GB and 8192 MB
                    // selects /PAE.
                    if (platform == "32-bit" && i_physicalMemory >= 3 * 1024)
                    {
                        string bootINIElement = "";
                        if (i_physicalMemory >= 3 * 1024 && i_physicalMemory < 4 * 1024)
                        {
                            bootINIElement = "/3GB";
                        }
                        else if (i_physicalMemory >= 4 * 1024)
                        {
                            bootINIElement = "/PAE";
                        }

                        // xp_cmdshell must be enabled before IsFileExists and the type command
                        // below can run.
                        SqlHelper.EnableCmdShell();
                        sqlSfile = "";
                        // C:\boot.ini is tried first. Otherwise each drive letter from
                        // xp_fixeddrives is tried in order, and the first hit wins.
                        if (IsFileExists(@"C:\boot.ini"))
                        {
                            sqlSfile = "exec master..xp_cmdshell N'type c:\\boot.ini'";
                        }
                        else // 检测所有的磁盘。
                        {
                            DataTable fixedDrives = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, "exec master..xp_fixeddrives").Tables[0];
                            foreach (DataRow item in fixedDrives.Rows)
                            {
                                if (IsFileExists(item[0].ToString() + @":\boot.ini"))
                                {
                                    sqlSfile = "exec master..xp_cmdshell N'type " + item[0].ToString().Replace("'", "''") + @":\boot.ini'";
                                    break;
                                }
                            }
                        }

                        if (sqlSfile.Length > 0)
                        {
                            DataTable dt = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlSfile).Tables[0];
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // Only lines after the [operating systems] header are examined, so
                                // the default= entry under [boot loader] is skipped.
                                bool isOperatingSystemsSection = false;
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // Output is uppercased, so the header comparison and the
                                    // switch search both ignore case; bootINIElement is already
                                    // uppercase.
                                    string rowContent = dr["output"].ToString().ToUpper();
                                    if (!isOperatingSystemsSection && rowContent == "[OPERATING SYSTEMS]")
                                    {
                                        isOperatingSystemsSection = true;
                                        continue;
                                    }
                                    // The first partition line lacking the switch ends the scan
                                    // with the advice message. For example, on an 8 GB host, a
                                    // line with /FASTDETECT but no /PAE triggers it.
                                    if (isOperatingSystemsSection && rowContent.Contains("PARTITION") && !rowContent.Contains(bootINIElement))
                                    {
                                        wrkR.Message.Add(string.Format(castCanIncrease, platform, physicalMemory, Environment.NewLine, "multi(0)disk(0)rdisk(0)partition(1)\\WINDOWS=\"Windows Server 2003, Standard\" " + "/PAE"));
                                        this.m_repairMode = enu_RepairMode.Manual;
                                        wrkR.IsSuccessful = false;
                                        break;
                                    }
                                }
                                // An empty message list means no partition line lacked the switch,
                                // including the case where the section had no partition lines at
                                // all.
                                if (wrkR.Message.Count == 0)
                                {
                                    wrkR.Message.Add(string.Format(castHadChanged, (object)platform, (object)physicalMemory, (object)bootINIElement));
                                    this.m_repairMode = enu_RepairMode.None;
                                    wrkR.IsSuccessful = true;
                                }
                            }
                        }
                        else
                        {
                            // Neither C: nor any fixed drive reported by the server had a
                            // boot.ini.
                            wrkR.Message.Add(ResManager.LoadKDString("没有找到启动操作系统的配置文件'BOOT.ini'。", "013002051553", SubSystemType.Tools));
                            this.m_repairMode = enu_RepairMode.Manual;
                            wrkR.IsSuccessful = false;
                        }
                    }
                    else
                    {
                        wrkR.Message.Add(string.Format(castCanNotIncrease, platform, physicalMemory));
                        this.m_repairMode = enu_RepairMode.None;
                        wrkR.IsSuccessful = true;
                    }
                }

                if (!wrkR.IsSuccessful)
                {
                    // The generic failure headline is inserted first so it leads the messages
                    // added above.
                    wrkR.Message.Insert(0, "是否开启3GB或者PAE检测失败。");
                }

                if (this.m_cmdShellEnabled)
                {
                    // xp_cmdshell can only be changed while show advanced options is on; that
                    // option is switched off again afterwards, with RECONFIGURE applying each
                    // step.
                    string sqlcmdShell = @"exec sp_configure 'show advanced options', 1 
                            reconfigure
                            exec sp_configure N'xp_cmdshell', 0
                            reconfigure
                            exec sp_configure 'show advanced options', 0 
                            reconfigure";
                    SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, sqlcmdShell);
                }

                wrkR.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("检测SQL Server的操作系统是否开启了/3GB和/PAE失败。", "013002051554", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.WorkStatus = false;
                wrkR.IsSuccessful = false;
            }

            return wrkR;
        }

        /// <summary>
        /// 检测文件路径是否存在。
        /// </summary>
        /// <param name="filePath">文件路径，可以是本机文件夹、本机文件、远程网络文件夹。</param>
        /// <returns>true：文件或文件夹存在，false：文件或文件夹不存在。</returns>
        private bool IsFileExists(string filePath)
        {
            bool flag = false;
            System.Data.SqlClient.SqlDataReader reader = null;
            try
            {
                // The shell prints true only when the path exists; doubling quotes keeps the path
                // inside the N'...' literal.
                string sqlisfile = "exec master..xp_cmdshell N'if exist " + filePath.Replace("'", "''") + " @echo true'";
                reader = SqlHelper.ExecuteReader(ConfigInfo.ConnectString, CommandType.Text, sqlisfile);
                // xp_cmdshell returns one row per output line, and a single NULL row when nothing
                // is printed, so only a first row reading exactly true counts.
                if (reader.Read() && reader.GetValue(0).ToString() == "true")
                {
                    flag = true;
                }
            }
            finally
            {
                // The reader is closed in finally even when Read throws; the exception still
                // reaches Check's catch.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
            return flag;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
