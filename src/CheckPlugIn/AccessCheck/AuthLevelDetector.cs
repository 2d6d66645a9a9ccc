/*
 * Checks, on the local machine only, the authentication level and impersonation level of the COM+
 * applications returned by ComplusHelper.GetAuthLevel, and fixes them with
 * ComplusHelper.RepairAuthLevel. The flow matches the access-check detector. It resolves the
 * target from the first DetectorClass, collects the applications whose table value is the boolean
 * false and reports them in one message. It then sets IsSuccessful and the inherited m_repairMode
 * from the outcome. Repair uses none of the results gathered by Check, and exceptions in either
 * method become a WorkResult with WorkStatus false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    public class AuthLevelDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            bool bool_isNeedRepair = false;

            // Only deteClass[0] matters. An empty list leaves the target as Local, and a first
            // entry configured as the local host is collapsed to Local.
            DetectorClass dc = DetectorClass.Local;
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
                if (dc == DetectorClass.Local)
                {
                    // The table holds one entry per COM+ application name. An empty table yields a
                    // success message without any repair.
                    Hashtable pairs = ComplusHelper.GetAuthLevel();

                    if (pairs.Count == 0)
                    {
                        result.Message.Add(ResManager.LoadKDString("不存在需要检测的COM+包。", "013001050861", SubSystemType.Tools));
                        bool_isNeedRepair = false;
                    }
                    else
                    {
                        List<string> listExceptedEntry = new List<string>();

                        // A value that is not a bool is skipped, so only an explicit false marks
                        // an application for repair.
                        foreach (string key in pairs.Keys)
                        {
                            ///不符合规则
                            if (pairs[key] is bool && !((bool)pairs[key]))
                            {
                                listExceptedEntry.Add(key);
                            }

                        }

                        if (listExceptedEntry.Count == 0)
                        {
                            result.Message.Add(ResManager.LoadKDString("所有需要检测的COM+包中[调用的身份验证级别]和[模拟级别]属性设置正确。", "013001050874", SubSystemType.Tools));
                            bool_isNeedRepair = false;
                        }
                        else
                        {
                            // Appends the failing names in brackets separated by a comma and a
                            // space, for example [AppOne, AppTwo]. isFirst prevents a leading
                            // separator.
                            StringBuilder strApp = new StringBuilder(ResManager.LoadKDString("需要检测的COM+包中[调用的身份验证级别]和[模拟级别]属性设置不完全正确，以下COM+包需要修复：", "013001050875", SubSystemType.Tools));
                            bool isFirst = true;
                            strApp.Append("[");

                            foreach (string appName in listExceptedEntry)
                            {
                                if (!isFirst)
                                {
                                    strApp.Append(", ");
                                }
                                else
                                {
                                    isFirst = false;
                                }

                                strApp.Append(appName);
                            }

                            strApp.Append("]");

                            result.Message.Add(strApp.ToString());

                            bool_isNeedRepair = true;
                        }
                    }
                }
                else
                {
                    // Remote targets are not inspected. They get a notice and count as success
                    // with repair mode None.
                    result.Message.Add(ResManager.LoadKDString("该项只支持本机检测。", "013001050879", SubSystemType.Tools));
                    bool_isNeedRepair = false;
                }

                // Passing runs reset m_repairMode to None, and failing local runs set Auto so
                // Repair can be offered.
                if (bool_isNeedRepair)
                {
                    if (dc == DetectorClass.Local)
                    {
                        m_repairMode = enu_RepairMode.Auto;
                    }
                    else
                    {
                        m_repairMode = enu_RepairMode.Manual;
                    }
                    result.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    result.IsSuccessful = true;
                }

                // Set on every path that got here without an exception, whether or not the check
                // passed.
                result.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                // ErrorMessage takes the inner exception's message when one exists, and the outer
                // message otherwise.
                if (ex.InnerException != null)
                {
                    result.ErrorMessage = ex.InnerException.Message;
                }
                else
                {
                    result.ErrorMessage = ex.Message;
                }
                result.Message.Add(ResManager.LoadKDString("检测COM+包失败。", "013001050868", SubSystemType.Tools));
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();
            try
            {
                // Applies the fix to whatever the helper selects. sName and the list from Check
                // are not consulted.
                ComplusHelper.RepairAuthLevel();
                
                result.Message.Add(ResManager.LoadKDString("COM+包中[调用的身份验证级别]和[模拟级别]属性已成功修复。", "013001050876", SubSystemType.Tools));
                result.WorkStatus = true;
                result.IsSuccessful = true;
            }
            catch (System.Exception ex)
            {
                // Only the outer exception message is kept when a repair fails.
                result.Message.Add(ResManager.LoadKDString("修复COM+包失败。", "013001050870", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }

            return result;
        }
    }
}
