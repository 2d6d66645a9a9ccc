/*
 * Reads and writes the tool's JSON configuration files in a CONFIG folder beside the running
 * program, using Newtonsoft.Json. Each file name is fixed. OperLog.json, NetInfo.json and
 * AdvItem.json are written from model objects and read back into them. ResConfig.json has a writer
 * but no reader among these methods, and it is built from the static rcm list that initModel
 * refills first. The writers share one serializer setup and replace the whole file. The readers
 * return null or false when the file is absent and let JSON errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32.TaskScheduler;
using Madaa.Lib.Win.Services;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 产品环境检测项目json文件生成类
    /// </summary>
    public class CJsonHelper
    {
        /// <summary>
        /// 产品环境检测配置对象
        /// </summary>
        public static ResConfigModel rcm = new ResConfigModel();

        /// <summary>
        /// Refills rcm from scratch. The Clear call stops a repeated GenJson from appending a
        /// second copy of the seven entries. Each ResInfo pairs an OS name, the "Bit64" label and a
        /// role (Client, AppServer, DBServer or WEBServer) with the check keys for that
        /// combination.
        /// </summary>
        private static void initModel()
        {
            rcm.ResInfoLists.Clear();
            List<String> lstKeys1 = new List<String>() { "JAVAVM", "NETFramework40", "MDAC28", "MSINSTALLER31", "Check360", "AccessDataBaseEngine", "NETFramework35" };
            ResInfo ri1 = new ResInfo("Windows 7", "Bit64", "Client", lstKeys1);
            rcm.ResInfoLists.Add(ri1);
            List<String> lstKeys2 = new List<String>() { "MDAC28", "JAVAVM", "ELITEIV_x64", "Lodop", "AccessDataBaseEngine" };
            ResInfo ri2 = new ResInfo("Windows 7", "Bit64", "AppServer", lstKeys2);
            rcm.ResInfoLists.Add(ri2);
            List<String> lstKeys3 = new List<String>() { "MDAC28", "SQL2KSP4", "Check360", "AccessDataBaseEngine", "SQL2014SP2_x64" };
            ResInfo ri3 = new ResInfo("Windows 7", "Bit64", "DBServer", lstKeys3);
            rcm.ResInfoLists.Add(ri3);
            List<String> lstKeys4 = new List<String>() { "MDAC28", "JAVAVM", "Lodop", "Check360", "AccessDataBaseEngine" };
            ResInfo ri4 = new ResInfo("Windows 7", "Bit64", "WEBServer", lstKeys4);
            rcm.ResInfoLists.Add(ri4);


            // Windows Server 2008 R2 gets three entries and no DBServer role. Its Client list uses
            // the _Server variants of the .NET keys where Windows 7 uses the plain ones.
            List<String> lstKeys5 = new List<String>() { "VBA", "Flash", "Lodop", "NETFramework40_Server", "NETFramework35_Server", "Check360", "AccessDataBaseEngine" };
            ResInfo ri5 = new ResInfo("Windows Server 2008 R2", "Bit64", "Client", lstKeys5);
            rcm.ResInfoLists.Add(ri5);
            List<String> lstKeys6 = new List<String>() { "MDAC28", "MSINSTALLER31_X64", "ELITEIV_x64", "hkscs2001", "InstWiz3", "Lodop", "Check360", "AccessDataBaseEngine" };
            ResInfo ri6 = new ResInfo("Windows Server 2008 R2", "Bit64", "AppServer", lstKeys6);
            rcm.ResInfoLists.Add(ri6);
            List<String> lstKeys7 = new List<String>() { "MDAC28", "MSINSTALLER31_X64", "Lodop", "Check360", "AccessDataBaseEngine" };
            ResInfo ri7 = new ResInfo("Windows Server 2008 R2", "Bit64", "WEBServer", lstKeys7);
            rcm.ResInfoLists.Add(ri7);

        }

        /// <summary>
        /// 产品环境检测配置写json文件
        /// </summary>
        public static void GenJson()
        {
            // Must run before serializing, because rcm is static and would otherwise hold whatever
            // an earlier caller left in it.
            initModel();
            JsonSerializer serializer = new JsonSerializer();
            // JavaScriptDateTimeConverter writes a DateTime as a new Date(...) constructor instead
            // of an ISO string. NullValueHandling.Ignore leaves null properties out of the file
            // instead of writing them as null.
            serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;

            // StreamWriter truncates an existing file or creates a missing one, but throws if the
            // CONFIG folder does not exist. The using blocks close the file even when
            // serialization throws.
            using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\ResConfig.json"))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, rcm);
            }
        }

        /// <summary>
        /// 写入程序配置json文件
        /// </summary>
        public static void WriteLogJson()
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;

            LogJsonModel jm = new LogJsonModel();
            // Fills the model from the current in-memory configuration, so the file reflects the
            // settings at the moment of the call. LoadLogJson performs the reverse step.
            jm.LoadFrConfigVar();
            using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\OperLog.json"))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, jm);
            }
        }

        /// <summary>
        /// 写入网络服务器扫描模板文件
        /// </summary>
        /// <param name="lanInfos">扫描结果</param>
        public static void WriteNetInfoJson(LanInfosModel lanInfos)
        {
            JsonSerializer serializer = new JsonSerializer();

            serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;
            // Replaces any earlier scan result. LoadNetInfoJson reads this same path back.
            using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\NetInfo.json"))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, lanInfos);
            }
        }

        /// <summary>
        /// 写入服务器检查项模板文件
        /// </summary>
        /// <param name="advList">检查项列表</param>
        public static void WriteAdvanItemJson(AdvCheckListModel advList)
        {
            JsonSerializer serializer = new JsonSerializer();

            serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;

            // The attribute flags are turned into text such as "ReadOnly, Archive" and searched
            // for "ReadOnly". A read-only file would make the StreamWriter below throw
            // UnauthorizedAccessException.
            if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json")
                && System.IO.File.GetAttributes(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json").ToString().IndexOf("ReadOnly", StringComparison.Ordinal) != -1)
            {
                // Normal clears every attribute, not only ReadOnly, so flags such as Hidden or
                // Archive are removed as well.
                System.IO.File.SetAttributes(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json", FileAttributes.Normal);
            }

            using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json"))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, advList);
            }
        }

        /// <summary>
        /// 读取服务器检查项模板文件
        /// </summary>
        /// <returns>检查项列表</returns>
        public static AdvCheckListModel LoadAdvanItemJson()
        {
            // Returns null instead of an empty model when the file is absent, so callers must
            // check for null.
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json"))
                return null;
            using (StreamReader sr = System.IO.File.OpenText(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\AdvItem.json"))
            {
                JsonSerializer serializer = new JsonSerializer();
                // This reader uses a default serializer without the writer's date converter.
                // Malformed JSON throws out of this method.
                AdvCheckListModel advLst = (AdvCheckListModel)serializer.Deserialize(sr, typeof(AdvCheckListModel));

                return advLst;
            }
        }

        /// <summary>
        /// 读取网络服务器扫描模板文件
        /// </summary>
        /// <returns>扫描结果</returns>
        public static LanInfosModel LoadNetInfoJson()
        {
            // A missing file gives null. The reader is closed before the result is returned.
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\NetInfo.json"))
                return null;
            LanInfosModel lanInfos;
            using (StreamReader sr = System.IO.File.OpenText(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\NetInfo.json"))
            {
                JsonSerializer serializer = new JsonSerializer();
                lanInfos = (LanInfosModel)serializer.Deserialize(sr, typeof(LanInfosModel));
            }
            return lanInfos;
        }


        /// <summary>
        /// 读取程序配置json文件
        /// </summary>
        /// <returns>文件是否存在</returns>
        public static bool LoadLogJson()
        {
            // The return value only reports whether the file existed. The deserialized model goes
            // straight to ConfigVar.LoadLogConfig instead of being returned.
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\OperLog.json"))
                return false;
            using (StreamReader sr = System.IO.File.OpenText(AppDomain.CurrentDomain.BaseDirectory + "CONFIG\\OperLog.json"))
            {
                JsonSerializer serializer = new JsonSerializer();
                ConfigVar.LoadLogConfig((LogJsonModel)serializer.Deserialize(sr, typeof(LogJsonModel)));
            }
            return true;
        }

    }
}
