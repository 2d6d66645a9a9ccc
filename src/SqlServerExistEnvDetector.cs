/*
 * Detects whether SQL Server is installed by looking for the InstalledInstances value under the
 * SQL Server key in HKEY_LOCAL_MACHINE. Only the presence of the value counts, not its contents.
 * Installation is not automated here: the repair mode stays Manual and Repair returns null.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 数据库环境修复类
    /// </summary>
    public class SqlServerExistEnvDetector : AbstractEnvDetector
    {
         public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "SQL";
            m_repairMode = EnuEnvRepairMode.Manual;
            //手工修复时的描述
            sManualDesc = "SQL Server未安装，请手动修复！";
            
        }

         public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
           
            WorkResult rs = new WorkResult();
            try
            {
                // Registry.GetValue returns null when the key is missing. With null as the
                // default, it also returns null when the value is missing, so either case reports
                // not installed. An existing but empty value still counts as installed.
                if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft SQL Server", "InstalledInstances", null) != null)
                {
                    rs.IsSuccessful = true;
                    rs.Message.Add("SQL Server已安装");
                }
                else
                {
                    rs.IsSuccessful = false;
                    rs.Message.Add("SQL Server未安装");

                }
                rs.WorkStatus = true;
                 // The mode is set back to Manual on both the normal path and the exception path.
                 m_repairMode= EnuEnvRepairMode.Manual;

            }
            catch (Exception ex)
            {
                LogHelper.Error("SqlServerExistEnvDetector->Check", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查SQL Server是否安装发生错误:" + ex;
                //手工修复,不允许修复
                m_repairMode= EnuEnvRepairMode.Manual;
            }
            return rs;     
            
        }

         public override WorkResult Repair(List<EnvDetectorClass> deteClass)
         {
             // There is no automated installation, so callers receive null instead of a
             // WorkResult.
             return null;
         }
    }
}
