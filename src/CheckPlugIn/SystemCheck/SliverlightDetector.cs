/*
 * Checks for Microsoft Silverlight 5.1.20125.0 on the resolved target.
 * RegistryHelper.GetSilverlightVersion reads the Version value, and only an exact string match
 * passes. Any other version string fails with Manual repair. Repair returns null.
 */
using System.Collections.Generic;



namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// Sliverlight插件
    /// </summary>
    public class SliverlightDetector : AbstractDetector
    {
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName"></param>
        /// <returns>返回一个结果集</returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            DetectorClass dc = DetectorClass.Local;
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
                string ver = RegistryHelper.GetSilverlightVersion("Version", dc);
                // The comparison is exact and ordinal, so any differing version string, higher or
                // lower, takes the else branch.
                if (ver == "5.1.20125.0")
                {
                    Wr.Message.Add(ResManager.LoadKDString("Microsoft Silverlight 5.1.20125.0 已安装。", "013002050856", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;
                }
                else
                {
                    Wr.Message.Add("Microsoft Silverlight 5.1.20125.0 未安装。");
                    Wr.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
            }
            catch (System.Exception ex)
            {
                Wr.Message.Add(ResManager.LoadKDString("Microsoft Silverlight 5.1.20125.0是否安装检测失败。", "013002050856", SubSystemType.Tools));
                Wr.WorkStatus = false;
                Wr.ErrorMessage = ex.Message;
                m_repairMode = enu_RepairMode.Manual;
                Wr.IsSuccessful = false;
            }
            // This runs after the try/catch, so WorkStatus ends up true even when the catch set it
            // false.
            Wr.WorkStatus = true;
            return Wr;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
