/*
 * Downloads one file over HTTP to a local path, creating its folder first, and reports the file as
 * stored unencrypted.
 */
using System.IO;
using System.Net;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 资源下载
    /// </summary>
    public class CDownloadHelper
    {
        /// <summary>
        /// 通过HTTP把文件下载到本地路径，文件原样保存
        /// </summary>
        /// <param name="sUrl">下载地址</param>
        /// <param name="sLocalPath">本地文件</param>
        /// <param name="iF_Encrypt">文件加密标志，原样保存时为0</param>
        /// <param name="iType">保留</param>
        public static void DowLoadFileO(string sUrl, string sLocalPath, ref int iF_Encrypt, int iType)
        {
            // WebClient.DownloadFile does not create folders; CreateDirectory does nothing when
            // the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(sLocalPath));
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(sUrl, sLocalPath);
            }
            // This is reached only after a complete download; if the download throws, the flag
            // keeps the caller's value.
            iF_Encrypt = 0;
        }
    }
}
