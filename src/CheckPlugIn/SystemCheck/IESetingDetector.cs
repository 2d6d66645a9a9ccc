/*
 * Checks three Internet Settings values for zone 3 under HKEY_CURRENT_USER, on the local machine
 * or a remote one, and can reset the ones it finds disabled. Check resolves the target into dc and
 * reads each value. It records every value equal to "3" in m_lstRepair and picks Auto repair when
 * any was found. Repair then writes "0" to exactly those values on the same target. Both methods
 * share dc and m_lstRepair, so Repair has to follow a Check on the same instance.
 */
using Microsoft.Win32;
using System.Collections.Generic;
namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// IE安全设置监测插件
    /// </summary>
    public class IESetingDetector : AbstractDetector
    {

        /// <summary>
        /// 检测类型
        /// </summary>
        DetectorClass dc;
        /// <summary>
        /// Value names the last Check found set to "3". Repair rewrites only these names and leaves
        /// every other value alone.
        /// </summary>
        List<string> m_lstRepair;//某些项设置需要修复
        /// <summary>
        /// 检测IE安全设置中的禁止项
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName">检测名称</param>
        /// <returns>检测结果</returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            if (deteClass.Count > 0)
            {
                // Only the first entry is used. It is switched to Local when its configuration is
                // the local host, which selects the local registry calls below. With an empty
                // list, dc keeps whatever the previous Check left in it.
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                // Recreated on every Check, so Repair never acts on names found by an earlier run.
                m_lstRepair = new List<string>();
                string regRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
                string value = "";
                // These value names are read in order. kys maps each one to the label used in its
                // message line.
                string[] keys = { "1400", "1402", "2200" };
                IDictionary<object, object> kys = new Dictionary<object, object>();
                kys.Add(keys[0], "[活动脚本编写]");
                kys.Add(keys[1], "[Java 小程序脚本编写]");
                kys.Add(keys[2], "[文件下载自动提示]");
                for (int i = 0; i < keys.Length; i++)
                {
                    if (dc == DetectorClass.Local)
                    {
                        value = RegistryHelper.GetLocalRegistryValue(Registry.CurrentUser, regRoot, keys[i]).ToString();
                    }
                    else
                    {
                        value = RegistryHelper.GetRemoteRegistryValue(RegistryHive.CurrentUser, regRoot, keys[i], RegistryValueKind.String, dc).ToString();
                    }
                    // "3" is reported as disabled (禁止) and anything else as allowed. For example,
                    // if 1400 reads "3" and the other two read "0", m_lstRepair holds only "1400"
                    // and the check fails with Auto repair.
                    if (value == "3")
                    {
                        m_lstRepair.Add(keys[i]);
                        Wr.Message.Add(string.Format("{0}禁止", kys[keys[i]]));
                    }
                    else
                    {
                        Wr.Message.Add(string.Format("{0}允许", kys[keys[i]]));
                    }
                }
                if (m_lstRepair.Count == 0)
                {
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;

                }
                else
                {
                    m_repairMode = enu_RepairMode.Auto;
                    // The summary line is put ahead of the per-value lines that were added in the
                    // loop.
                    Wr.Message.Insert(0, "IE安全设置存在禁止项。");
                    Wr.IsSuccessful = false;
                }
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = ex.Message;
                Wr.Message.Add("IE安全设置检测失败。");
                Wr.WorkStatus = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            return Wr;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult Wr = new WorkResult();
            // With an empty list nothing is written, and the result still reports success.
            if (m_lstRepair.Count > 0)
            {
                string regRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";
                for (int i = 0; i < m_lstRepair.Count; i++)
                {
                    string key = m_lstRepair[i];
                    if (dc == DetectorClass.Local)
                    {
                        // Each listed value is set to the string "0" on the same target that Check
                        // read from.
                        RegistryHelper.SetLocalRegistryValue(Registry.CurrentUser, regRoot, key, "0", RegistryValueKind.String);
                    }
                    else
                    {
                        RegistryHelper.SetRemoteRegistryValue(RegistryHive.CurrentUser, regRoot, key, "0", RegistryValueKind.String, dc);
                    }
                }
            }
            Wr.IsSuccessful = true;
            Wr.WorkStatus = true;
            return Wr;
        }
    }
}
