/*
 * Checks and repairs seven MSDTC settings through MsdtcManager: network DTC access, remote
 * clients, remote administration, inbound, no authentication required, XA transactions and SNA LU
 * transactions. Check starts from success and clears it for each setting that differs from the
 * wanted value. It adds one message per unmet setting, so the list names all of them rather than
 * only the first. Repair tests the same seven conditions in the same order and assigns only the
 * properties that differ.
 */
using Madaa.Lib.Win.Services.Msdtc;
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class MsdtcEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "AppPool";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                MsdtcManager msdtc = new MsdtcManager();
                // Preset true and only ever cleared below, so a single unmet setting is enough to
                // fail the check.
                workResult.IsSuccessful = true;
                if (msdtc.NetworkDtcAccess != NetworkDTCAccessStatus.Enabled)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("网络DTC访问未勾选");
                }
                if (msdtc.NetworkDtcAccessClients != NetworkDTCAccessClientsStatus.Enabled)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("允许远程客户端未勾选");
                }
                if (msdtc.NetworkDtcAccessAdmin != NetworkDTCAccessAdminStatus.Enabled)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("允许远程管理未勾选");
                }
                if (!msdtc.AllowInbound)  //不允许入站未勾选
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("允许入站未勾选");
                }
                // The wanted state is NoAuthenticationRequired; any other
                // AuthenticationRequiredType value counts as unmet.
                if (msdtc.AuthenticationRequired != AuthenticationRequiredType.NoAuthenticationRequired)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("不要求进行验证未勾选");
                }
                if (!msdtc.EnableXaTransactions)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("XA事务未启动");
                }
                if (!msdtc.EnableSnaLuTransactions)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("SNA LU事务未启动");
                }
                // WorkStatus true means all seven properties were read; an exception from any of
                // them clears the messages collected so far.
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("MsdtcEnvDetector->Check", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查MSDTC设置发生错误:" + ex.ToString();
            }

            return workResult;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                MsdtcManager msdtc = new MsdtcManager();
                // The setters run one after another, so an exception partway through leaves the
                // earlier settings already changed while Repair reports failure.
                if (msdtc.NetworkDtcAccess != NetworkDTCAccessStatus.Enabled)
                {
                    msdtc.NetworkDtcAccess = NetworkDTCAccessStatus.Enabled;
                }
                if (msdtc.NetworkDtcAccessClients != NetworkDTCAccessClientsStatus.Enabled)
                {
                    msdtc.NetworkDtcAccessClients = NetworkDTCAccessClientsStatus.Enabled;
                }
                if (msdtc.NetworkDtcAccessAdmin != NetworkDTCAccessAdminStatus.Enabled)
                {
                    msdtc.NetworkDtcAccessAdmin = NetworkDTCAccessAdminStatus.Enabled;
                }
                if (!msdtc.AllowInbound)  //不允许入站未勾选
                {
                    msdtc.AllowInbound = true;
                }
                if (msdtc.AuthenticationRequired != AuthenticationRequiredType.NoAuthenticationRequired)
                {
                    msdtc.AuthenticationRequired = AuthenticationRequiredType.NoAuthenticationRequired;
                }
                if (!msdtc.EnableXaTransactions)
                {
                    msdtc.EnableXaTransactions = true;
                }
                if (!msdtc.EnableSnaLuTransactions)
                {
                    msdtc.EnableSnaLuTransactions = true;
                }
                // Success is reported without reading the settings back.
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("MsdtcEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复MSDTC设置发生错误:" + ex.ToString();
            }
            return workResult;
        }
    }
}
