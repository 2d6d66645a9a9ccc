/*
 * Reports the target machine's Windows edition, its service pack if one is recorded, and a
 * deduplicated list of installed hotfix names, all as WorkResult messages. The target is chosen in
 * dc as WinAppServerDetector does: the first list entry, switched to Local when that entry is
 * configured as the local host. The check passes unless a lookup throws. In that case the
 * exception text is kept and the result fails.
 */
using K3CloudAssistant.Common;
using K3CloudAssistant.Common.CheckPlugIn.AccessCheck;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    public class WinSPDetector : AbstractDetector
    {
        private DetectorClass dc;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult rr = new WorkResult();
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                Hashtable oSysInfo = ComplusHelper.GetOSVersion(dc);
                // The `as string` cast yields null when the SP entry is missing or is not a
                // string, which selects the message without a patch name.
                string objSP = oSysInfo["SP"] as string;
                string sOsName = ComplusHelper.GetOSName(dc);
                if (!string.IsNullOrEmpty(objSP))
                {
                    rr.Message.Add(string.Format(ResManager.LoadKDString("目标机器的操作系统为 {0}，且已安装[{1}]补丁。", "013001051021", SubSystemType.Tools), sOsName, objSP));
                }
                else
                {
                    rr.Message.Add(string.Format(ResManager.LoadKDString("目标机器的操作系统为 {0}。", "013001051022", SubSystemType.Tools), sOsName));
                }
                List<string> arrPatches = ComplusHelper.GetHotFix(dc);
                // A null or empty hotfix list adds no patch message at all, while a list whose
                // entries are all skipped still adds the heading with empty brackets.
                if (arrPatches != null && arrPatches.Count > 0)
                {
                    StringBuilder sbMsg = new StringBuilder();
                    sbMsg.Append(ResManager.LoadKDString("详细的补丁如下：", "013001051544", SubSystemType.Tools));
                    sbMsg.Append("[");
                    bool isFirst = true;
                    List<string> addedPatches = new List<string>();
                    // Matches names ending in a hyphen or underscore followed by V or v and
                    // digits, such as a -v2 suffix; such names are kept whole instead of being
                    // cut.
                    var re = new Regex(@"^.+[-_][Vv]\d+$");
                    foreach (string item in arrPatches)
                    {
                        if (string.Compare(item, "ServicePackUninstall", true) == 0)
                        {
                            continue;
                        }
                        int indexA = item.IndexOf('-');
                        int indexB = item.IndexOf('_');
                        int index = -1;
                        // index is the later of the first '-' and the first '_'. For
                        // KB958655-v2-x86 it is 8, giving KB958655, so variants of one update
                        // collapse into one name.
                        index = indexA > indexB ? indexA : indexB;
                        string tPatch = item;
                        if (index >= 0 && !re.IsMatch(item))
                        {
                            tPatch = tPatch.Substring(0, index);
                        }
                        //有相同的跳过
                        if (addedPatches.Contains(tPatch)) 
                        {
                            continue;
                        }
                        else
                        {
                            // isFirst keeps the ", " separator off the first name appended.
                            if (isFirst)
                            {
                                isFirst = !isFirst;
                            }
                            else
                            {
                                sbMsg.Append(", ");
                            }
                            addedPatches.Add(tPatch);
                            sbMsg.Append(tPatch);
                        }
                    }
                    sbMsg.Append("]");
                    rr.Message.Add(sbMsg.ToString());
                }
                m_repairMode = enu_RepairMode.None;
                rr.IsSuccessful = true;
                rr.WorkStatus = true;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    rr.ErrorMessage = e.InnerException.Message;
                }
                else
                {
                    rr.ErrorMessage = e.Message;
                }
                rr.Message.Add(ResManager.LoadKDString("检测操作系统失败。", "013001050865", SubSystemType.Tools));
                rr.WorkStatus = false;
                rr.IsSuccessful = false;
            }
            return rr;
        }

        public override WorkResult Repair(string sName)
        {
            return new WorkResult();
        }
    }
}
