/*
 * Base for resource detectors that test whether a prerequisite is present and install it when it
 * is not. The constructor calls setDefaultVal, which subclasses override to set the name, install
 * path and detection settings. Check picks a test by DetectType: a file-version test, a registry
 * comparison or the subclass's SpecialCheck. Setup picks an install by InstallType: a path-based
 * install or the subclass's SpecialInstall. Setup reruns Check after an install reports success,
 * so an install only counts when the resource is detected afterwards. Both methods log the name,
 * messages and error of their result.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using System.ServiceProcess;
using System.Diagnostics;

namespace K3CloudAssistant.Common
{
    public abstract class AbstractResDetector : IResDetector
    {
        protected EnuResRepairMode m_repairMode;
        protected EnuCheckResult m_checkResult;
        protected string m_sNameEx;

        public string sImg { get; set; }
        public string sRunVerb { get; set; }
        public string sRegType { get; set; }
        public string sRegCheckRoot { get; set; }
        public string sRegCheckSub { get; set; }
        public string sRegCheckValue { get; set; }
        public string sRegCheckKey { get; set; }
        public string sFileCheckPath { get; set; }
        public string sFileCheckValue { get; set; }
        public string sFileVersion { get; set; }
        public EnuResDetectType DetectType { get; set; }
        public EnuResInstallType InstallType { get; set; }
        public string sManualDesc { get; set; }
        public string NameEx { get; set; }
        public string sFilePath { get; set; }        

        /// <summary>
        /// The virtual call runs the most-derived override of setDefaultVal before any subclass
        /// constructor body runs, so overrides must not rely on state that a subclass constructor
        /// would set.
        /// </summary>
        protected AbstractResDetector()
        {
            setDefaultVal();
        }

        #region IResDetector 成员
        /// <summary>
        /// Holds the defaults shared by all detectors. Every override in this document calls it
        /// first and then overwrites only the fields it needs.
        /// </summary>
        public virtual void setDefaultVal()
        {
            this.sRunVerb = null;
            this.InstallType = EnuResInstallType.RESOURCE;
            this.sImg = "app";
            this.m_repairMode = EnuResRepairMode.Auto;
        }

        /// <summary>
        /// Helper results are returned unchanged. A DetectType that matches no case yields a new
        /// WorkResult whose two flags stay false.
        /// </summary>
        public virtual WorkResult Check()
        {
            WorkResult result = new WorkResult();
            switch (this.DetectType)
            {
                case EnuResDetectType.FILEVER:
                    result = CCommonHelper.CheckFileExist(this.NameEx,
                        this.sFileCheckPath, this.sFileCheckValue, this.sFileVersion);
                    break;
                case EnuResDetectType.REGVALUE:
                    // sRegCheckRoot is kept as a name string such as "HKEY_LOCAL_MACHINE" and is
                    // converted by GetRootRegKey before the subkey, value name and expected value
                    // are passed on.
                    result = RegistryHelper.CompRegistryValue(this.NameEx,
                        RegistryHelper.GetRootRegKey(this.sRegCheckRoot), this.sRegCheckSub, this.sRegCheckKey, this.sRegCheckValue);
                    break;
                case EnuResDetectType.SPECIAL:
                    result = SpecialCheck();
                    break;
            }
            LogHelper.Debug("资源检测项：" + this.NameEx + " 检查：");
            // Joins the messages into one log entry, each followed by Environment.NewLine; for
            // example, messages "a" and "b" give "a" newline "b" newline.
            LogHelper.Debug(result.Message.Aggregate("", (current, msg) => current + (msg + Environment.NewLine)));
            LogHelper.Debug(result.ErrorMessage);
            return result;
        }

        /// <summary>
        /// 安装方法
        /// </summary>
        /// <returns></returns>
        public virtual WorkResult Setup()
        {
            WorkResult result = new WorkResult();
            if (this.InstallType == EnuResInstallType.RESOURCE)
            {
                // For RESOURCE, sFilePath is resolved under ConfigVar.m_ResPath and the
                // system-language folder, giving m_ResPath\<language
                // folder>\ace\AccessDatabaseEngine.exe for the access engine detector. sRunVerb is
                // passed as the run argument.
                result = CSetupHelpr.InstallSource(ConfigVar.m_ResPath + @"\" + CSetupHelpr.GetSysLanguageFolder() + @"\" + sFilePath, sRunVerb);
            }
            else
                if (this.InstallType == EnuResInstallType.NORMAL)
                {
                    // NORMAL uses sFilePath exactly as configured, with no resource root in front
                    // of it.
                    result = CSetupHelpr.InstallSource(this.sFilePath, sRunVerb);
                }
                else
                    if (this.InstallType == EnuResInstallType.SPECIAL)
                    {
                        // Any other InstallType leaves both flags false, so the post-install check
                        // below is skipped.
                        result = SpecialInstall();
                    }

            //安装成功之后还要进行检测
            if (result.IsSuccessful && result.WorkStatus)
            {
                // Runs only when both flags are true. If the recheck fails, the result becomes a
                // failure and its messages are replaced by a single check-failed line; WorkStatus
                // keeps its value.
                WorkResult checkresult = Check();
                if (!checkresult.IsSuccessful || !checkresult.WorkStatus)
                {
                    result.IsSuccessful = false;
                    result.Message.Clear();
                    result.Message.Add(this.NameEx + "安装完检测不通过！");
                    result.ErrorMessage = "安装失败！";
                }
            }

            LogHelper.Debug("资源检测项：" + this.NameEx + " 安装：");
            LogHelper.Debug(result.Message.Aggregate("", (current, msg) => current + (msg + Environment.NewLine)));
            LogHelper.Debug(result.ErrorMessage);
            return result;
        }

        /// <summary>
        /// Wraps the protected field, so subclasses can set either the field or the property.
        /// </summary>
        public EnuResRepairMode RepairMode
        {
            get { return m_repairMode; }
            set { m_repairMode = value; }
        }

        /// <summary>
        /// Plain wrapper over m_checkResult; nothing in this class assigns it.
        /// </summary>
        public EnuCheckResult CheckResult
        {
            get { return m_checkResult; }
            set { m_checkResult = value; }
        }
        #endregion

        /// <summary>
        /// Reads the protected field m_sNameEx, not the NameEx property, and appends it after a dot
        /// to the type name from object.ToString when it is non-empty.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(m_sNameEx))
            {
                return base.ToString();
            }
            else
            {
                return base.ToString() + "." + m_sNameEx;
            }
        }

        /// <summary>
        /// 特殊安装
        /// </summary>
        /// <returns></returns>
        public virtual WorkResult SpecialInstall() { return null; }
        /// <summary>
        /// 特殊检测
        /// </summary>
        /// <returns></returns>
        public virtual WorkResult SpecialCheck() { return null; }
    }
}
