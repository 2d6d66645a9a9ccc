/*
 * Checks whether the K3 WISE database service component is installed. It reads the KDPRODUCT Path
 * registry value and tests for a DBFILE folder beneath it, on the local machine or a remote
 * DetectorClass. The Wow6432Node key is read first, and the native key only when that read gives
 * an empty string. A missing path or folder is a failure with manual repair, and Repair returns
 * null. The resolved target is stored in the dc field.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
   public  class DBFileDirDetector: AbstractDetector
    {
        /// <summary>
        /// Only overwritten when the list has entries, so an empty list reuses the last target or
        /// the enum default.
        /// </summary>
        DetectorClass dc;
        
        
        public override WorkResult Check(List<DetectorClass> deteClass,string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                //去掉对本机的引用
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }

            try
            {
                bool checkResult = true;

                //32位上的K3 Wise32，64位上的K3 Wise64
                string K3WisePath = "";
                string keyName32 = @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT";
                string keyName64 = @"SOFTWARE\KINGDEE\KDPRODUCT";
                if (dc == DetectorClass.Local)
                {
                    
                    // Local reads go through the registry helper with the same fallback order as
                    // the remote branch below.
                    K3WisePath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, keyName32, "Path").ToString();


                    //32位注册表未能获取则查询64位路径
                    if (string.IsNullOrEmpty(K3WisePath))
                    {
                        
                        K3WisePath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, keyName64, "Path").ToString();
                    }
                }
                else
                {
                    K3WisePath = RegistryHelper.GetRemoteRegistryValue(
                        RegistryHive.LocalMachine, keyName32, "Path",
                        RegistryValueKind.String,dc).ToString();

                    //32位注册表未能获取则查询64位路径
                    if (string.IsNullOrEmpty(K3WisePath))
                    {
                        // The fallback runs only on an empty result, not on an exception, which
                        // goes straight to the catch block.
                        K3WisePath = RegistryHelper.GetRemoteRegistryValue(
                            RegistryHive.LocalMachine, keyName64, "Path",
                            RegistryValueKind.String,dc).ToString();
                    }
                }

                if (string.IsNullOrEmpty(K3WisePath))
                {
                    result.Message.Add("K3 WISE 尚未安装。");
                    checkResult= true;
                }
                else
                {
                    // The name is appended directly with no separator, so a Path of C:\K3\ tests
                    // the folder C:\K3\DBFILE.
                    if (SystemInfoHelper.IsDirectoryExists(K3WisePath + "DBFILE",dc))
                    {
                        checkResult = false;
                    }
                }

                // checkResult stays true unless the folder was found, so an uninstalled product
                // and a missing folder both end up here.
                if (checkResult) //不正确
                {
                    result.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                    // Inserted at the front so the summary comes before any detail message added
                    // earlier.
                    result.Message.Insert(0,"K3数据库服务部件未安装！");
                }
                else
                {
                    result.IsSuccessful = true;
                    m_repairMode = enu_RepairMode.None;
                    result.Message.Insert(0,"K3数据库服务部件已安装。");
                }

                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Any exception is reported as a failed check that needs manual repair.
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.Message.Add("K3数据库服务部件检测异常。");
                m_repairMode = enu_RepairMode.Manual;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
