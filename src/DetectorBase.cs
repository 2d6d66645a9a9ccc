using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 基本检测器接口，用于定义检测功能
    /// </summary>
    public interface IDetector
    {
        string NameEx { get; set; }

        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="deteClass">[服务器类型]</param>
        WorkResult Check(List<DetectorClass> deteClass, string sName);

        /// <summary>
        ///修复
        /// </summary>
        WorkResult Repair(string sName);

        /// <summary>
        /// Read-only here. A detector changes it through its own field while Check runs, so read it
        /// after Check returns.
        /// </summary>
        enu_RepairMode RepairMode { get; }
    }

    /// <summary>
    /// 基本检测器接口，用于定义检测功能
    /// </summary>
    internal interface IEnvDetector
    {
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="deteClass">[服务器类型]</param>
        WorkResult Check(List<EnvDetectorClass> deteClass);

        /// <summary>
        ///修复
        /// </summary>
        WorkResult Repair(List<EnvDetectorClass> deteClass);

        /// <summary>
        /// Unlike IDetector, callers may set this, for example to Process or Prepare to block
        /// repair while one is running.
        /// </summary>
        EnuEnvRepairMode RepairMode { get; set; }

        string NameEx { get; set; }

        /// <summary>
        /// Icon, like the same-named member of IResDetector.
        /// </summary>
        string sImg { get; set; }

        string sDesc { get; set; }

        /// <summary>
        /// Hint for a manual repair, like the same-named member of IResDetector.
        /// </summary>
        string sManualDesc { get; set; }
    }

    /// <summary>
    /// 基本资源检测结果接口
    /// </summary>
    internal interface IResDetector
    {
        /// <summary>
        /// 检测功能
        /// </summary>
        WorkResult Check();

        /// <summary>
        /// 安装功能
        /// </summary>
        WorkResult Setup();

        /// <summary>
        /// 修复模式
        /// </summary>
        EnuResRepairMode RepairMode { get; set; }
        /// <summary>
        /// 资源名称
        /// </summary>
        string NameEx { get; set; }
        /// <summary>
        /// 检测类型
        /// </summary>
        EnuResDetectType DetectType { get; set; }
        /// <summary>
        /// 检测结果
        /// </summary>
        EnuCheckResult CheckResult { get; set; }
        /// <summary>
        /// 图标
        /// </summary>
        string sImg { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        string sFilePath { get; set; }
        /// <summary>
        /// 注册表类型
        /// </summary>
        string sRegType { get; set; }
        /// <summary>
        /// 注册表表项
        /// </summary>
        string sRegCheckRoot { get; set; }
        /// <summary>
        /// 注册表子项
        /// </summary>
        string sRegCheckSub { get; set; }
        /// <summary>
        /// 注册表键
        /// </summary>
        string sRegCheckKey { get; set; }
        /// <summary>
        /// 注册表期望值
        /// </summary>
        string sRegCheckValue { get; set; }
        /// <summary>
        /// 检测用文件路径
        /// </summary>
        string sFileCheckPath { get; set; }
        /// <summary>
        /// 检测用文件期望内容
        /// </summary>
        string sFileCheckValue { get; set; }
        /// <summary>
        /// 文件期望版本
        /// </summary>
        string sFileVersion { get; set; }
        /// <summary>
        /// 安装时运行动作
        /// </summary>
        string sRunVerb { get; set; }
        /// <summary>
        /// 手动修复提示
        /// </summary>
        string sManualDesc { get; set; }
        /// <summary>
        /// 需要特殊检测
        /// </summary>
        WorkResult SpecialCheck();
    }
}
