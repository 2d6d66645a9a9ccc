/*
 * Each class is a detector derived from AbstractDetector that checks one Windows prerequisite on
 * the local machine or a configured target and may offer a repair. The prerequisites are COM/DCOM
 * security, the FTP service and its guest-access registry value, the KDSvrMgrService and MSDTC
 * services, MSDTC network-access flags, port 135 reachability, MSMQ and ODAC presence, IPC
 * sharing, and the OS version. Check picks a target, fills a WorkResult and sets the inherited
 * m_repairMode to None, Auto or Manual, which tells the caller whether Repair applies. Several
 * detectors keep the service object or target from Check in fields that Repair reads, so Repair
 * must follow Check on the same instance. WorkStatus reports whether the inspection itself
 * completed, and IsSuccessful reports whether the inspected condition holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Management;
using System.ServiceProcess;

using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using WindowsFirewallHelper;
using Microsoft.Web.Administration;
using Madaa.Lib.Win.Services;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    /// <summary>
    /// DCOM安全验证检测
    /// </summary>
    public class DcomEveryoneDetector : AbstractDetector
    {
        /// <summary>
        /// 检测是否已经将Everyone加入COM安全：启动和激活权限，以及授权访问中。
        /// </summary>
        /// <param name="deteClass"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            // isPass set to true means a problem was found that can be repaired automatically; it
            // does not mean the check passed. It is turned into m_repairMode and IsSuccessful
            // after the branches below.
            bool isPass = false;
            // Target resolution, repeated in most detectors: an empty list keeps Local; otherwise
            // the first entry is used unless its option config says IsLocalHost, in which case it
            // is treated as Local so local-only code paths apply.
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                // This config lookup sits outside the try block, so an exception thrown by
                // ConfigInfo here reaches the caller instead of becoming a failed WorkResult.
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                // Only the local machine is inspected. A remote target adds an "only local"
                // message and keeps isPass false, so it ends with IsSuccessful true and no repair
                // offered.
                if (dc == DetectorClass.Local)
                {
                    // Everyone found keeps isPass false, which gives IsSuccessful true and repair
                    // None. Not found (the message also covers lacking rights to read the list)
                    // sets isPass true, which gives repair Auto and IsSuccessful false.
                    if (ComplusHelper.ExistEveryoneRight())
                    {
                        wResult.Message.Add(ResManager.LoadKDString("COM安全中[访问权限]与[启动和激活权限]的权限列表中存在Everyone。", "013001050877", SubSystemType.Tools));
                        isPass = false;
                    }
                    else
                    {
                        wResult.Message.Add(ResManager.LoadKDString("COM安全中[访问权限]与[启动和激活权限]的权限列表中没有Everyone，或者权限不足。", "013001050878", SubSystemType.Tools));
                        isPass = true;
                    }
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("该项只支持本机检测。", "013001050879", SubSystemType.Tools));
                    isPass = false;
                }

                // Mapping used by this and the next detectors: isPass true gives Auto and
                // IsSuccessful false; isPass false gives None and IsSuccessful true.
                if (isPass)
                {
                    m_repairMode = enu_RepairMode.Auto;
                    wResult.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred because it usually carries the
                // underlying COM or WMI error text rather than a wrapper's.
                if (ex.InnerException != null)
                    wResult.ErrorMessage = ex.InnerException.Message;
                else
                    wResult.ErrorMessage = ex.Message;

                wResult.Message.Add(ResManager.LoadKDString("检测COM安全中[访问权限]与[启动和激活权限]的权限列表失败。", "013001050880", SubSystemType.Tools));
                // The catch does not touch m_repairMode, so whatever an earlier Check on this
                // instance set remains in effect.
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }

        /// <summary>
        /// 将 Everyone加到 COM安全中[访问权限]与[启动和激活权限]的权限列表中
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // No target is passed: Repair does not use the machine resolved in Check and
                // ignores sName; it relies only on ComplusHelper.SetEveryoneRight succeeding or
                // throwing.
                ComplusHelper.SetEveryoneRight();

                wResult.Message.Add(ResManager.LoadKDString("已将Everyone成功加入COM安全中[访问权限]与[启动和激活权限]的权限列表。", "013001050881", SubSystemType.Tools));
                wResult.WorkStatus = true;
                wResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Add(ResManager.LoadKDString("未能将Everyone加入COM安全中[访问权限]与[启动和激活权限]的权限列表。", "013001050882", SubSystemType.Tools));
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }
    }

    /// <summary>
    /// 启用DCOM
    /// </summary>
    public class EnabledDCOMDetector : AbstractDetector
    {
        /// <summary>
        /// Same target resolution and isPass mapping as the Everyone detector. Here "enabled"
        /// yields success with no repair, "disabled" yields Auto, and an exception yields Manual.
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            bool isPass = false;
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                if (dc == DetectorClass.Local)
                {
                    // DetectorClass.Local is passed explicitly; inside this branch dc is already
                    // Local, so the argument matches dc.
                    if (ComplusHelper.IsEnabledDCOM(DetectorClass.Local))
                    {
                        wResult.Message.Add(ResManager.LoadKDString("DCOM配置中[在此计算机上启用分布式COM]已启用。", "013001050883", SubSystemType.Tools));
                        isPass = false;
                    }
                    else
                    {
                        wResult.Message.Add(ResManager.LoadKDString("DCOM配置中[在此计算机上启用分布式COM]未启用。", "013001050884", SubSystemType.Tools));
                        isPass = true;
                    }


                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("该项只支持本机检测。", "013001050879", SubSystemType.Tools));
                    isPass = false;
                }

                if (isPass)
                {
                    m_repairMode = enu_RepairMode.Auto;
                    wResult.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    wResult.ErrorMessage = ex.InnerException.Message;
                else
                    wResult.ErrorMessage = ex.Message;

                wResult.Message.Add(ResManager.LoadKDString("检测DCOM配置异常。", "013001050885", SubSystemType.Tools));
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            return wResult;
        }

        /// <summary>
        /// Always turns distributed COM on for the local machine, whatever target Check resolved.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                ComplusHelper.EnableDCOM(true, DetectorClass.Local);

                wResult.Message.Add(ResManager.LoadKDString("DCOM配置中[在此计算机上启用分布式COM]已成功启用。", "013001050886", SubSystemType.Tools));
                wResult.WorkStatus = true;
                wResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Add(ResManager.LoadKDString("DCOM配置中[在此计算机上启用分布式COM]启用失败。", "013001050887", SubSystemType.Tools));
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }
    }

    /// <summary>
    /// 安装Ftp检查
    /// 启动后才能继续
    /// 启动Ftp
    /// </summary>
    public class FTPSevicesInstallDetector : AbstractDetector
    {
        /// <summary>
        /// Service object returned by Check's WMI lookup; Repair starts this same object, so Check
        /// must run first or Repair has nothing to start.
        /// </summary>
        ManagementObject m_dtcServiceInstance = null;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                // A null result is treated as "not installed" and routed to Manual, since a
                // missing service cannot be started automatically.
                m_dtcServiceInstance = ServiceHelper.GetServiceInstance("ftpsvc", dc);
                if (m_dtcServiceInstance != null)
                {
                    // The WMI State text is lowercased before comparing. Only "stopped" counts as
                    // down; any other state, such as a running or pending one, is reported as
                    // started.
                    if (m_dtcServiceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        wResult.Message.Add("FTP服务已停止。");
                        m_repairMode = enu_RepairMode.Auto;
                        wResult.IsSuccessful = false;
                    }
                    else
                    {
                        wResult.Message.Add("FTP服务已正常启动。");
                        wResult.IsSuccessful = true;
                        m_repairMode = enu_RepairMode.None;
                    }
                }
                else
                {
                    wResult.IsSuccessful = false;
                    wResult.Message.Add("FTP服务不存在或未安装。");
                    m_repairMode = enu_RepairMode.Manual;
                }
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Clearing the messages leaves the failure text as the only message, even if a
                // branch above had already added one before the exception.
                wResult.Message.Clear();
                wResult.Message.Add("检测FTP服务异常。");
                m_repairMode = enu_RepairMode.Manual;
                wResult.IsSuccessful = false;
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
            }
            return wResult;
        }

        /// <summary>
        /// Repair uses the service object cached by Check and does not look it up again, so the
        /// service is started on whatever target Check resolved.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // When Check found no service the field is null, and no start is attempted.
                if (m_dtcServiceInstance != null)
                    ServiceHelper.StartService(m_dtcServiceInstance);

                wResult.Message.Add("已成功启动DTC服务。");
                wResult.IsSuccessful = true;
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (m_dtcServiceInstance == null)
                    wResult.Message.Add("FTP服务启动失败。");

                wResult.ErrorMessage = ex.Message;
                wResult.IsSuccessful = false;
                wResult.WorkStatus = false;
            }
            return wResult;
        }
    }
    /// <summary>
    /// FTP允许匿名访问检查
    /// </summary>
    public class FTPAllowGuestDetector : AbstractDetector
    {
        /// <summary>
        /// Set to false only when Check reads an empty registry value; Repair then skips the
        /// registry write. No later Check sets it back to true.
        /// </summary>
        private bool isStall = true;
        /// <summary>
        /// Kept between Check and Repair so the registry write goes to the same machine that was
        /// read. When deteClass is empty, Check does not assign it, so it keeps its previous value,
        /// which is the enum default on first use.
        /// </summary>
        private DetectorClass dc;

        /// <summary>
        /// 检查FTP匿名访问是否允许-需要修改为FTP等于1
        /// </summary>
        /// <param name="deteClass"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
         
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();


            if (deteClass.Count > 0)
            {
                 
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                // The guest-access flag is read from this key under HKEY_LOCAL_MACHINE; Repair
                // writes to the same key and value name.
                string SubKeyPath = @"SYSTEM\CurrentControlSet\Services\ftpsvc\Parameters";
                string PostSetValue = "";

                if (dc == DetectorClass.Local)
                {
                    // Local reads go through Registry.LocalMachine and remote reads through
                    // RegistryHive with a String value kind. In both cases ToString is called
                    // directly on the returned value.
                    PostSetValue = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, SubKeyPath, "AllowGuestAccess").ToString();
                }
                else
                {
                    PostSetValue = RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, SubKeyPath, "AllowGuestAccess", RegistryValueKind.String, dc).ToString();
                }
                // Three outcomes. An empty value is treated as the service not being installed and
                // gives Manual. "0" gives Auto. Any other text, for example "1", counts as guest
                // access allowed and gives None.
                if (String.IsNullOrEmpty(PostSetValue))
                {
                    wResult.IsSuccessful = false;
                    wResult.Message.Add("FTP服务未安装。");
                    m_repairMode = enu_RepairMode.Manual;
                    isStall = false;
                }
                else if (PostSetValue == "0")
                {
                    wResult.IsSuccessful = false;
                    wResult.Message.Add("FTP服务不允许匿名访问。");
                    m_repairMode = enu_RepairMode.Auto;

                }
                else
                {
                    wResult.IsSuccessful = true;
                    wResult.Message.Add("FTP服务允许匿名访问。");
                    m_repairMode = enu_RepairMode.None;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Clear();
                wResult.Message.Add("FTP服务是否允许匿名访问检测异常。");
                m_repairMode = enu_RepairMode.Manual;
                wResult.IsSuccessful = false;
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
            }
            return wResult;
        }


         
        /// <summary>
        /// Writes the string "1" to AllowGuestAccess on the dc saved by Check, using the local or
        /// remote helper to match how the value was read.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                if (isStall)
                {
                    string SubKeyPath = @"SYSTEM\CurrentControlSet\Services\ftpsvc\Parameters";
                    if (dc == DetectorClass.Local)
                    {
                        RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, SubKeyPath, "AllowGuestAccess", "1", RegistryValueKind.String);
                    }
                    else
                    {
                        RegistryHelper.SetRemoteRegistryValue(RegistryHive.LocalMachine, SubKeyPath, "AllowGuestAccess", "1", RegistryValueKind.String, dc);
                    }
                }
                wResult.IsSuccessful = true;
                wResult.Message.Add("已成功设置FTP服务匿名访问。");
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.IsSuccessful = false;
                wResult.ErrorMessage = ex.Message;
                wResult.Message.Add("FTP服务匿名访问设置失败。");
                wResult.WorkStatus = false;
            }
            return wResult;
        }
    }
    /// <summary>
    /// K3CloudService加密服务检测
    /// 加密服务存在后才能继续。
    /// 启动加密服务
    /// </summary>
    public class KDSvrMgrServiceDetector : AbstractDetector
    {
        /// <summary>
        /// Service object found by Check; Repair depends on it and does not query the service
        /// again.
        /// </summary>
        ManagementObject m_serviceInstance = null;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                // A null result means the service is not present on the target, which can only be
                // fixed by hand, so Manual is set.
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDSvrMgrService", dc);
                if (m_serviceInstance != null)
                {
                    // Only the lowercased state "stopped" triggers Auto repair; every other state
                    // is reported as normally started.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        wResult.Message.Add(ResManager.LoadKDString("加密服务[KDSvrmgrService]被禁用。", "013004050835", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.Auto;
                        wResult.IsSuccessful = false;
                    }
                    else
                    {
                        wResult.Message.Add(ResManager.LoadKDString("加密服务[KDSvrmgrService]已正常启动。", "013004050836", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        wResult.IsSuccessful = true;
                    }
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("服务[KDSvrmgrService]不存在。", "013004050837", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wResult.IsSuccessful = false;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Add(ResManager.LoadKDString("检测服务[KDSvrMgrService]状态失败。", "013004050838", SubSystemType.Tools));
                m_repairMode = enu_RepairMode.Manual;
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // With no cached service, the fresh WorkResult is returned with no message and its
                // default status values.
                if (m_serviceInstance == null) return wResult;
                // StartService reports success through its return value. A false return and an
                // exception both produce the same failure message; only the exception sets
                // ErrorMessage.
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    wResult.Message.Add(ResManager.LoadKDString("已成功启动服务[KDSvrMgrService]。", "013004050839", SubSystemType.Tools));
                    wResult.WorkStatus = true;
                    wResult.IsSuccessful = true;
                    return wResult;
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("K/3 加密服务修复失败。", "013004050840", SubSystemType.Tools));
                    wResult.WorkStatus = false;
                    wResult.IsSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                wResult.Message.Add(ResManager.LoadKDString("K/3 加密服务修复失败。", "013004050840", SubSystemType.Tools));
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }
    }

    /// <summary>
    /// MSDTC端口检测
    /// </summary>
    public class MSDTCPortDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            // Send and receive timeouts are both set to 2000 ms by the chained assignment. They do
            // not bound the synchronous Connect call below.
            TcpClient tcpclient = new TcpClient();
            tcpclient.SendTimeout =
            tcpclient.ReceiveTimeout = 2000;

            try
            {

                // Tries a TCP connection to the configured machine name on port 135, the RPC
                // endpoint mapper port. A refused or unreachable connection makes Connect throw,
                // so those cases are reported through the catch with Manual repair.
                tcpclient.Connect(ConfigInfo.GetOptionConfig(dc).MachineName, 135);
                if (tcpclient.Connected)
                {
                    wResult.IsSuccessful = true;
                    wResult.Message.Add("MSDTC端口135已开放");
                    m_repairMode = enu_RepairMode.None;
                }
                else
                {
                    wResult.IsSuccessful = false;
                    wResult.Message.Add("MSDTC端口135被关闭或被防火墙拦截");
                    m_repairMode = enu_RepairMode.Manual;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Clear();
                wResult.Message.Add("MSDTC端口135检测异常。");

                m_repairMode = enu_RepairMode.Manual;
                wResult.IsSuccessful = false;
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
            }
            finally
            {
                // The client is closed on every path, including when Connect throws.
                tcpclient.Close();
                tcpclient = null;
            }

            return wResult;
        }

        /// <summary>
        /// No automatic repair exists for a closed port; Check only ever sets None or Manual, and
        /// Repair returns null.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }

    /// <summary>
    /// MSDTC安全设置检测、允许远程客户端、允许入站、允许出站、XA
    /// </summary>
    public class MSDTCSecurityDetector : AbstractDetector
    {
        /// <summary>
        /// Target saved by Check so that Repair changes the same machine's MSDTC settings.
        /// </summary>
        private DetectorClass dc;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            bool isPass = false;
            try
            {
                // All six flags are read before any message is added. An exception from any one
                // read skips every message and goes to the catch, which leaves m_repairMode
                // unchanged.
                bool isAllowRemoteClient = ComplusHelper.AllowDtcAccess(NetworkDtc.Access, dc);
                bool isAllowClientInbound = ComplusHelper.AllowDtcAccess(NetworkDtc.AccessClients, dc);
                bool isAccessTransactions = ComplusHelper.AllowDtcAccess(NetworkDtc.AccessTransactions, dc);
                bool isAccessInbound = ComplusHelper.AllowDtcAccess(NetworkDtc.AccessInbound, dc);
                bool isAccessOutbound = ComplusHelper.AllowDtcAccess(NetworkDtc.AccessOutbound, dc);
                bool isXaTransactions = ComplusHelper.AllowDtcAccess(NetworkDtc.XaTransactions, dc);
                // Each reported setting combines flags. Remote clients needs Access and
                // AccessClients. Inbound needs Access, AccessTransactions and AccessInbound.
                // Outbound needs Access, AccessTransactions and AccessOutbound. XA needs only
                // XaTransactions.
                if (isAllowRemoteClient && isAllowClientInbound)
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许远程客户端]已启用。", "013001050924", SubSystemType.Tools));
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许远程客户端]未启用。", "013001050925", SubSystemType.Tools));
                    isPass = true;
                }

                // Example: Access true, AccessTransactions true, AccessInbound false. Inbound is
                // reported as not enabled and isPass becomes true. Even if every other setting is
                // fine, the result is Auto repair and IsSuccessful false.
                if (isAllowRemoteClient && isAccessTransactions && isAccessInbound)
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许入站]已启用。", "013001050926", SubSystemType.Tools));
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许入站]未启用。", "013001050927", SubSystemType.Tools));
                    isPass = true;
                }

                if (isAllowRemoteClient && isAccessTransactions && isAccessOutbound)
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许出站]已启用。", "013001050928", SubSystemType.Tools));
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("[允许出站]未启用。", "013001050929", SubSystemType.Tools));
                    isPass = true;
                }

                if (isXaTransactions)
                {
                    wResult.Message.Add(ResManager.LoadKDString("[启用 XA 事务]已启用。", "013001050930", SubSystemType.Tools));
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("[启用 XA 事务]未启用。", "013001050931", SubSystemType.Tools));
                    isPass = true;
                }

                // Any single unmet setting is enough to require repair, because isPass is only
                // ever set to true in the branches above.
                if (isPass)
                {
                    m_repairMode = enu_RepairMode.Auto;
                    wResult.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    wResult.ErrorMessage = ex.InnerException.Message;
                else
                    wResult.ErrorMessage = ex.Message;

                wResult.IsSuccessful = false;
                wResult.Message.Add(ResManager.LoadKDString("检测MSDTC安全配置失败。", "013001050932", SubSystemType.Tools));
                wResult.WorkStatus = false;
            }
            return wResult;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // Repair enables all six flags, including any that were already on, rather than
                // only those Check found missing.
                ComplusHelper.EnableDtcAccess(NetworkDtc.Access, true, dc);
                ComplusHelper.EnableDtcAccess(NetworkDtc.AccessClients, true, dc);
                ComplusHelper.EnableDtcAccess(NetworkDtc.AccessTransactions, true, dc);
                ComplusHelper.EnableDtcAccess(NetworkDtc.AccessInbound, true, dc);
                ComplusHelper.EnableDtcAccess(NetworkDtc.AccessOutbound, true, dc);
                ComplusHelper.EnableDtcAccess(NetworkDtc.XaTransactions, true, dc);

                // The service is looked up again here rather than cached by Check. If it is not
                // found, the flags are still written but no restart happens.
                ManagementObject dtcServiceInstance = ServiceHelper.GetServiceInstance("MSDTC", dc);
                if (dtcServiceInstance != null)
                {
                    //先关闭再启用可以激活ODAC /XA 的注册表项
                    if (dtcServiceInstance["State"].ToString().ToLower() != "stopped")
                        dtcServiceInstance.InvokeMethod("StopService", null);
                    // Reached for both running and stopped services, so a running service is
                    // stopped and then started, and a stopped one is simply started. The return
                    // values of both calls are ignored.
                    ServiceHelper.StartService(dtcServiceInstance);
                }

                wResult.Message.Add(ResManager.LoadKDString("MSDTC安全配置修复成功。", "013001050933", SubSystemType.Tools));
                wResult.IsSuccessful = true;
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Add(ResManager.LoadKDString("MSDTC安全配置修复失败。", "013001050934", SubSystemType.Tools));
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }
    }

    /// <summary>
    /// MSDTC服务检测：有没有停止运行；启动方式是不是自动
    /// </summary>
    public class MSDTCServiceDetector : AbstractDetector
    {
        /// <summary>
        /// Service object cached by Check and started by Repair.
        /// </summary>
        ManagementObject m_dtcServiceInstance = null;

        /// <summary>
        /// Lowercased WMI StartMode text from the last Check; it only changes which message is
        /// shown.
        /// </summary>
        string m_dtcServiceStartMode = null;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                m_dtcServiceInstance = ServiceHelper.GetServiceInstance("MSDTC", dc);
                if (m_dtcServiceInstance != null)
                {
                    m_dtcServiceStartMode = m_dtcServiceInstance["StartMode"].ToString().ToLower();
                    bool checkMode = false;
                    // Only the exact text "automatic" sets checkMode to true; "manual", "disabled"
                    // and any other value leave it false.
                    switch (m_dtcServiceStartMode)
                    {
                        case "manual":
                        case "disabled":
                            checkMode = false;
                            break;
                        case "automatic":
                            checkMode = true;
                            break;
                        default:
                            checkMode = false;
                            break;
                    }
                    // The run state alone decides the outcome. Stopped gives Auto and failure
                    // whatever the start mode. Running gives None and success even when the start
                    // mode is not automatic; only the message text differs.
                    if (m_dtcServiceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        if (checkMode)
                            wResult.Message.Add(ResManager.LoadKDString("MSDTC服务已停止。", "013001050915", SubSystemType.Tools));
                        else
                            wResult.Message.Add(ResManager.LoadKDString("MSDTC服务已停止，且启动方式不是自动。", "013001050915", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.Auto;
                        wResult.IsSuccessful = false;
                    }
                    else
                    {
                        if (checkMode)
                            wResult.Message.Add(ResManager.LoadKDString("MSDTC服务已正常启动，且启动方式是自动。", "013001050916", SubSystemType.Tools));
                        else
                            wResult.Message.Add(ResManager.LoadKDString("MSDTC服务已正常启动，但启动方式不是自动。", "013001050916", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        wResult.IsSuccessful = true;
                    }
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("MSDTC服务不存在。", "013001050917", SubSystemType.Tools));
                    // When the service is missing, Manual is set only if the current mode is
                    // neither Auto nor None. A mode left by an earlier Check on this instance is
                    // therefore kept, and IsSuccessful is then left at its default.
                    if (m_repairMode != enu_RepairMode.Auto && m_repairMode != enu_RepairMode.None)
                    {
                        m_repairMode = enu_RepairMode.Manual;
                        wResult.IsSuccessful = false;
                    }
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Clear();
                wResult.Message.Add(ResManager.LoadKDString("检测MSDTC服务状态失败。", "013001050918", SubSystemType.Tools));

                m_repairMode = enu_RepairMode.Manual;
                wResult.IsSuccessful = false;
                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
            }
            return wResult;
        }

        /// <summary>
        /// Repair only starts the cached service. It does not change the start mode, and it ignores
        /// StartService's return value.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // When Check found no service, nothing is attempted; WorkStatus becomes true and
                // IsSuccessful stays at its default.
                if (m_dtcServiceInstance != null)
                {
                    ServiceHelper.StartService(m_dtcServiceInstance);
                    wResult.Message.Add(ResManager.LoadKDString("已成功启动MSDTC服务。", "013001050920", SubSystemType.Tools));
                    wResult.IsSuccessful = true;
                }
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (m_dtcServiceInstance == null)
                    wResult.Message.Add(ResManager.LoadKDString("MSDTC服务启动失败。", "013001050921", SubSystemType.Tools));

                wResult.ErrorMessage = ex.Message;
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }
    }

    /// <summary>
    /// Detects whether MSMQ is present on the target by asking RegistryHelper for its root path. It
    /// cannot install MSMQ, so a missing install is left to Manual repair and Repair returns null.
    /// </summary>
    public class MsmqInstallDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            try
            {
                // A non-empty root path counts as installed; a null or empty path counts as not
                // installed.
                if (!String.IsNullOrEmpty(RegistryHelper.GetMSMQRootPath(dc)))
                {
                    wResult.Message.Add("MSMQ已安装。");
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }
                else
                {
                    wResult.Message.Add("MSMQ未安装。");
                    wResult.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wResult.Message.Add("MSMQ是否安装检测异常。");
                wResult.IsSuccessful = false;
                wResult.WorkStatus = false;
                wResult.ErrorMessage = ex.Message;
                m_repairMode = enu_RepairMode.Manual;
            }
            return wResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
    /// <summary>
    /// ODAC检测
    /// 存在才能继续
    /// 存在更新
    /// </summary>
    public class OdacInstallDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                    dc = DetectorClass.Local;
            }
            // No try block surrounds this call, so any exception from the ODAC lookup or from
            // ConfigInfo reaches the caller instead of producing a failed result.
            if (!String.IsNullOrEmpty(RegistryHelper.GetODACInstall(dc)))
            {
                wResult.Message.Add(ResManager.LoadKDString("ODAC已安装。", "013002050856", SubSystemType.Tools));
                m_repairMode = enu_RepairMode.None;
                wResult.IsSuccessful = true;
            }
            else
            {
                // A non-empty install string means installed; otherwise only manual installation
                // is offered, and Repair returns null.
                wResult.Message.Add("ODAC未安装。");
                wResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            wResult.WorkStatus = true;
            return wResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }

    /// <summary>
    /// 文件夹共享检查
    /// </summary>
    public class ShareDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();
            try
            {
                // The target list is ignored and sharing is always checked on the local machine.
                if (ComplusHelper.IsShareIPC(DetectorClass.Local))
                {
                    wResult.Message.Add(ResManager.LoadKDString("共享设置正常。", "013001051545", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }
                else
                {
                    wResult.Message.Add(ResManager.LoadKDString("共享设置不正常。", "013001051546", SubSystemType.Tools));
                    // When sharing is not working, a second message gives the manual requirements,
                    // since Repair does nothing and returns null.
                    wResult.Message.Add(ResManager.LoadKDString("非域方式下，保证中间层服务器上的Everyone用户对目录有写的权限，同时必须开启Guest；在域方式下，保证登录的域用户对目录有写的权限。", "013001051547", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wResult.IsSuccessful = false;
                }
                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    wResult.ErrorMessage = ex.InnerException.Message;
                else
                    wResult.ErrorMessage = ex.Message;

                wResult.Message.Add(ResManager.LoadKDString("检测共享设置失败。", "013001051548", SubSystemType.Tools));
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }

    /// <summary>
    /// 操作系统SP1及以上检测
    /// </summary>
    public class Win2003SP1Detector : AbstractDetector
    {
        /// <summary>
        /// Target resolved by Check; Repair does not read it.
        /// </summary>
        private DetectorClass dc;
        /// <summary>
        /// 检测是否为Windows2003SP1操作系统
        /// </summary>
        /// <param name="deteClass"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wResult = new WorkResult();

            bool Pass = false;
            try
            {
                // Unlike most detectors here, target resolution is inside the try, so a config
                // failure is reported as a failed check rather than thrown.
                dc = DetectorClass.Local;
                if (deteClass.Count > 0)
                {
                    dc = deteClass[0];
                    if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                        dc = DetectorClass.Local;
                }

                // The helper's Hashtable is read under the keys "Version" and "SP". The "as
                // string" casts give null for a missing or non-string entry, and StartsWith on
                // null then throws into the catch.
                Hashtable version = ComplusHelper.GetOSVersion(dc);

                string version_value = version["Version"] as string;
                string SPVersion = version["SP"] as string;

                if (version_value.StartsWith("5.2"))
                {
                    // Culture-aware string comparison after uppercasing. For example, "Service
                    // Pack 2" becomes "SERVICE PACK 2", which sorts after "SERVICE PACK 1", so it
                    // is reported as installed.
                    if (SPVersion.ToUpper().CompareTo("SERVICE PACK 1") >= 0)
                    {
                        wResult.Message.Add(String.Format(ResManager.LoadKDString("目标机器的操作系统为 Windows Server 2003，且已安装[{0}]补丁。", "013001050862", SubSystemType.Tools), SPVersion));
                    }
                    else
                    {
                        wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统为 Windows Server 2003，但没有安装SP1及以上补丁。", "013001050863", SubSystemType.Tools));
                    }
                }
                else if (version_value.StartsWith("5.0"))
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows Server 2000。", "013001050870", SubSystemType.Tools));
                }
                else if (version_value.StartsWith("5.1"))
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows XP。", "013001050871", SubSystemType.Tools));
                }
                else if (version_value.StartsWith("6.0"))
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows Server 2008。", "013001050872", SubSystemType.Tools));
                }
                else if (version_value.StartsWith("6.1.7600"))
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows Server 2008 R2。", "013001050873", SubSystemType.Tools));
                }
                else if (version_value.StartsWith("6.1.7601"))
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows 7。", "013001050874", SubSystemType.Tools));
                }
                else if (string.Compare(version_value, "6.2") > 0)
                {
                    wResult.Message.Add(ResManager.LoadKDString("目标机器的操作系统是 Windows Server 2012或更高版本 。", "013001050875", SubSystemType.Tools));
                }


                // Pass is not changed in the branches above, so a completed check always ends with
                // repair None and IsSuccessful true; the messages carry the findings.
                if (Pass)
                {
                    m_repairMode = enu_RepairMode.Auto;
                    wResult.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    wResult.IsSuccessful = true;
                }

                wResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    wResult.ErrorMessage = ex.InnerException.Message;
                else
                    wResult.ErrorMessage = ex.Message;

                wResult.Message.Add(ResManager.LoadKDString("检测操作系统失败。", "013001050865", SubSystemType.Tools));
                wResult.WorkStatus = false;
                wResult.IsSuccessful = false;
            }
            return wResult;
        }

        /// <summary>
        /// Returns a new WorkResult with default values and performs no action.
        /// </summary>
        public override WorkResult Repair(string sName)
        {
            WorkResult workResult = new WorkResult();
            return workResult;
        }
    }
}
