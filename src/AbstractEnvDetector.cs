/*
 * Base for environment check items: the constructor calls the virtual setDefaultVal, which gives
 * every item the app icon and automatic repair until an override changes them.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 环境检测项的基类
    /// </summary>
    public abstract class AbstractEnvDetector : IEnvDetector
    {
        protected EnuEnvRepairMode m_repairMode;

        public string NameEx { get; set; }
        public string sImg { get; set; }
        public string sDesc { get; set; }
        public string sManualDesc { get; set; }

        protected AbstractEnvDetector()
        {
            // This virtual call runs overrides before any derived constructor body, so an override
            // may rely only on base.setDefaultVal and field initialisers.
            setDefaultVal();
        }

        public virtual void setDefaultVal()
        {
            this.sImg = "app";
            this.m_repairMode = EnuEnvRepairMode.Auto;
        }

        public virtual WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            // Items that do not override Check get a new WorkResult with its default values, and
            // nothing is inspected.
            return new WorkResult();
        }

        public abstract WorkResult Repair(List<EnvDetectorClass> deteClass);

        public EnuEnvRepairMode RepairMode
        {
            get { return m_repairMode; }
            set { m_repairMode = value; }
        }
    }
}
