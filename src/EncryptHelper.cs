/*
 * Provides string hashing and DES helpers: an MD5 hash through FormsAuthentication, a DES pair
 * that writes ciphertext as uppercase hex, and a DES decryptor for Base64 input that uses a
 * differently derived key. In every DES method the key and the IV are the same eight ASCII
 * characters taken from the MD5 hex of the password. As a result, EEncrypt and Decrypt round-trip
 * only with the same password and with Encoding.Default on both sides. TS gives whole seconds
 * since 1970 as a string.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.IO;
namespace K3CloudAssistant.Common
{
    public class EncryptHelper
    {
        #region 时间戳

        public static string TS
        {
            get
            {
                // Subtracts from local DateTime.Now, so the count follows the local clock.
                // Dividing ticks by 10,000,000 gives whole seconds, and the division truncates.
                DateTime dtStart = new DateTime(1970, 1, 1);
                TimeSpan ts = (DateTime.Now - dtStart);
                Int64 ss = ts.Ticks / 10000000;
                return ss.ToString();
            }
        }

        #endregion 时间戳

        #region MD5加密

        /// 使用md5加密字符串
        /// 要加密的字符串
        /// 返回md5加密后的字符串
        public static string MD5Encrypt(string strText)
        {
            // Returns the hash as a 32-character uppercase hex string.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(strText, "MD5");
        }

        #endregion MD5加密

        #region DES加密解密

        public static string EEncrypt(string Text)
        {
            return EEncrypt(Text, "YOUR_DES_KEY");
        }

        public static string EEncrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.Default.GetBytes(Text);
            // The key is the first 8 characters of the 32-character MD5 hex of sKey, as ASCII
            // bytes, which is exactly DES's 8-byte key size; the IV reuses the same bytes.
            des.Key = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            // Each byte becomes two uppercase hex digits. For example, 9 input bytes pad to 16
            // cipher bytes and give a 32-character string.
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }

            return ret.ToString();
        }

        public static string Decrypt(string Text)
        {
            // Null or empty input returns an empty string without decrypting; the two-argument
            // overload has no such check.
            if (string.IsNullOrEmpty(Text))
            {
                return "";
            }
            return Decrypt(Text, "YOUR_DES_KEY");
        }

        public static string Decrypt(string sText, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Reads two hex digits per byte, the reverse of EEncrypt's output. An odd trailing
            // character is ignored, and a pair that is not hex throws FormatException.
            int len = sText.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(sText.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            des.Key = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            return Encoding.Default.GetString(ms.ToArray());
        }

        #region KIS等产品的解密方法
        public static string KDESDecrypt(string sText, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;

            // Unlike the other DES methods, this one takes characters 12 through 19 of the MD5
            // hex, lowercased, as both key and IV, and it expects Base64 ciphertext rather than
            // hex.
            sKey = MD5Encrypt(sKey);
            sKey = sKey.Substring(12, 8).ToLower();
            byte[] rgbKey = System.Text.Encoding.Default.GetBytes(sKey);
            inputByteArray = Convert.FromBase64String(sText);
            des.Key = rgbKey;
            des.IV = rgbKey;
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            return Encoding.Default.GetString(ms.ToArray());

        }
        #endregion

        #endregion DES加密解密
    }
}
