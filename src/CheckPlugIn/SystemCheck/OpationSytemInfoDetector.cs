/*
 * Reports the operating system name and version of the client, database, application and
 * management machines. Each machine label is paired by index with a DetectorClass. Machines
 * configured as the local host are resolved to Local, and after the first entry a local one is
 * skipped so that the same machine is not reported twice. SystemInfoHelper.GetOpationSystemInfo
 * returns WMI objects whose Name and Version properties fill the messages. Repair returns null.
 */
using System.Collections.Generic;
using System.Management;
namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// 操作系统信息检测
    /// </summary>
    public class OpationSytemInfoDetector : AbstractDetector
    {        
        /// <summary>
        /// 操作系统信息检测
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            try
            {
                string strTemplet = "{0}机器上操作系统{1}版本为{2}";
                string[] arrClass = { "客户端", "数据库服务器", "应用服务器","管理服务器" };
                DetectorClass[] arrDitClass = { DetectorClass.Client, DetectorClass.DataServer, DetectorClass.App, DetectorClass.Manage };
                for (int i = 0; i < arrClass.Length; i++)
                {
                    DetectorClass dc = arrDitClass[i];
                    if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    {
                        dc = DetectorClass.Local;
                    }
                    // The client at i = 0 is always queried. For example, if the database server
                    // is the local host, i = 1 resolves to Local and is skipped.
                    if (i != 0 && dc == DetectorClass.Local)
                    {
                        continue;
                    }
                    ManagementObjectCollection managementObjColl = SystemInfoHelper.GetOpationSystemInfo(dc);

                    foreach (ManagementObject moinfyemation in managementObjColl)
                    {
                        string os= moinfyemation["Name"].ToString();
                        // Name can carry extra text after a '|'. Only the part before the first
                        // '|' is shown.
                        if (os.IndexOf('|') >= 0)
                        {
                            os = os.Substring(0, os.IndexOf('|'));
                        }
                        Wr.Message.Add(string.Format(strTemplet, arrClass[i], os, moinfyemation["Version"].ToString()));
                    }
                }
                Wr.Message.Add("操作系统信息检测正常。");
                Wr.IsSuccessful = true;
                m_repairMode = enu_RepairMode.None;
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.WorkStatus = false;
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = ex.Message;
                Wr.Message.Add("操作系统信息检测失败。");
                m_repairMode = enu_RepairMode.Manual;
            }
            return Wr;
        }

        /// <summary>
        /// 操作系统修正
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            
            return null;
        }
    }
}
