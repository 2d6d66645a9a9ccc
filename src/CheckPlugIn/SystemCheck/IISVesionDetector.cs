/*
 * Reports the IIS version installed on the web server target. For each label, paired by index with
 * a DetectorClass, it resolves local versus remote, asks IISHelper.ISSVersion for the version
 * string and adds one message per machine. A missing IIS adds a "not installed" line but does not
 * fail the check. Only an exception marks the result unsuccessful with Manual repair, and Repair
 * returns null.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// IIS版本信息检测
    /// </summary>
    public class IISVesionDetector : AbstractDetector
    {
        /// <summary>
        /// IIS检测
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            try
            {
                string strTemplet = "{0}机器上安装IIS版本为{1}";
                string strNullTemplet = "{0}机器上未安装IIS";
                // arrClass and arrDitClass are parallel arrays indexed by i. Adding a machine
                // means adding to both at the same position.
                string[] arrClass = { "应用服务器" };
                DetectorClass[] arrDitClass = { DetectorClass.WebServer };
                for (int i = 0; i < arrClass.Length; i++)
                {
                    DetectorClass dc = arrDitClass[i];
                    if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    {
                        dc = DetectorClass.Local;
                    }
                    string iisver = IISHelper.ISSVersion(dc);
                    // A null or empty version is taken to mean IIS is absent on that machine. The
                    // loop moves on without the version line.
                    if (string.IsNullOrEmpty(iisver))
                    {
                        Wr.Message.Add(string.Format(strNullTemplet, arrClass[i]));
                        continue;
                    }
                    Wr.Message.Add(string.Format(strTemplet, arrClass[i], iisver));
                }
                // This line is reached even when IIS is absent, so the check still succeeds in
                // that case.
                Wr.Message.Add("IIS版本信息检测正常。");
                Wr.IsSuccessful = true;
                m_repairMode = enu_RepairMode.None;
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.WorkStatus = false;
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = ex.Message;
                Wr.Message.Add("IIS版本信息检测失败。");
                m_repairMode = enu_RepairMode.Manual;
            }
            return Wr;
        }

        /// <summary>
        /// IIS修正
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
