/*
 * Reports assistant usage and collected data to a cloud web service, creating and disposing a new
 * service proxy on each call. SaveOperInfo reads the machine's IP and MAC, builds an MD5 license
 * from them, and sends it with the operation code. CollectionInformation forwards a JSON string
 * unchanged. Both log any exception and return false.
 */
using K3CloudAssistant.Common.com.kingdee.k3service;
using System;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// WebServiceHelper
    /// </summary>
    public class CWebServiceHelper
    {
        /// <summary>
        /// 获取正常MD5后的字符串
        /// </summary>
        public static string GetNormalLicense2(string strText)
        {
            // Both the input and the hash are upper-cased, so inputs differing only in case give
            // the same license.
            return EncryptHelper.MD5Encrypt(strText.ToUpper()).ToUpper();
        }
        /// <summary>
        /// 在云平台保存小助手的使用情况
        /// </summary>
        public static bool SaveOperInfo(EnumOperType eOperType)
        {
            bool bOk = false;
            try
            {
                String ip = WindowsHelper.GetIPAddress();
                String mac = WindowsHelper.GetMacBySendARP(ip);
                using (KingdeeCloudService cs = new KingdeeCloudService())
                {
                    // The app id, MAC and secret are joined before hashing, and the upper-cased
                    // result is lowered again.
                    string lic = GetNormalLicense2("YOUR_APP_ID" + mac + "YOUR_APP_SECRET").ToLower();
                    // The operation type is sent as its integer value in decimal text.
                    bOk = cs.SaveAdvServiceUseInfo("YOUR_APP_ID", "3", mac, ip, Convert.ToInt32(eOperType).ToString(), lic);
                }
            }
            catch (Exception ex)
            {
                // A failed address lookup or service call lands here, leaving bOk false.
                LogHelper.Error("CWebServiceHelper->SaveOperInfo", ex);
            }

            return bOk;
        }
        /// <summary>
        /// 保存小助手的摄集信息到云平台
        /// </summary>
        public static bool CollectionInformation(String sJson)
        {
            bool bOk = false;
            try
            {
                using (KingdeeCloudService cs = new KingdeeCloudService())
                {
                    bOk = cs.CollectionInformation(sJson);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CWebServiceHelper->CollectionInformation", ex);
            }

            return bOk;
        }
        /// <summary>
        /// 保存小助手的操作记录委托
        /// </summary>
        /// <param name="eOperType">操作类型</param>
        public delegate bool SaveOperInfoDelegate(EnumOperType eOperType);
    }
}
