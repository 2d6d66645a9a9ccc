/*
 * Reports whether IIS application pools may run 32-bit applications, judged solely by whether
 * IISHelper.ISSVersion completes on the target without throwing. Check resolves the target like
 * the other detectors. Any exception marks the check failed with manual repair and carries the
 * exception text.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 是否允许允许应用程序池兼容32位检查
    /// </summary>
    public class Enable32BitDetecotr : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            // The target defaults to the local machine when deteClass is empty. Otherwise the
            // first entry is used, mapped to Local for a local-host config.
            DetectorClass localMachine = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                localMachine = deteClass[0];
                if (ConfigInfo.GetOptionConfig(localMachine).IsLocalHost)
                {
                    localMachine = DetectorClass.Local;
                }
            }
            try
            {
              // The return value is not read, because only whether this call throws decides the
              // result.
              IISHelper.ISSVersion(localMachine);
              result.IsSuccessful = true;
              result.Message.Add("允许兼容32位应用程序。");
              result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Clearing drops any message from the try block, so only the failure text remains.
                result.Message.Clear();
                result.Message.Add("不允许允许兼容32位应用程序");
                m_repairMode = enu_RepairMode.Manual;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }
           
            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
