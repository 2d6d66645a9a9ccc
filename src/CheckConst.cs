using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 检查的配置常量
    /// </summary>
    public class CheckConst
    {
        #region const

        /// <summary>
        /// 索引碎片
        /// </summary>
        public const string DB_INDEX_NAME = "索引碎片";

        /// <summary>
        /// 数据库索引检测公式调整
        /// </summary>
        public const int DB_INDEX_CHECK = 100;

        /// <summary>
        /// 健康检查 group显示高度,大小55
        /// </summary>
        public const int GROUPHEIGHT = 55;

        /// <summary>
        /// 健康检查具体项检查项 显示高度
        /// </summary>
        public const int DETAILHEIGHT = 30;

        /// <summary>
        /// 健康检查具体项检查项 显示宽度
        /// </summary>
        public const int CHECKWIDTH = 870;

        /// <summary>
        /// X信号灯颜色,低风险
        /// </summary>
        public const double LOWGRADE = 60;

        /// <summary>
        /// X信号灯颜色,中风险
        /// </summary>
        public const double MIDGRADE = 80;

        /// <summary>
        /// 健康评估演示产品序列号
        /// </summary>
        public const string DEMOPRODUCT = "0000000000";

        /// <summary>
        /// 普通业务凭证MD5
        /// </summary>
        public const string MD5CONST = "YOUR_MD5CONST";

        /// <summary>
        /// 流程管理授权凭证MD5
        /// </summary>
        public const string MD5CONST2 = "YOUR_MD5CONST2";

        /// <summary>
        /// 移动敏捷办公授权凭证MD5
        /// </summary>
        public const string MD5CONST3 = "YOUR_MD5CONST3";

        /// <summary>
        /// icrm接口
        /// </summary>
        public const string ICRMURL = "http://icrm.example:81/service/icrmServiceInterface!getCustInfo2.action";

        /// <summary>
        /// 云维护接口
        /// </summary>
        public const string CMCLOUDURL = "https://api.maintenance.example/api/portal.do";

        /// <summary>
        /// 小助手对应于icrm接口中的id
        /// 云巡检对应的APPID
        /// </summary>
        public const string TOOLS_YUNXUNJIAN = "YOUR_YUNXUNJIAN_APP_ID";

        /// <summary>
        /// 云对账对应的APPID
        /// </summary>
        public const string TOOLS_YUNDUIZHANG = "YOUR_YUNDUIZHANG_APP_ID";

        /// <summary>
        /// K3Cloud小助手对应的APPID
        /// </summary>
        public const string TOOLS_K3CLOUDASSIST = "YOUR_K3CLOUDASSIST_APP_ID";

        /// <summary>
        /// 云盾的APPID
        /// </summary>
        public const string TOOLS_CLOUDSHIELD = "YOUR_CLOUDSHIELD_APP_ID";

        /// <summary>
        /// 商城地址
        /// </summary>
        public const string MALLURL = "http://mall.example/search2.action";
        /// <summary>
        /// 服务购买地址
        /// </summary>
        public const string BUYURL = "http://pay.maintenance.example/app/showProduct.do";
        #endregion

        /// <summary>
        /// Static but not readonly, so an assignment anywhere changes the colour for every later
        /// reader. The default is RGB 78, 135, 237.
        /// </summary>
        public static System.Drawing.Color BACKCOLOR = System.Drawing.Color.FromArgb(78, 135, 237);
    }
}
