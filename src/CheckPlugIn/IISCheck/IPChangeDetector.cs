/*
 * Compares the IP of the web server with the IP of the middle-tier host named in the web server's
 * KDCom.cfg. The comparison runs only when the web server is the local host. It reads the file as
 * a list of lines, takes the line right after the ";公共组件" marker, and uses the text after its "="
 * as the host name. Both names are resolved with GetHostNameAndIp. Different IPs lead to a manual
 * repair, and Repair returns null.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// IP改变导致IIS不可访问全称“中间层IP改变导致IIS不可访问”
    /// </summary>
    public class IPChangeDetector : AbstractDetector
    {
        /// <summary>
        /// The resolved target. It is set only when deteClass is not empty; otherwise it keeps its
        /// previous value.
        /// </summary>
        private DetectorClass dc;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            if (deteClass.Count > 0)
            {
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                if (ConfigInfo.WebServer_IsLocalHost)
                {
                    string message;
                    string kDComCfg = "";
                    string kDComCfg_hostName = "";
                    //获取web服务器KDCom.cfg文件
                    List<string> list = SystemInfoHelper.GetFileRomte(SystemInfoHelper.GetCFGFilePath(ConfigInfo.WebServer_MachineName, DetectorClass.WebServer), DetectorClass.Local);
                    //获取公共组件地址
                    int num = list.IndexOf(";公共组件");
                    // The component address is expected on the line that follows the marker. For
                    // example, the line "Server=host01" gives the host name "host01".
                    string source_ip = list[num + 1].ToString();
                    kDComCfg_hostName = source_ip.Substring((source_ip.IndexOf("=") + 1));
                    // For both hosts, index 1 of the returned array is taken as the IP, so the two
                    // IPs are compared as strings.
                    string m_hostName_ip = SystemInfoHelper.GetHostNameAndIp(ConfigInfo.WebServer_MachineName)[1];
                    kDComCfg = SystemInfoHelper.GetHostNameAndIp(kDComCfg_hostName)[1];//获取中间层机器IP
                    //中间层地址和本机地址一致
                    if (m_hostName_ip == kDComCfg)
                    {
                        message = "中间层地址与本机地址一致";
                        workResult.Message.Add(message);
                        workResult.IsSuccessful = true;
                        m_repairMode = enu_RepairMode.None;
                    }
                    else
                    {
                        message = "中间层地址与本机地址不一致";
                        workResult.Message.Add(message);
                        workResult.IsSuccessful = false;
                        m_repairMode = enu_RepairMode.Manual;
                    }
                    workResult.WorkStatus = true;
                }
                else
                {
                    // A remote web server's file is not read. The result is a failure with repair
                    // mode None, and the message tells the user where to look by hand.
                    workResult.Message.Add("无法获取远程web服务器的KDCom.cfg文件，请手动在web服务器打开                                            \\Kingdee\\K3ERP\\KDSYSTEM\\KDCom.cfg文件,找到公共组件对应的服务器地址。");
                    workResult.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.None;
                    workResult.WorkStatus = true;
                }
            }
            catch (Exception ex)
            {
                // Clear drops messages added before the exception, so only the failure text
                // remains.
                workResult.Message.Clear();
                workResult.Message.Add("中间层地址与本机器IP是否匹配检测失败。");
                m_repairMode = enu_RepairMode.Manual;
                workResult.IsSuccessful = false;
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
