/*
 * Checks that the hosts file on the application or database server contains the other server's
 * address. The first detector class picks the side: a local WebServer reads its own hosts file,
 * and DataServer reads its file locally or through SqlHelper when remote. Any other case reports
 * that the remote file can't be fetched. The peer's address comes from
 * SystemInfoHelper.GetHostNameAndIp and is matched against each line by CheckIPAndMachineName.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// Hosts配置检测
    /// </summary>
    public class HostsFileDetector : AbstractDetector
    {
        /// <summary>
        /// Holds the side chosen by Check; as a field it keeps its value between calls, so an empty
        /// deteClass reuses the previous choice or the enum's default.
        /// </summary>
        private DetectorClass dc;


        private bool CheckIPAndMachineName(List<string> fileRomte, string ip)
        {
            bool flag = false;
            foreach (string st in fileRomte)
            {
                if (st.IndexOf(ip) >= 0)
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// 检测应用服务器与数据库服务器的Hosts文件是否已增加对方的IP与机器名
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName">程序集名称</param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if ((deteClass).Count > 0)
            {
                dc= (deteClass)[0];
            }
            try
            {
                string ip = "";
                // This branch runs only when the web server is the local host; a remote web server
                // falls through to the final else.
                if (dc == DetectorClass.WebServer && ConfigInfo.WebServer_IsLocalHost) //应用服务器检测
                {
                    List<string> fileLoadl = SystemInfoHelper.GetFileRomte(SystemInfoHelper.GetHostsFilePath(ConfigInfo.WebServer_MachineName, DetectorClass.WebServer), DetectorClass.Local);
                    // Index 1 of the returned array is taken as the address to search for.
                    ip = SystemInfoHelper.GetHostNameAndIp(ConfigInfo.DataServer_MachineName)[1];
                    if (CheckIPAndMachineName(fileLoadl, ip))
                    {
                        result.Message.Add("应用服务器Hosts文件已增加数据库服务器IP与机器名。");
                        result.IsSuccessful = true;
                        m_repairMode = enu_RepairMode.None;
                    }
                    else
                    {
                        result.Message.Add("应用服务器Hosts文件未增加数据库服务器IP与机器名。");
                        result.IsSuccessful = false;
                        m_repairMode = enu_RepairMode.Manual;
                    }
                }
                else if(dc == DetectorClass.DataServer)//数据库检测
                {
                    string path = SystemInfoHelper.GetHostsFilePath(ConfigInfo.DataServer_MachineName, DetectorClass.DataServer);
                    List<string> fileLoadl = new List<string>();
                    if (ConfigInfo.DataServer_IsLocalHost)
                    {
                        fileLoadl = SystemInfoHelper.GetFileRomte(path, DetectorClass.Local);
                    }
                    else
                    {
                        // A remote hosts file is read over the database connection, so without one
                        // the method returns early with WorkStatus true but IsSuccessful false.
                        if (!ConfigInfo.CanConnectToDataBase)
                        {
                            result.Message.Add("数据库服务器Hosts文件配置检测失败。");
                            result.Message.Add("数据库连接失败，请检查数据库设置是否正确。");
                            result.IsSuccessful = false;
                            m_repairMode = enu_RepairMode.Manual;
                            result.WorkStatus = true;
                            return result;
                        }
                        fileLoadl = SqlHelper.GetHostByDataServer(path);
                    }
                    // Here the web server's address is looked up, the reverse of the WebServer
                    // branch.
                    ip = SystemInfoHelper.GetHostNameAndIp(ConfigInfo.WebServer_MachineName)[1];
                    if (CheckIPAndMachineName(fileLoadl, ip))
                    {
                        result.Message.Add("数据库服务器Hosts文件已增加应用服务器IP与机器名。");
                        result.IsSuccessful = true;
                        m_repairMode = enu_RepairMode.None;
                    }
                    else
                    {
                        result.Message.Add("数据库服务器Hosts文件未增加应用服务器IP与机器名。");
                        result.IsSuccessful = false;
                        m_repairMode = enu_RepairMode.Manual;
                    }
                }
                else
                {
                    result.Message.Add("无法获取远程web服务器的Hosts文件，请手动在web服务器打开Hosts文件与数据库服务器地址对比");
                    result.IsSuccessful = false;
                    // This branch sets m_repairMode to None while leaving IsSuccessful false.
                    m_repairMode = enu_RepairMode.None;
                }
                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.WorkStatus = false;
                result.ErrorMessage = ex.Message;
                result.Message.Add("Hosts配置检测失败。");
                result.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }


    }
}
