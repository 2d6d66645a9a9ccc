/*
 * Reads and writes named string values under the local machine's SOFTWARE\Microsoft\Windows
 * NT\CurrentVersion\Winlogon key. Each method walks that path one OpenSubKey call at a time with
 * write access. None of them lets an exception escape: the two setters log and print the error,
 * and the existence check prints it and reports false.
 */
using Microsoft.Win32;
using System;

namespace K3CloudAssistant.Common
{
    public class RegisterOperate
    {
        /// <summary>
        /// 增加注册表子项
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="strValue">值</param>
        public void SetRegEditData(string strName, string strValue)
        {
            try
            {
                // CreateSubKey opens Winlogon if it exists and creates it if it does not, so this
                // path works even when the key is absent. The value is always stored as a string.
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true).OpenSubKey("Microsoft", true).OpenSubKey("Windows NT", true).OpenSubKey("CurrentVersion", true).CreateSubKey("Winlogon").SetValue(strName, strValue);
            }
            catch (Exception ex)
            {
                LogHelper.Error("RegisterOperate->SetRegEditData", ex);
                Console.WriteLine(ex.Message);

            }
        }
        /// <summary>
        /// 修改注册表值
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="strValue">值</param>
        public void ModifyRegEditData(string strName, string strValue)
        {
            try
            {
                // OpenSubKey returns null when Winlogon is absent, so SetValue then throws and
                // control lands in the catch below. Nothing is created on this path.
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true).OpenSubKey("Microsoft", true).OpenSubKey("Windows NT", true).OpenSubKey("CurrentVersion", true).OpenSubKey("Winlogon", true).SetValue(strName, strValue);
            }
            catch (Exception ex)
            {
                LogHelper.Error("RegisterOperate->ModifyRegEditData", ex);
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// 判断键是否存在
        /// </summary>
        /// <param name="strName">名称</param>       
        public bool IsExist(string strName)
        {
            try
            {
                bool _exit = false;
                // This reads value names, not subkey names. The loop below compares them exactly
                // and case-sensitively, so "Name" and "name" count as different entries.
                string[] names = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true).OpenSubKey("Microsoft", true).OpenSubKey("Windows NT", true).OpenSubKey("CurrentVersion", true).OpenSubKey("Winlogon").GetValueNames();
                foreach (var item in names)
                {
                    if (item == strName)
                    {
                        _exit = true;
                        break;
                    }
                }
                return _exit;
            }
            catch (Exception Error)
            {
                Console.WriteLine(Error.Message);
                return false;
            }
        }
    }
}
