/*
 * Reports whether the database server port is free of other applications, deciding only from
 * ConfigInfo.CanConnectToDataBase. A working connection is taken as the port being usable, and a
 * failed one gives a failure with manual repair. No port number is read or probed, and Repair
 * returns null.
 */
using System;
using System.Collections.Generic;
namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库服务器端口1433或自定义端口是否存在，是否被其他应用程序占用
    /// </summary>
    class SeverPortDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                ///数据库服务器计算机
                DetectorClass dbClass = deteClass[0];
                ///用户选择的是否本机
                bool isLocal = ConfigInfo.GetOptionConfig(dbClass).IsLocalHost;
            }

            try
            {
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.IsSuccessful = false;
                    result.Message.Add("数据库服务器未安装任何数据库或链接数据失败。");
                    m_repairMode = enu_RepairMode.Manual;
                }
                else
                {
                    result.IsSuccessful = true;
                    result.Message.Add("数据库服务器端口未被其他应用程序占用。");
                    m_repairMode = enu_RepairMode.None;
                }

                // WorkStatus is true on both branches, so a connection failure still counts as a
                // completed check.
                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Messages are cleared so that only the failure text is returned when an exception
                // occurs.
                result.Message.Clear();
                result.Message.Add("数据库服务器端口是否被其他应用程序占用检测失败。");
                m_repairMode = enu_RepairMode.Manual;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
