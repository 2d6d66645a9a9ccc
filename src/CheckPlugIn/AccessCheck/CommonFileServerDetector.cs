/*
 * Checks whether the CommonFileServer folder under the K3Cloud install path can be reached on the
 * target machine, using WMI for the FTP service and the registry for the install path. Check walks
 * a chain of conditions: the FTP service exists, it is not stopped, the registry Path value is
 * non-empty and the folder exists. Any broken link leaves checkResult true, which is reported as a
 * failure with manual repair. The target is kept in the field dc between calls, and Repair returns
 * null, so no automatic fix is offered.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    public  class CommonFileServerDetector : AbstractDetector
    {
        /// <summary>
        /// Written by Check only when deteClass is non-empty. With an empty list, the value from an
        /// earlier call or the enum default is used.
        /// </summary>
        DetectorClass dc;

        public override WorkResult Check(List<DetectorClass> deteClass,string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
               dc = deteClass[0];
               
                //去掉对本机的引用
               if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
               {
                   dc = DetectorClass.Local;
               }
            }

            try
            {
                // True means not correct. Only finding the folder sets it to false.
                bool checkResult = true;
                ///获取FTP服务
                ManagementObject FTP = ServiceHelper.GetServiceInstance("MSFtpsvc",dc);
                if(FTP==null)
                {
                    result.Message.Add("FTP服务不存在或未安装。");
                    checkResult = true;
                }
                else
                {
                    // WMI's State text is lowercased, so any casing of Stopped is caught. A
                    // service in any other state goes on to the path lookup.
                    if (FTP["State"].ToString().ToLower() == "stopped")
                    {
                        result.Message.Add("FTP服务已停止。");
                        checkResult = true;
                    }
                    else
                    {
                        string K3CloudPath = "";
                        string keyName = @"SOFTWARE\kingdee\K3Cloud";
                        if (dc == DetectorClass.Local)
                        {
                            // ToString is called directly on the helper's return value, so a null
                            // result would throw and be reported by the catch block.
                            K3CloudPath = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, keyName, "Path").ToString();
                        }
                        else
                        {
                            K3CloudPath = RegistryHelper.GetRemoteRegistryValue(
                                Microsoft.Win32.RegistryHive.LocalMachine, keyName, "Path",
                                Microsoft.Win32.RegistryValueKind.String,dc).ToString();
                        }
                        if (string.IsNullOrEmpty(K3CloudPath))
                        {
                            result.Message.Add("K3Cloud未安装。");
                            checkResult = true;
                        }
                        else
                        {
                           
                            // The folder tested is Path plus \CommonFileServer; for example,
                            // D:\K3Cloud gives D:\K3Cloud\CommonFileServer.
                            if (SystemInfoHelper.IsDirectoryExists(K3CloudPath + @"\CommonFileServer",dc))
                            {
                                checkResult = false;
                            }
                        }
                    }
                }

                if (checkResult) //不正确
                {
                    result.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                    // Inserting at index 0 puts the summary before the detail message added above.
                    result.Message.Insert(0,"CommonFileServer未能访问，请检查是否存在！");
                }
                else
                {
                    result.IsSuccessful = true;
                    m_repairMode = enu_RepairMode.None;
                    result.Message.Insert(0,"CommonFileServer访问正常！");         
                }

                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.Message.Add("CommonFileServer访问检测异常。");
                // An exception also selects manual repair, so the caller sees the same mode as for
                // a failed check.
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
