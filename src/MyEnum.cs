using System;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 检测需要转到哪些服务器上进行检测
    /// </summary>
    public enum DetectorClass
    {
        /// <summary>
        /// 本地
        /// </summary>
        Local = 0,
        /// <summary>
        /// 前台服务器
        /// </summary>
        Client = 1,
        /// <summary>
        /// 应用服务器
        /// </summary>
        App = 2,
        /// <summary>
        /// 数据服务器
        /// </summary>
        DataServer = 3,
        /// <summary>
        /// WEB服务器
        /// </summary>
        WebServer = 4,
        /// <summary>
        /// 域控服务器
        /// </summary>
        Manage = 5,
        /// <summary>
        /// 未定义，需要再次选择其他远程服务器
        /// </summary>
        Other = 6,
        /// <summary>
        /// 二次清理（重装）检测
        /// </summary>
        Grabage = 7,
        /// <summary>
        /// 索引检测
        /// </summary>
        DBIndex = 8
    }

    /// <summary>
    /// 巡检报告头栏样式
    /// </summary>
    public enum EnuBannerType
    {
        /// <summary>
        /// 未配置样式，保持原交互
        /// </summary>
        Home = 0,
        Normal = 1,
        Setting = 2,
        BigShow = 3,
        NormalInstallStyle = 4,
        NormalInstallContent = 5,
        NormalInstallRepair = 6,
        Repair = 7,
        RepairRusult = 8,
    }

    /// <summary>
    /// 检测结果
    /// </summary>
    public enum EnuCheckResult
    {
        /// <summary>
        /// Pass is 0, so an unset EnuCheckResult field reads as Pass.
        /// </summary>
        Pass = 0,
        Error = 1,
        Staging = 2,
        /// <summary>
        /// 文件或者版本中的特殊状态，比如：操作系统是64位，而需要32位
        /// </summary>
        None = 3,
        /// <summary>
        /// 检测未通过，可以修复
        /// </summary>
        Ready = 4,
        /// <summary>
        /// 未安装，可以安装
        /// </summary>
        Install = 5
    }

    /// <summary>
    /// 负责处理环境配置项的工具（目前有数据库服务相关工具）
    /// </summary>
    public enum SubSystemType
    {
        /// <summary>
        /// The only member; every resource lookup shown passes Tools.
        /// </summary>
        Tools = 0
    }

    /// <summary>
    /// 环境类型
    /// </summary>
    public enum EnvDetectorClass
    {
        /// <summary>
        /// These numbers differ from DetectorClass (App is 2) and EnuK3SetupType (AppServer is 2),
        /// so casting between those enums changes the meaning.
        /// </summary>
        Client = 0,
        AppServer=1,
        DBServer=2,
        WEBServer=3
        
    }

    /// <summary>
    /// 修复模式
    /// </summary>
    public enum EnuEnvRepairMode
    {
        /// <summary>
        /// Same names and values as EnuResRepairMode and enu_RepairMode, so a cast between them
        /// keeps its meaning only while all three stay aligned.
        /// </summary>
        None = 0,//无
        Manual = 1,//手动
        Auto = 2,//自动
        Process = 3,//修复中，禁止修复
        Error = 4,//修复过，并且失败
        Prepare = 5//正在检测，禁止修复
    }

    /// <summary>
    /// 环境配置的安装方式
    /// </summary>
    public enum EnuK3SetupType
    {
        /// <summary>
        /// 整机全安
        /// </summary>
        FULL = 0,
        /// <summary>
        /// 前台
        /// </summary>
        Client = 1,
        /// <summary>
        /// 应用服务器
        /// </summary>
        AppServer = 2,
        /// <summary>
        /// web服务器
        /// </summary>
        WEBServer = 3,
        /// <summary>
        /// 数据服务器
        /// </summary>
        DBServer = 4,
        /// <summary>
        /// 公共类，如个人中心检测
        /// </summary>
        None = 5
    }

    /// <summary>
    /// 常规资源检测方法
    /// </summary>
    public enum EnuResDetectType
    {
        REGVALUE = 0,
        FILEVER = 1,
        SPECIAL = 2
    }

    /// <summary>
    /// 常规安装方式 重新检测时，会根据下面各项的先后顺序 安装出错则跳过下一个
    /// </summary>
    public enum EnuResInstallType
    {
        /// <summary>
        /// The values give the order described above; renumbering them changes the order in which
        /// install methods are tried.
        /// </summary>
        RESOURCE = 0,
        NORMAL = 1,
        SPECIAL = 2
    }

    /// <summary>
    /// 修复模式
    /// </summary>
    public enum EnuResRepairMode
    {
        None = 0,//无
        Manual = 1,//手动
        Auto = 2,//自动
        Process = 3,//修复中，禁止修复
        Error = 4,//修复过，并且失败
        Prepare = 5//正在检测，禁止修复
    }

    /// <summary>
    /// 环境配置项的类别
    /// </summary>
    public enum EnumCheckItemType
    {
        Resource = 0,//资源
        Environment = 1//环境
    }

    /// <summary>
    /// 巡检报告首页显示
    /// </summary>
    public enum EnumHomeShowType
    {
        InstallMode = 0,//安装模式
        RepairMode = 1,//修复模式
        CopyMode = 2//网络拷贝模式
    }
    /// <summary>
    /// 修复项状态
    /// </summary>
    public enum EnumItemRepairState
    {
        /// <summary>
        /// Failed is 0, so an unset repair state reads as a failed repair.
        /// </summary>
        Failed = 0,//修复失败
        Success = 1,//修复成功
        Manua = 2//手动修复
    }

    /// <summary>
    /// 检测项状态
    /// </summary>
    public enum EnumItemState
    {
        /// <summary>
        /// Init is 0 and is the state of an item before any check has run.
        /// </summary>
        Init = 0,
        /// <summary>
        /// 检测进行中
        /// </summary>
        Checking = 1,
        /// <summary>
        /// 通过
        /// </summary>
        Pass = 2,
        /// <summary>
        /// 不通过
        /// </summary>
        Error = 3,
        /// <summary>
        /// 提示手动修复
        /// </summary>
        RepairManua = 4,
        /// <summary>
        /// 检测完成，但是未通过，可以进行修复
        /// </summary>
        Ready = 5,
        /// <summary>
        /// 检测完成，未安装，可以进行安装
        /// </summary>
        Install = 6
    }

    /// <summary>
    /// 圆角矩形的圆角位置
    /// </summary>
    public enum RoundStyle
    {
        None,
        All,
        Left,
        Right,
        Top,
        Bottom,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// 产品的版本
    /// </summary>
    public enum EnumK3Version
    {
        /// <summary>
        /// 13.0 的版本
        /// </summary>
        WISE_13_0 = 0,
        /// <summary>
        /// 13.1 的版本
        /// </summary>
        WISE_13_1 = 1,
        /// <summary>
        /// 14.0 的版本
        /// </summary>
        WISE_14_0 = 2,
        /// <summary>
        /// 14.1 的版本
        /// </summary>
        WISE_14_1 = 3,
        /// <summary>
        /// 14.2的版本
        /// </summary>
        WISE_14_2 = 4,
	    /// <summary>
        /// 14.3的版本
	    /// </summary>
	    WISE_14_3 = 5,
        /// <summary>
        /// k3cloud1.0的版本
        /// </summary>
        WISE_15_0 = 6
    }

    /// <summary>
    /// 操作类型
    /// </summary>
    public enum EnumOperType
    {
        ClickSetup = 0,
        ClickRepair = 1,
        ClickNetCopy = 2,
        FinishSetup = 3,
        FinishRepair = 4,
        FinishNetCopy = 5,
        UploadReport = 6
    }

    public enum NetworkDtc
    {
        /// <summary>MSDTC Access.</summary>
        Access = 0,
        /// <summary>MSDTC Access with admin.</summary>
        AccessAdmin = 1,
        /// <summary>MSDTC Access for clients.</summary>
        AccessClients = 2,
        /// <summary>MSDTC Access for trasactions.</summary>
        AccessTransactions = 3,
        /// <summary>MSDTC access @TIP. </summary>
        AccessTip = 4,
        /// <summary>XA Transactions.</summary>
        XaTransactions = 5,
        /// <summary> Domain Controller State.</summary>
        DomainControllerState = 6,
        /// <summary>MSDTC Access Outbound.</summary>
        AccessOutbound = 7,
        /// <summary>MSDTC Access Inbound.</summary>
        AccessInbound = 8
    }

    /// <summary>The resource scope for a network resource.</summary>
    [Serializable]
    public enum ResourceScope
    {
        /// <summary>Connected.</summary>
        Connected = 1,
        /// <summary>Global Network.</summary>
        GlobalNetwork = 2,
        /// <summary>Remembered.</summary>
        Remembered = 3,
        /// <summary>Recent.</summary>
        Recent = 4,
        /// <summary>Context.</summary>
        Context = 5
    }

    /// <summary>The resource type for a network resource.</summary>
    [Serializable]
    public enum ResourceType
    {
        /// <summary>Any resource type.</summary>
        Any = 0,
        /// <summary>Disk resource type.</summary>
        Disk = 1,
        /// <summary>Print resource type.</summary>
        Print = 2,
        /// <summary>Reserved resource type.</summary>
        Reserved = 8,
    }

    /// <summary>
    /// 扫描方式
    /// </summary>
    public enum ScanNetMode
    {
        /// <summary>
        /// 按IP地址
        /// </summary>
        IpAddr = 0,
        /// <summary>
        /// 按网卡地址
        /// </summary>
        NetAdapter = 1
    }

    /// <summary>
    /// 高版本的框架
    /// </summary>
    public enum FrameworkVersion
    {
        /// <summary>
        /// The values are ordinals that rise with the version, not version numbers: Fx40 is 3.
        /// </summary>
        Fx10 = 0,
        Fx11 = 1,
        Fx20 = 2,
        Fx40 = 3,
    }

    /// <summary>
    /// 目录访问权限，可组合；Inherit表示子目录与文件继承
    /// </summary>
    [Flags]
    public enum AccessPrivileges
    {
        Read = 1,
        Write = 2,
        Delete = 4,
        Execute = 8,
        Inherit = 16,
        FullControl = 32,
    }

    /// <summary>
    /// 检测状态流程
    /// </summary>
    public enum enu_CheckStatus
    {
        /// <summary>
        /// 点击检测之前的状态
        /// </summary>
        BeforeCheck = 0,

        /// <summary>
        /// 检测过程中
        /// </summary>
        CheckIng = 1,

        /// <summary>
        /// 检测完毕
        /// </summary>
        AfterCheck = 2,

        /// <summary>
        /// 终止检测
        /// </summary>
        StopCheck = 3,

        /// <summary>
        /// 修复过程中
        /// </summary>
        Repairing = 4,

        /// <summary>
        /// 终止修复
        /// </summary>
        StopRepair = 5,

        /// <summary>
        /// 修复完成
        /// </summary>
        AfterRepair = 6
        ,
        /// <summary>
        /// 环境监控过程中
        /// </summary>
        Monitoring = 7,
        /// <summary>
        /// 完成环境监控
        /// </summary>
        AfterMonitor = 8,
        /// <summary>
        /// 取消环境监控
        /// </summary>
        StopMonitor = 9,

    }

    /// <summary>
    /// 修复模式
    /// </summary>
    public enum enu_RepairMode
    {
        /// <summary>
        /// Detectors in this program set None when a check passes and Manual when the user must fix
        /// the issue by hand.
        /// </summary>
        None = 0,//无
        Manual = 1,//手动
        Auto = 2,//自动
        Process = 3,//修复中，禁止修复
        Error = 4,//修复过，并且失败
        Prepare = 5//正在检测，禁止修复
    }

    /// <summary>
    /// 使用权限的状态
    /// </summary>
    public enum enu_RightStatus
    {
        /// <summary>
        /// 临时的状态
        /// </summary>
        TempRight = 0,
        /// <summary>
        /// 得到授权
        /// </summary>
        FormalRight = 1,
        /// <summary>
        /// 得到长期的授权
        /// </summary>
        TrialRight = 2,
        /// <summary>
        /// 授权已经过期
        /// </summary>
        TrialUselessRight = 3
    }
}
