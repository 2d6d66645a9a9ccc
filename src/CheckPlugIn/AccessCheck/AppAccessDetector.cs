/*
 * Checks, on the local machine only, whether the COM+ applications reported by
 * ComplusHelper.GetAppAccessCheck have the enforce-access-checks setting right, and repairs them
 * through ComplusHelper.RepairAppAccessCheck. Check builds a WorkResult whose message names every
 * application whose table entry is the boolean false. It sets IsSuccessful from that list and
 * records in the inherited m_repairMode whether a repair can run automatically. Repair carries no
 * state from Check and applies the helper's fix in a single call. Both methods turn exceptions
 * into a WorkResult with WorkStatus false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    public class AppAccessDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            bool bool_isNeedRepair = false;

            // The target defaults to Local when the list is empty, and only the first entry is
            // looked at. A first entry whose option config says it is the local host is treated as
            // Local, so the local branch below runs for it.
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
                    // Keys are COM+ application names, and a value of the boolean false marks a
                    // wrong setting. An empty table is reported as nothing to check and counts as
                    // success.
                    Hashtable pairs = ComplusHelper.GetAppAccessCheck();

                    if (pairs.Count == 0)
                    {
                        result.Message.Add(ResManager.LoadKDString("不存在需要检测的COM+包。", "013001050861", SubSystemType.Tools));
                        bool_isNeedRepair = false;
                    }
                    else
                    {
                        List<string> listExceptedEntry = new List<string>();

                        // Entries whose value is not a bool are ignored, so only an explicit false
                        // puts an application in the repair list.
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
                            result.Message.Add(ResManager.LoadKDString("所有需要检测的COM+包中[对此应用程序强制进行访问权限检查]属性设置正确。", "013001050871", SubSystemType.Tools));
                            bool_isNeedRepair = false;
                        }
                        else
                        {
                            // Builds the prompt followed by a bracketed, comma-separated list: for
                            // failing apps A and B the message ends with [A, B]. isFirst keeps the
                            // separator off the first name.
                            StringBuilder strApp = new StringBuilder(ResManager.LoadKDString("需要检测的COM+包中[对此应用程序强制进行访问权限检查]属性设置不完全正确，以下COM+包需要修复：", "013001050872", SubSystemType.Tools));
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
                    // A remote target gets only an informational message and counts as success
                    // with no repair, so remote runs never report a failure here.
                    result.Message.Add(ResManager.LoadKDString("该项只支持本机检测。", "013001050879", SubSystemType.Tools));
                    bool_isNeedRepair = false;
                }

                // A needed repair maps to IsSuccessful false. Otherwise the mode is reset to None
                // on every passing run.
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

                // WorkStatus true means the check itself ran to completion, whether or not the
                // setting passed.
                result.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                // When an inner exception is present, its message replaces the outer one in
                // ErrorMessage.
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
                // Repairs through the helper without reading the list built by Check. sName is not
                // used.
                ComplusHelper.RepairAppAccessCheck();

                result.Message.Add(ResManager.LoadKDString("COM+包中[对此应用程序强制进行访问权限检查]属性已成功修复。", "013001050873", SubSystemType.Tools));
                
                result.WorkStatus = true;
                result.IsSuccessful = true;
            }
            catch (System.Exception ex)
            {
                // Unlike Check, only the outer exception message is stored here.
                result.Message.Add(ResManager.LoadKDString("修复COM+包失败。", "013001050870", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }

            return result;
        }
    }
}
