/*
 * Extracts every entry of a zip file into a folder with SharpZipLib's FastZip; the null file
 * filter lets all entries through.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 压缩包帮助类
    /// </summary>
    public class CZipHelper
    {
        /// <summary>
        /// 把zip包解压到目标目录
        /// </summary>
        public static void unZipFile(string sZipFile, string sTargetDir)
        {
            new FastZip().ExtractZip(sZipFile, sTargetDir, null);
        }
    }
}
