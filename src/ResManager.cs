/*
 * Localized string lookup that returns the default text unchanged, ignoring the key and subsystem,
 * and reports a fixed language code.
 */
namespace K3CloudAssistant.Common
{
    class ResManager
    {
        public static string LoadKDString(string str1, string str2, SubSystemType type)
        {
            return str1;
        }

        /// <summary>
        /// 返回当前管理工具使用的语言信息
        /// </summary>
        public static string Language
        {
            get { return "chs"; }
        }
    }
}
