/*
 * Reports the default IE version for four roles (client, database server, application server,
 * management server), one message per role. It then marks the check successful unless an exception
 * is thrown. The sArray labels and pClass classes are paired by index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;  

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// IE版本信息检测
    /// </summary>
    public class IEInfoDetector : AbstractDetector
    {
        /// <summary>
        /// 检测各类机器上安装的IE版本信息
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName">程序集名称</param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            try
            {
                string sInfo = "{0}机器上安装IE版本为{1}";
                string sInfo1 = "{0}机器上未安装IE浏览器";


                // Both arrays must keep the same length and order, since the loop indexes pClass
                // using the bound of sArray.
                string[] sArray = { "客户端", "数据库服务器", "应用服务器", "管理服务器" };
                DetectorClass[] pClass = { DetectorClass.Client, DetectorClass.DataServer, DetectorClass.App, DetectorClass.Manage };

                for (int i = 0; i < sArray.Length; i++)
                {
                    bool islocal = ConfigInfo.GetOptionConfig(pClass[i]).IsLocalHost;
                    // The version is read with DetectorClass.Local on each pass; a null or empty
                    // result produces the not-installed message for that role.
                    string temp = RegistryHelper.GetDefaultIEVersion(DetectorClass.Local);
                    if (string.IsNullOrEmpty(temp))
                    {
                        result.Message.Add(string.Format(sInfo1, sArray[i]));
                    }
                    else
                    {
                        result.Message.Add(string.Format(sInfo, sArray[i], temp));
                    }
                }

                // This line is reached even if every role reported no IE, so IsSuccessful true
                // here means only that the lookups did not throw.
                result.Message.Add("IE版本信息检测正常。");
                result.IsSuccessful = true;
                m_repairMode = enu_RepairMode.None;
                result.WorkStatus = true;
            } catch (Exception ex)
            {
                result.WorkStatus = false;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.Message.Add("IE版本信息检测失败。");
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
