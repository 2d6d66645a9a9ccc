/*
 * Base for the health-check plugins that Program creates by reflection: subclasses implement Check
 * and Repair and set m_repairMode, which RepairMode exposes read-only.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 健康检查插件的基类
    /// </summary>
    public abstract class AbstractDetector : IDetector
    {
        protected enu_RepairMode m_repairMode;

        public string NameEx { get; set; }

        public abstract WorkResult Check(List<DetectorClass> deteClass, string sName);

        public abstract WorkResult Repair(string sName);

        public enu_RepairMode RepairMode
        {
            get { return m_repairMode; }
        }
    }
}
