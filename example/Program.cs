/*
 * Runs the detection helpers from the command line for one installation role. The first three
 * arguments go into ConfigVar before DataHelper.LoadConfig, and an optional fourth argument turns
 * on repairs. Three passes follow: resource items, environment items and advanced items. Each pass
 * asks CDetectHelper for a count and then, for every index from 0 to count minus one, gets the
 * item's info, its check result and, when repairing, its repair result. A last pass reads the
 * check list from XMLHelper, creates each listed IDetector by reflection and prints its verdict
 * for the chosen role.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using K3CloudAssistant.Common;

namespace K3CloudAssistant.Example
{
    /// <summary>
    /// A caller's part: for one role, Windows version and bitness, list and check (and repair) the
    /// resource, environment and advanced items through CDetectHelper, then run the health checks.
    /// Arguments: Client|AppServer|WEBServer|DBServer|FULL "Windows 7" Bit64 [repair]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Fewer than three arguments prints the usage and exits, and arguments after the
            // fourth are ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("K3CloudAssistant.Example.exe <Client|AppServer|WEBServer|DBServer|FULL> <\"Windows 7\"|\"Windows Server 2008 R2\"> <Bit64> [repair]");
                return;
            }
            ConfigVar.m_AssistType = "SetUp";
            ConfigVar.m_K3SetupType = args[0];
            ConfigVar.m_WindowsVersion = args[1];
            ConfigVar.m_WindowsBit = args[2];
            // Only the exact, case-sensitive word repair turns repairs on; any other fourth
            // argument just checks.
            bool bRepair = args.Length > 3 && args[3] == "repair";
            DataHelper.LoadConfig();

            Console.WriteLine("== Res");
            int iCount = CDetectHelper.LoadResCheckItem();
            for (int i = 0; i < iCount; i++)
                Print(CDetectHelper.LoadResItemInfo(i), CDetectHelper.CheckResItem(i), bRepair ? CDetectHelper.RepairResItem(i) : null);

            Console.WriteLine("== Env");
            iCount = CDetectHelper.LoadEnvCheckItem("SetUp");
            for (int i = 0; i < iCount; i++)
                Print(CDetectHelper.LoadEnvItemInfo(i), CDetectHelper.CheckEnvItem(i), bRepair ? CDetectHelper.RepairEnvItem(i) : null);

            Console.WriteLine("== Adv");
            CDetectHelper.InitAdvItem();
            iCount = CDetectHelper.LoadAdvCheckItem();
            for (int i = 0; i < iCount; i++)
                Print(CDetectHelper.LoadAdvEnvItemInfo(i), CDetectHelper.CheckAdvEnvItem(i), bRepair ? CDetectHelper.RepairAdvEnvItem(i) : null);

            Console.WriteLine("== CheckList");
            List<DetectorClass> lRoles = new List<DetectorClass>();
            // FULL, like any value not listed, runs the health checks as DetectorClass.Local.
            switch (args[0])
            {
                case "Client": lRoles.Add(DetectorClass.Client); break;
                case "AppServer": lRoles.Add(DetectorClass.App); break;
                case "WEBServer": lRoles.Add(DetectorClass.WebServer); break;
                case "DBServer": lRoles.Add(DetectorClass.DataServer); break;
                default: lRoles.Add(DetectorClass.Local); break;
            }
            foreach (DataRow tRow in XMLHelper.LoadCheckXML().Rows)
            {
                // Each row names a class and its assembly, joined into an assembly-qualified name;
                // with throwOnError set, a name that cannot be resolved throws and ends the whole
                // run.
                IDetector tDetector = (IDetector)Activator.CreateInstance(Type.GetType(tRow["FClassName"] + ", " + tRow["FComName"], true));
                WorkResult tResult = tDetector.Check(lRoles, tRow["FDesc"].ToString());
                // WorkStatus false prints Error whatever IsSuccessful holds; otherwise
                // IsSuccessful picks Pass or Fail.
                Console.WriteLine("{0} / {1}: {2} {3}", tRow["FGroupName"], tRow["FDesc"], tResult.WorkStatus ? (tResult.IsSuccessful ? "Pass" : "Fail") : "Error", string.Join(" ", tResult.Message));
            }
        }

        private static void Print(Hashtable hInfo, Hashtable hCheck, Hashtable hRepair)
        {
            Console.WriteLine("{0}: {1} {2}", hInfo["FName"], hCheck["FCheckResult"], Line(hCheck["FCheckInfo"]));
            if (hRepair != null)
                Console.WriteLine("  repair: {0} {1}", hRepair["FRepairResult"], Line(hRepair["FRepairInfo"]));
        }

        /// <summary>
        /// A text of three lines "Failed", "   at A.B()" and "retry" becomes "Failed retry"; a
        /// missing hashtable value converts to an empty string and prints nothing.
        /// </summary>
        private static string Line(object oText)
        {
            // Messages on one line; stack trace lines left out.
            return string.Join(" ", Convert.ToString(oText).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(s => !s.TrimStart().StartsWith("at ")));
        }
    }
}
