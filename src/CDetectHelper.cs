/*
 * Works out which resource and environment detection items apply to this machine and runs their
 * check, repair or setup steps. Item lists come from JSON files under CONFIG, filtered by the
 * setup type, by the K3 types installed on the machine, and, for resources, by Windows version and
 * bitness. For each item name, InjectByConfig builds an Autofac container from a configuration
 * section named after the item, and the caller resolves an IResDetector or IEnvDetector from it,
 * runs it and disposes it. Every call replaces the single static Container, so each resolve must
 * come straight after its own InjectByConfig. The batch methods write results into ConfigVar
 * lists; the static front-end methods must call a Load*CheckItem method before any per-index call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Autofac.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using Autofac.Builder;


namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Instance members keep their plugin lists per object, while the static lists and Container
    /// are shared by every caller in the process, so two front-end sequences running at once would
    /// overwrite each other's lists and container.
    /// </summary>
    public class CDetectHelper
    {
        /// <summary>
        /// Filled by InitResItem. InstallAction walks it with ConfigVar.m_RescheckResultList, so the
        /// two lists must come from the same ResCheckAction run.
        /// </summary>
        private List<JToken> m_lResPlugins = new List<JToken>();
        /// <summary>
        /// Filled by InitEnvItem and walked by EnvAction, EnvCheckAction and RepairAction; if
        /// InitEnvItem fails, it keeps whatever an earlier run left in it.
        /// </summary>
        private List<JToken> m_lEnvPlugins = new List<JToken>();
        //从文件读取的资源和环境配置
        public static List<JToken> m_lResItem = new List<JToken>();
        // 环境检测项
        public static List<JToken> m_lEnvItem = new List<JToken>();

        /// <summary>
        /// Filled by LoadAdvCheckItem with FCheckItemName tokens; unlike the other lists, each
        /// token is already a complete section name, so the Adv methods pass an empty suffix to
        /// InjectByConfig.
        /// </summary>
        public static List<JToken> m_lAdvEnvItem = new List<JToken>();

        /// <summary>
        /// Autofac依赖注入容器
        /// </summary>
        private static IContainer Container { get; set; }
        /// <summary>
        /// 资源检测项
        /// </summary>
        public void ResCheckAction()
        {
            // One exception ends the whole loop, so items after a failing detector get no entry in
            // m_RescheckResultList, and the error is only logged.
            try
            {
                // InitResItem catches its own errors, so a missing or malformed ResConfig.json
                // leaves m_lResPlugins as it was and this loop runs over the old list.
                InitResItem();
                // Cleared first so that its entries match, in order, only the detectors that pass
                // the filter below in this run; InstallAction depends on that order.
                ConfigVar.m_RescheckResultList.Clear();
                LogHelper.Debug("进入到CheckAction，插件数量为：" + m_lResPlugins.Count);
                foreach (JToken jPlugIns in m_lResPlugins)
                {
                    //注入插件
                    InjectByConfig(jPlugIns.Value<string>(), "ResDetector");
                    IResDetector tResDetector = Container.Resolve<IResDetector>();
                    // Only detectors whose sFilePath is found by FindInstallExist, or that are
                    // repaired manually, are checked and add a result; the others add nothing, so
                    // the result list can be shorter than m_lResPlugins.
                    if ((CSetupHelpr.FindInstallExist(tResDetector.sFilePath) == true) || (tResDetector.RepairMode==EnuResRepairMode.Manual))
                    {
                        // 执行检查
                        WorkResult tWorkRes = tResDetector.Check();
                        // WorkStatus false means the check itself could not run, which is recorded
                        // as Error; otherwise IsSuccessful picks Ready when true and Install when
                        // false.
                        if (tWorkRes.WorkStatus)
                        {
                            ConfigVar.m_RescheckResultList.Add(tWorkRes.IsSuccessful ? EnuCheckResult.Ready : EnuCheckResult.Install);

                            LogHelper.Debug("资源检测项" + tResDetector.NameEx + "检测结果" + (tWorkRes.IsSuccessful ? "检测通过" : "检测准备修复"));

                        }
                        else
                        {
                            ConfigVar.m_RescheckResultList.Add(EnuCheckResult.Error);

                            LogHelper.Debug("资源检测项" + tResDetector.NameEx + "检测出错！" + tWorkRes.ErrorMessage);

                        }
                        // Disposes the container built for this item before the next item builds a
                        // new one.
                        Container.Dispose();
                    }

                }
            }
            catch (Exception x)
            {
                LogHelper.Error("CDetectHelper->ResCheckAction: " + x);
            }

        }

        /// <summary>
        /// Checks and then repairs each environment item in one pass. It clears
        /// m_EnvcheckResultList but adds nothing to it, so the outcome of each item reaches only
        /// the log.
        /// </summary>
        public void EnvAction()
        {
            try
            {
                InitEnvItem();
                ConfigVar.m_EnvcheckResultList.Clear();
                LogHelper.Debug("进入到EnvAction，插件数量为：" + m_lEnvPlugins.Count);

                // Computed once before the loop, so every Check and Repair in this run gets the
                // same class list.
                List<EnvDetectorClass> lCheckEnvClass = getCheckEnvDetectorClass();

                foreach (JToken jPlugIns in m_lEnvPlugins)
                {
                    //注入插件
                    InjectByConfig(jPlugIns.Value<string>(), "EnvDetector");

                    IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
                    LogHelper.Debug("环境检测项：" + tEnvDetector.NameEx);
                    // 执行检查
                    WorkResult tWorkRes = tEnvDetector.Check(lCheckEnvClass);

                    // Repair runs only when the check reports the item as not satisfied and the item
                    // is not repaired by hand. The result of the check is then replaced by the
                    // result of the repair.
                    if (!tWorkRes.IsSuccessful && tEnvDetector.RepairMode != EnuEnvRepairMode.Manual)
                    {
                        tWorkRes = tEnvDetector.Repair(lCheckEnvClass);
                        // The count test guards the Message[0] read, so a repair that returns no
                        // messages logs nothing at all, even when it failed.
                        if (tWorkRes.Message.Count > 0)
                        {
                            LogHelper.Debug("环境检测项：" + tEnvDetector.NameEx + " 修复结果为：" + (tWorkRes.WorkStatus == true ? tWorkRes.Message[0] : tWorkRes.ErrorMessage));

                        }
                    }
                    else
                    {
                        LogHelper.Debug("环境检测项：" + tEnvDetector.NameEx + "检测通过，无需修复！");
                    }
                    Container.Dispose();
                }
            }
            catch (Exception x)
            {
                LogHelper.Error("CDetectHelper->EnvCheckAction: " + x);
            }
        }
        /// <summary>
        /// 环境检查项
        /// </summary>
        public void EnvCheckAction()
        {
            // Records one result for every item in m_lEnvPlugins, with no filter, so the result
            // list lines up by index with m_lEnvPlugins unless an exception stops the loop early.
            try
            {
                InitEnvItem();
                ConfigVar.m_EnvcheckResultList.Clear();
                LogHelper.Debug("进入到EnvCheckAction，插件数量为：" + m_lEnvPlugins.Count);

                foreach (JToken jPlugIns in m_lEnvPlugins)
                {
                    //注入插件
                    InjectByConfig(jPlugIns.Value<string>(), "EnvDetector");
                    IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();

                    // 执行检查
                    WorkResult tWorkRes = tEnvDetector.Check(getCheckEnvDetectorClass());
                    if (tWorkRes.WorkStatus)
                    {

                        // Uses the same mapping as ResCheckAction: WorkStatus false gives Error,
                        // otherwise IsSuccessful gives Ready or Install.
                        ConfigVar.m_EnvcheckResultList.Add(tWorkRes.IsSuccessful ? EnuCheckResult.Ready : EnuCheckResult.Install);

                    }
                    else
                    {
                        ConfigVar.m_EnvcheckResultList.Add(EnuCheckResult.Error);
                    }
                    Container.Dispose();
                }
            }
            catch (Exception x)
            {
                LogHelper.Error("CDetectHelper->EnvCheckAction: " + x);
            }
        }

        /// <summary>
        /// 资源检测项
        /// </summary>
        public void InitResItem()
        {
            try
            {
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\ResConfig.json"))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    // An entry is kept when the setup type is "FULL" or its FK3Type equals the
                    // setup type, and its FWinVersion and FOSBits equal the current values
                    // exactly; the FRes arrays of the kept entries are then flattened in file
                    // order. With "FULL" the FK3Type test short-circuits, so entries without that
                    // field are read only in the other modes, where a missing field throws and is
                    // caught below.
                    m_lResPlugins = tJson.SelectToken("ResInfoLists")
                        .Where(r => ((ConfigVar.m_K3SetupType == "FULL" || r["FK3Type"].Value<string>() == ConfigVar.m_K3SetupType) && r["FWinVersion"].Value<string>() == ConfigVar.m_WindowsVersion && r["FOSBits"].Value<string>() == ConfigVar.m_WindowsBit))
                        .SelectMany(r => r["FRes"]).Distinct().ToList();
                    LogHelper.Debug("InitResItem参数值：" + ConfigVar.m_K3SetupType + ConfigVar.m_WindowsVersion + ConfigVar.m_WindowsBit);

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitResItem:", ex);
            }

        }
        /// <summary>
        /// 环境检测项
        /// </summary>
        public void InitEnvItem()
        {
            try
            {
                List<string> lK3Type = new List<string>();
                // In SetUp mode only the chosen setup type counts. Otherwise the installed types
                // are taken from GetInstallK3Type split on '+', so "Client+AppServer" becomes
                // ["Client", "AppServer"].
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\EnvConfig.json"))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    // The "FULL" test reads m_K3SetupType directly rather than lK3Type.
                    // Environment entries have no Windows version or bitness filter; an entry
                    // counts when its FK3Type is in lK3Type.
                    m_lEnvPlugins = tJson.SelectToken("EnvInfoLists")
                        .Where(r => ConfigVar.m_K3SetupType == "FULL" || lK3Type.Contains(r["FK3Type"].Value<string>()))
                        .SelectMany(r => r["FEnvItem"]).Distinct().ToList();
                    LogHelper.Debug("InitEnvItem：" + lK3Type);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitEnvItem:", ex);
            }
        }

        /// <summary>
        /// Must run after ResCheckAction on the same object. It walks m_lResPlugins again with the
        /// same FindInstallExist/Manual filter and takes results from m_RescheckResultList in
        /// order, so the nth detector that passes gets the nth result.
        /// </summary>
        public void InstallAction()
        {
            try
            {
                int iResult = 0;
                for (int i = 0; i < m_lResPlugins.Count; i++)
                {

                    //注入插件
                    InjectByConfig(m_lResPlugins[i].Value<string>(), "ResDetector");
                    IResDetector tResDetector = Container.Resolve<IResDetector>();

                    if ((CSetupHelpr.FindInstallExist(tResDetector.sFilePath) == true) || (tResDetector.RepairMode == EnuResRepairMode.Manual))
                    {
                        // iResult only moves forward for detectors that pass the filter, mirroring
                        // how ResCheckAction appended entries; the stored check result is set on
                        // the detector before Setup runs.
                        tResDetector.CheckResult = ConfigVar.m_RescheckResultList[iResult++];
                        // 执行插件
                        WorkResult tWorkRes = tResDetector.Setup();
                        // The failure text appends ErrorMessage only when IsSuccessful is false; a
                        // success logs no message.
                        LogHelper.Debug("资源安装项 " + tResDetector.NameEx + (tWorkRes.IsSuccessful ? "安装成功" : "安装失败" + tWorkRes.ErrorMessage));
                        Container.Dispose();
                    }
                }

            }
            catch (Exception x)
            {
                LogHelper.Error("CDetectHelper->InstallAction", x);
            }
        }

        /// <summary>
        /// Repairs every item in m_lEnvPlugins without checking first and without looking at
        /// RepairMode. It relies on InitEnvItem having been run earlier through EnvAction or
        /// EnvCheckAction.
        /// </summary>
        public void RepairAction()
        {
            try
            {
                for (int i = 0; i < m_lEnvPlugins.Count; i++)
                {

                    //注入插件
                    InjectByConfig(m_lEnvPlugins[i].Value<string>(), "EnvDetector");
                    IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();

                    // 执行插件
                    WorkResult tWorkRes = tEnvDetector.Repair(getCheckEnvDetectorClass());
                    Container.Dispose();
                }

            }
            catch (Exception x)
            {
                LogHelper.Error("CDetectHelper->RepairAction", x);
            }
        }

        private void InjectByAPI()
        {
        }



        /// <summary>
        /// 执行注册容器
        /// </summary>
        private static void InjectByConfig(string sectionName, string sectionEndStr)
        {
            // Builds a fresh container from the configuration section named sectionName +
            // sectionEndStr, read by Autofac.Configuration's ConfigurationSettingsReader. The
            // static Container is replaced without disposing the previous one, so callers dispose
            // it themselves once they have used the resolved detector.
            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterModule(new ConfigurationSettingsReader(sectionName + sectionEndStr));
            Container = builder.Build();
        }

        /// <summary>
        /// 通过代码注入，未成功
        /// </summary>
        private void InjectByCode()
        {
            //注册
            ContainerBuilder builder = new ContainerBuilder();
            Assembly ass = Assembly.GetExecutingAssembly();
            builder.RegisterAssemblyTypes(ass).As<IResDetector>();
        }

        /// <summary>
        /// Maps the codes "1" to "6" to one DetectorClass each; any other value, including null,
        /// falls to the default and gives App, so the list always holds exactly one element.
        /// </summary>
        private List<DetectorClass> getCheckDetectorClass(string sType)
        {
            List<DetectorClass> tList = new List<DetectorClass>();
            switch (sType)
            {
                case "1":
                    tList.Add(DetectorClass.Client);
                    break;
                case "2":
                    tList.Add(DetectorClass.App);
                    break;
                case "3":
                    tList.Add(DetectorClass.WebServer);
                    break;
                case "4":
                    tList.Add(DetectorClass.DataServer);
                    break;
                case "5":
                    tList.Add(DetectorClass.Grabage);
                    break;
                case "6":
                    tList.Add(DetectorClass.DBIndex);
                    break;
                default:
                    tList.Add(DetectorClass.App);
                    break;
            }
            return tList;
        }

        /// <summary>
        /// In SetUp mode one setup type maps to one class, "FULL" maps to all four, and an unknown
        /// value gives an empty list. Otherwise each '+' part of the installed types is mapped on
        /// its own, so "Client+DBServer" gives [Client, DBServer]. Unknown parts are skipped, and
        /// matching is case-sensitive.
        /// </summary>
        private static List<EnvDetectorClass> getCheckEnvDetectorClass()
        {
            List<EnvDetectorClass> tList = new List<EnvDetectorClass>();
            if (ConfigVar.m_AssistType == "SetUp")
            {

                switch (ConfigVar.m_K3SetupType)
                {
                    case "Client":
                        tList.Add(EnvDetectorClass.Client);
                        break;
                    case "AppServer":
                        tList.Add(EnvDetectorClass.AppServer);
                        break;
                    case "WEBServer":
                        tList.Add(EnvDetectorClass.WEBServer);
                        break;
                    case "DBServer":
                        tList.Add(EnvDetectorClass.DBServer);
                        break;
                    case "FULL":
                        tList.Add(EnvDetectorClass.Client);
                        tList.Add(EnvDetectorClass.AppServer);
                        tList.Add(EnvDetectorClass.WEBServer);
                        tList.Add(EnvDetectorClass.DBServer);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                foreach (var k3type in CCheckHelper.GetInstallK3Type().Split('+').ToList())
                {
                    switch (k3type)
                    {
                        case "Client":
                            tList.Add(EnvDetectorClass.Client);
                            break;
                        case "AppServer":
                            tList.Add(EnvDetectorClass.AppServer);
                            break;
                        case "WEBServer":
                            tList.Add(EnvDetectorClass.WEBServer);
                            break;
                        case "DBServer":
                            tList.Add(EnvDetectorClass.DBServer);
                            break;
                    }
                }
            }

            return tList;

        }

        private static bool CheckByReg(string strComponent, string strName)
        {
            return true;

        }
        public bool CheckComponent()
        {
            return true;

        }


        #region 前端显示接口程序
        /// <summary>
        /// 用于页面显示资源检查项目初始化
        /// </summary>
        /// <returns></returns>
        public static List<Hashtable> InitResCheckItems()
        {
            // Applies the same filter as InitResItem, but into a local list, so m_lResPlugins and
            // the ConfigVar result lists are left untouched.
            List<JToken> lResConfigId = new List<JToken>();
            List<Hashtable> lReturn = new List<Hashtable>();
            try
            {
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\ResConfig.json"))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    lResConfigId = tJson.SelectToken("ResInfoLists")
                        .Where(r => ((ConfigVar.m_K3SetupType == "FULL" || r["FK3Type"].Value<string>() == ConfigVar.m_K3SetupType) && r["FWinVersion"].Value<string>() == ConfigVar.m_WindowsVersion && r["FOSBits"].Value<string>() == ConfigVar.m_WindowsBit))
                        .SelectMany(r => r["FRes"]).Distinct().ToList();
                    LogHelper.Debug("InitResCheckItems参数值：" + ConfigVar.m_K3SetupType + ConfigVar.m_WindowsVersion + ConfigVar.m_WindowsBit);

                }

                // Each detector is resolved only to read sImg and NameEx for its display row; no
                // Check is run.
                foreach (JToken jPlugIns in lResConfigId)
                {
                    //注入插件
                    InjectByConfig(jPlugIns.Value<string>(), "ResDetector");
                    // 执行插件
                    IResDetector tResDetector = Container.Resolve<IResDetector>();

                    Hashtable hShow = new Hashtable()
                     {
                        {"FImg",tResDetector.sImg},
                        {"FName",tResDetector.NameEx}
                     };
                    lReturn.Add(hShow);
                    Container.Dispose();
                }
                // On any failure the method returns null rather than an empty list, so callers
                // must test for null.
                return lReturn;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitResCheckItems:", ex);
                return null;
            }

        }

        /// <summary>
        /// Applies the same type filter as InitEnvItem to EnvConfig.json and returns one FImg/FName
        /// row per item; on failure it returns null.
        /// </summary>
        public static List<Hashtable> InitEnvCheckItems()
        {
            List<JToken> lResConfigId = new List<JToken>();
            List<Hashtable> lReturn = new List<Hashtable>();
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\EnvConfig.json"))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    lResConfigId = tJson.SelectToken("EnvInfoLists")
                        .Where(r => ConfigVar.m_K3SetupType == "FULL" || lK3Type.Contains(r["FK3Type"].Value<string>()))
                        .SelectMany(r => r["FEnvItem"]).Distinct().ToList();
                    LogHelper.Debug("InitEnvItem：" + lK3Type);
                }

                foreach (JToken jPlugIns in lResConfigId)
                {
                    //注入插件
                    InjectByConfig(jPlugIns.Value<string>(), "EnvDetector");
                    // 执行插件
                    IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();

                    Hashtable hShow = new Hashtable()
                     {
                        {"FImg",tEnvDetector.sImg},
                        {"FName",tEnvDetector.NameEx}
                     };
                    lReturn.Add(hShow);
                    Container.Dispose();
                }
                return lReturn;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitEnvCheckItems:", ex);
                return null;
            }
        }

        /// <summary>
        /// Fills m_lResItem and returns its count, which the caller uses as the index range 0 to
        /// count-1 for LoadResItemInfo, CheckResItem and RepairResItem. On failure it returns 0,
        /// and m_lResItem keeps any earlier content.
        /// </summary>
        public static int LoadResCheckItem()
        {
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\ResConfig.json"))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    // Unlike InitResItem, "FULL" is looked up in lK3Type, so outside SetUp mode
                    // every type counts only when GetInstallK3Type reports a "FULL" part.
                    m_lResItem = tJson.SelectToken("ResInfoLists")
                        .Where(r => (lK3Type.Contains("FULL") || lK3Type.Contains(r["FK3Type"].Value<string>())) && r["FWinVersion"].Value<string>() == ConfigVar.m_WindowsVersion && r["FOSBits"].Value<string>() == ConfigVar.m_WindowsBit)
                        .SelectMany(r => r["FRes"]).Distinct().ToList();
                    // Aggregate ends each type with a newline, so ["Client", "AppServer"] is
                    // logged as "Client\nAppServer\n".
                    LogHelper.Debug("InitResItem参数值：" + ConfigVar.m_K3SetupType + ConfigVar.m_WindowsVersion + ConfigVar.m_WindowsBit + lK3Type.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                    return m_lResItem.Count;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->LoadResCheckItem:", ex);
                return 0;
            }
        }

        /// <summary>
        /// There is no try block, so an index outside m_lResItem, or a section that cannot be read,
        /// throws to the caller.
        /// </summary>
        public static Hashtable LoadResItemInfo(int iIndex)
        {
            InjectByConfig(m_lResItem[iIndex].Value<string>(), "ResDetector");
            // 执行插件
            IResDetector tResDetector = Container.Resolve<IResDetector>();
            Hashtable hShow = new Hashtable();
            hShow.Add("FImg", tResDetector.sImg);
            hShow.Add("FName", tResDetector.NameEx);

            Container.Dispose();

            return hShow;
        }

        /// <summary>
        /// Unlike ResCheckAction, no FindInstallExist filter is applied, so any loaded item is
        /// checked. There is no try block, so resolve or index errors reach the caller.
        /// </summary>
        public static Hashtable CheckResItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();

            InjectByConfig(m_lResItem[iIndex].Value<string>(), "ResDetector");
            // 执行插件
            IResDetector tResDetector = Container.Resolve<IResDetector>();

            WorkResult tWorkRes = tResDetector.Check();

            // The container is disposed right after Check; building the row below reads only
            // tWorkRes.
            Container.Dispose();
            if (tWorkRes.WorkStatus)
            {
                hReturn.Add("FCheckResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                // Messages are joined with a newline after each, so ["a", "b"] gives "a\nb\n" and
                // an empty list gives "".
                hReturn.Add("FCheckInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
            }
            else
            {
                hReturn.Add("FCheckResult", EnumItemState.Error);
                hReturn.Add("FCheckInfo", tWorkRes.ErrorMessage);
            }
            return hReturn;
        }

        /// <summary>
        /// Manual items return RepairManua with their sManualDesc and never run Setup. Other items
        /// run Setup, and the result is mapped the same way as CheckResItem. Any exception,
        /// including a bad index, comes back as Error with the full exception text instead of being
        /// thrown.
        /// </summary>
        public static Hashtable RepairResItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();
            try
            {
                InjectByConfig(m_lResItem[iIndex].Value<string>(), "ResDetector");
                // 执行插件
                IResDetector tResDetector = Container.Resolve<IResDetector>();
                if (tResDetector.RepairMode == EnuResRepairMode.Manual)
                {
                    Container.Dispose();
                    hReturn.Add("FRepairResult", EnumItemState.RepairManua);
                    hReturn.Add("FRepairInfo", tResDetector.sManualDesc);
                    return hReturn;
                }

                WorkResult tWorkRes = tResDetector.Setup();
                Container.Dispose();
                if (tWorkRes.WorkStatus)
                {
                    hReturn.Add("FRepairResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                    hReturn.Add("FRepairInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                }
                else
                {
                    hReturn.Add("FRepairResult", EnumItemState.Error);
                    hReturn.Add("FRepairInfo", tWorkRes.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->RepairResItem", ex);
                hReturn.Add("FRepairResult", EnumItemState.Error);
                hReturn.Add("FRepairInfo", ex.ToString());
            }
            
            return hReturn;
        }

        /// <summary>
        /// sType only picks the file: "SetUp" reads EnvConfig.json and anything else reads
        /// RepairEnvConfig.json. The K3 types still follow ConfigVar.m_AssistType. The method fills
        /// m_lEnvItem for the per-index Env methods and returns its count, or 0 on failure.
        /// </summary>
        public static int LoadEnvCheckItem(string sType)
        {
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }

                string sConfigFile = @"CONFIG\EnvConfig.json";
                if (sType != "SetUp")
                {
                    sConfigFile = @"CONFIG\RepairEnvConfig.json";
                }
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    m_lEnvItem = tJson.SelectToken("EnvInfoLists")
                        .Where(r => lK3Type.Contains("FULL") || lK3Type.Contains(r["FK3Type"].Value<string>()))
                        .SelectMany(r => r["FEnvItem"]).Distinct().ToList();
                    LogHelper.Debug("InitEnvItem：" + lK3Type);
                    return m_lEnvItem.Count;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitEnvItem:", ex);
                return 0;
            }
        }

        public static int LoadAdvCheckItem()
        {
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }

                // Returns 0 without touching m_lAdvEnvItem when no type is known; an empty result
                // from GetInstallK3Type splits into [""], which the single-empty-entry test below
                // catches.
                if (lK3Type.Count <= 0)
                {
                    return 0;
                }
                if (lK3Type.Count == 1)
                {
                    if (string.IsNullOrEmpty(lK3Type[0]))
                    {
                        return 0;
                    }
                }

                string sConfigFile = @"CONFIG\AdvItem.json";
                // A missing AdvItem.json is treated as "no advanced items" rather than an error;
                // InitAdvItem is what creates the file from its template.
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
                {
                    return 0;
                }

                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    // An entry is kept when FEnable is true and either "FULL" is in lK3Type or
                    // FK3Type contains any of the types as a case-insensitive substring, so an
                    // FK3Type of "Client+AppServer" matches the type "appserver". Select, not
                    // SelectMany, is used, so each entry gives exactly one FCheckItemName.
                    m_lAdvEnvItem = tJson.SelectToken("FItemList")
                        .Where(r => r["FEnable"].Value<Boolean>() && (lK3Type.Contains("FULL") || lK3Type.Any(s => r["FK3Type"].Value<string>().IndexOf(s,StringComparison.OrdinalIgnoreCase)>=0)))
                        .Select(r => r["FCheckItemName"]).Distinct().ToList();
                    LogHelper.Debug("LoadAdvCheckItem：" + lK3Type.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                    return m_lAdvEnvItem.Count;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->InitEnvItem:", ex);
                return 0;
            }
        }

        /// <summary>
        /// Reads InsAfterEnvConfig.json with the same type filter as LoadEnvCheckItem and repairs
        /// every non-manual item, without checking first and without recording results. An
        /// exception ends the loop for the remaining items.
        /// </summary>
        public static void RepairInsAfterEnvItem()
        {
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }

                string sConfigFile = @"CONFIG\InsAfterEnvConfig.json";

                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    List<JToken> lInsAfterEnvItem = tJson.SelectToken("EnvInfoLists")
                        .Where(r => lK3Type.Contains("FULL") || lK3Type.Contains(r["FK3Type"].Value<string>()))
                        .SelectMany(r => r["FEnvItem"]).Distinct().ToList();

                    LogHelper.Debug("LoadInsAfterEnvCheckItem：" + lK3Type);

                    foreach (JToken jInsAfterEnvItem in lInsAfterEnvItem)
                    {
                        //注入插件
                        InjectByConfig(jInsAfterEnvItem.Value<string>(), "EnvDetector");
                        IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();

                        if (tEnvDetector.RepairMode == EnuEnvRepairMode.Manual)
                        {
                            Container.Dispose();
                            continue;
                        }

                        // The class list is rebuilt for each item, so it follows ConfigVar as it
                        // stands at that moment.
                        List<EnvDetectorClass> lCheckEnvClass = getCheckEnvDetectorClass();
                        tEnvDetector.Repair(lCheckEnvClass);
                        Container.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->LoadInsAfterEnvCheckItem:", ex);
            }
        }

        /// <summary>
        /// Reads InsAfterResConfig.json with the type, Windows version and bitness filter used by
        /// LoadResCheckItem, then runs Setup on every non-manual resource item without checking
        /// first. An exception ends the loop, and the error is only logged.
        /// </summary>
        public static void RepairInsAfterResItem()
        {
            try
            {
                List<string> lK3Type = new List<string>();
                if (ConfigVar.m_AssistType == "SetUp")
                {
                    lK3Type.Add(ConfigVar.m_K3SetupType);
                }
                else
                {
                    lK3Type = CCheckHelper.GetInstallK3Type().Split('+').ToList();
                }
                string sConfigFile = @"CONFIG\InsAfterResConfig.json";
                using (StreamReader tSr = File.OpenText(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
                {
                    JObject tJson = (JObject)JToken.ReadFrom(new JsonTextReader(tSr));
                    List<JToken> lInsAfterResItem = tJson.SelectToken("ResInfoLists")
                        .Where(r => (lK3Type.Contains("FULL") || lK3Type.Contains(r["FK3Type"].Value<string>())) && r["FWinVersion"].Value<string>() == ConfigVar.m_WindowsVersion && r["FOSBits"].Value<string>() == ConfigVar.m_WindowsBit)
                        .SelectMany(r => r["FRes"]).Distinct().ToList();
                    LogHelper.Debug("LoadInsAfterResCheckItem参数值：" + ConfigVar.m_K3SetupType + ConfigVar.m_WindowsVersion + ConfigVar.m_WindowsBit + lK3Type.Aggregate("", (current, msg) => current + msg + Environment.NewLine));

                    foreach (JToken jInsAfterResItem in lInsAfterResItem)
                    {
                        InjectByConfig(jInsAfterResItem.Value<string>(), "ResDetector");
                        IResDetector tResDetector = Container.Resolve<IResDetector>();
                        if (tResDetector.RepairMode == EnuResRepairMode.Manual)
                        {
                            Container.Dispose();
                            continue;
                        }
                        tResDetector.Setup();
                        Container.Dispose();
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->LoadInsAfterResCheckItem:", ex);
            }
        }

        /// <summary>
        /// Needs LoadEnvCheckItem to have filled m_lEnvItem; there is no try block, so a bad index
        /// throws to the caller.
        /// </summary>
        public static Hashtable LoadEnvItemInfo(int iIndex)
        {
            InjectByConfig(m_lEnvItem[iIndex].Value<string>(), "EnvDetector");
            // 执行插件
            IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
            Hashtable hShow = new Hashtable();
            hShow.Add("FImg", tEnvDetector.sImg);
            hShow.Add("FName", tEnvDetector.NameEx);

            Container.Dispose();

            return hShow;
        }

        /// <summary>
        /// The item's kind is decided only by whether its name contains "EnvDetector":
        /// "XEnvDetector" resolves an IEnvDetector, and any other name is treated as a resource
        /// detector. FType tells the caller which kind was used.
        /// </summary>
        public static Hashtable LoadAdvEnvItemInfo(int iIndex)
        {
            InjectByConfig(m_lAdvEnvItem[iIndex].Value<string>(), "");
            if (m_lAdvEnvItem[iIndex].Value<string>().Contains("EnvDetector"))
            {
                // 执行插件
                IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
                Hashtable hShow = new Hashtable();
                hShow.Add("FImg", tEnvDetector.sImg);
                hShow.Add("FName", tEnvDetector.NameEx);
                hShow.Add("FType", "EnvDetector");
                Container.Dispose();
                return hShow;
            }
            else
            {
                // 执行插件
                IResDetector tResDetector = Container.Resolve<IResDetector>();
                Hashtable hShow = new Hashtable();
                hShow.Add("FImg", tResDetector.sImg);
                hShow.Add("FName", tResDetector.NameEx);
                hShow.Add("FType", "ResDetector");
                Container.Dispose();
                return hShow;
            }
        }

        /// <summary>
        /// Resolves from m_lEnvItem, so LoadEnvCheckItem must run first. Check gets the current
        /// class list, and the row is built the same way as in CheckResItem. There is no try block.
        /// </summary>
        public static Hashtable CheckEnvItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();

            InjectByConfig(m_lEnvItem[iIndex].Value<string>(), "EnvDetector");
            // 执行插件
            IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
            List<EnvDetectorClass> lCheckEnvClass = getCheckEnvDetectorClass();
            WorkResult tWorkRes = tEnvDetector.Check(lCheckEnvClass);

            Container.Dispose();
            if (tWorkRes.WorkStatus)
            {
                hReturn.Add("FCheckResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                hReturn.Add("FCheckInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
            }
            else
            {
                hReturn.Add("FCheckResult", EnumItemState.Error);
                hReturn.Add("FCheckInfo", tWorkRes.ErrorMessage);
            }
            return hReturn;
        }

        /// <summary>
        /// Mirrors RepairResItem for environment items: manual items return RepairManua with
        /// sManualDesc, others run Repair with the current class list, and exceptions come back as
        /// Error with the exception text.
        /// </summary>
        public static Hashtable RepairEnvItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();
            try
            {
                InjectByConfig(m_lEnvItem[iIndex].Value<string>(), "EnvDetector");
                // 执行插件
                IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();

                if (tEnvDetector.RepairMode == EnuEnvRepairMode.Manual)
                {
                    Container.Dispose();
                    hReturn.Add("FRepairResult", EnumItemState.RepairManua);
                    hReturn.Add("FRepairInfo", tEnvDetector.sManualDesc);
                    return hReturn;
                }

                List<EnvDetectorClass> lCheckEnvClass = getCheckEnvDetectorClass();
                WorkResult tWorkRes = tEnvDetector.Repair(lCheckEnvClass);

                Container.Dispose();
                if (tWorkRes.WorkStatus)
                {
                    hReturn.Add("FRepairResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                    hReturn.Add("FRepairInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                }
                else
                {
                    hReturn.Add("FRepairResult", EnumItemState.Error);
                    hReturn.Add("FRepairInfo", tWorkRes.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->RepairResItem", ex);
                hReturn.Add("FRepairResult", EnumItemState.Error);
                hReturn.Add("FRepairInfo", ex.ToString());
            }
            
            return hReturn;
        }

        /// <summary>
        /// Uses the same name-based dispatch as LoadAdvEnvItemInfo and the same result mapping as
        /// the other Check methods; with no try block, resolve errors reach the caller.
        /// </summary>
        public static Hashtable CheckAdvEnvItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();

            InjectByConfig(m_lAdvEnvItem[iIndex].Value<string>(), "");
            
            if (m_lAdvEnvItem[iIndex].Value<string>().Contains("EnvDetector"))
            {
                IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
                WorkResult tWorkRes = tEnvDetector.Check(getCheckEnvDetectorClass());
                Container.Dispose();
                if (tWorkRes.WorkStatus)
                {
                    hReturn.Add("FCheckResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                    hReturn.Add("FCheckInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                }
                else
                {
                    hReturn.Add("FCheckResult", EnumItemState.Error);
                    hReturn.Add("FCheckInfo", tWorkRes.ErrorMessage);
                }
            }
            else
            {
                // 执行插件
                IResDetector tResDetector = Container.Resolve<IResDetector>();

                WorkResult tWorkRes = tResDetector.Check();

                Container.Dispose();
                if (tWorkRes.WorkStatus)
                {
                    hReturn.Add("FCheckResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                    hReturn.Add("FCheckInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                }
                else
                {
                    hReturn.Add("FCheckResult", EnumItemState.Error);
                    hReturn.Add("FCheckInfo", tWorkRes.ErrorMessage);
                }
            }

            return hReturn;
        }

        /// <summary>
        /// Uses the same name-based dispatch as CheckAdvEnvItem. Manual items of either kind return
        /// RepairManua with their sManualDesc. Otherwise an environment item runs Repair and a
        /// resource item runs Setup, and exceptions come back as Error with the exception text.
        /// </summary>
        public static Hashtable RepairAdvEnvItem(int iIndex)
        {
            Hashtable hReturn = new Hashtable();
            try
            {
                InjectByConfig(m_lAdvEnvItem[iIndex].Value<string>(), "");
              
                if (m_lAdvEnvItem[iIndex].Value<string>().Contains("EnvDetector"))
                {
                    // 执行插件
                    IEnvDetector tEnvDetector = Container.Resolve<IEnvDetector>();
                    // 是否支持手动设置
                    if (tEnvDetector.RepairMode == EnuEnvRepairMode.Manual)
                    {
                        Container.Dispose();
                        hReturn.Add("FRepairResult", EnumItemState.RepairManua);
                        hReturn.Add("FRepairInfo", tEnvDetector.sManualDesc);
                        return hReturn;
                    }

                    List<EnvDetectorClass> lCheckEnvClass = getCheckEnvDetectorClass();
                    WorkResult tWorkRes = tEnvDetector.Repair(lCheckEnvClass);

                    Container.Dispose();
                    if (tWorkRes.WorkStatus)
                    {
                        hReturn.Add("FRepairResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                        hReturn.Add("FRepairInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                    }
                    else
                    {
                        hReturn.Add("FRepairResult", EnumItemState.Error);
                        hReturn.Add("FRepairInfo", tWorkRes.ErrorMessage);
                    }
                }
                else
                {
                    // 执行插件
                    IResDetector tResDetector = Container.Resolve<IResDetector>();
                    if (tResDetector.RepairMode == EnuResRepairMode.Manual)
                    {
                        Container.Dispose();
                        hReturn.Add("FRepairResult", EnumItemState.RepairManua);
                        hReturn.Add("FRepairInfo", tResDetector.sManualDesc);
                        return hReturn;
                    }

                    WorkResult tWorkRes = tResDetector.Setup();
                    Container.Dispose();

                    if (tWorkRes.WorkStatus)
                    {
                        hReturn.Add("FRepairResult", tWorkRes.IsSuccessful ? EnumItemState.Ready : EnumItemState.Install);
                        hReturn.Add("FRepairInfo", tWorkRes.Message.Aggregate("", (current, msg) => current + msg + Environment.NewLine));
                    }
                    else
                    {
                        hReturn.Add("FRepairResult", EnumItemState.Error);
                        hReturn.Add("FRepairInfo", tWorkRes.ErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CDetectHelper->RepairAdvEnvItem", ex);
                hReturn.Add("FRepairResult", EnumItemState.Error);
                hReturn.Add("FRepairInfo", ex.ToString());
            }

            return hReturn;
        }

        /// <summary>
        /// Copies the template only when AdvItem.json is absent, so an existing file is never
        /// replaced even though the overwrite flag is set. With no try block, a missing template or
        /// CONFIG folder throws to the caller. It must run before LoadAdvCheckItem for advanced
        /// items to appear on first use.
        /// </summary>
        public static void InitAdvItem()
        {
            string sConfigFile = @"CONFIG\AdvItem.json";
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + sConfigFile))
            {
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\AdvItem.json", AppDomain.CurrentDomain.BaseDirectory + sConfigFile, true);
            }
        }
        #endregion
    }
}
