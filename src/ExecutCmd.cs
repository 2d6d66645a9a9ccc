/*
 * Runs shell commands either on this machine, capturing their text output, or on a remote machine
 * through WMI. The remote path takes the target host and credentials from
 * ConfigInfo.GetOptionConfig for the given detector class.
 */
using System.Diagnostics;
using System.Management;

namespace K3CloudAssistant.Common
{
    public class ExecutCmd
    {
        /// <summary>
        /// 本地执行CMD命令返回字符串
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <returns></returns>
        public static string ExecutCommand(string cmdLine)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe")
            {
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            Process p = new Process
            {
                StartInfo = info
            };
            p.Start();
            // "exit" is sent after the command so cmd.exe terminates, which lets ReadToEnd return
            // instead of waiting forever on the open output stream.
            p.StandardInput.WriteLine(cmdLine);
            p.StandardInput.WriteLine("exit");
            // Only standard output is redirected, so error text from the command is not part of
            // the returned string.
            string s = p.StandardOutput.ReadToEnd();
            p.Close();
            return s;
            



        }

        /// <summary>
        /// 远程执行CMD命令返回字符串
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <param name="dc"></param>
        /// <returns></returns>
        public static string ExecutCommandRemote(string cmdLine, DetectorClass dc)
        {
            OptionConfig config;
            config = ConfigInfo.GetOptionConfig(dc);

            ConnectionOptions objWMIOption = new ConnectionOptions();
            objWMIOption.Username = config.UserName;
            objWMIOption.Password = config.Password;
            // This targets the Win32_Process class in root\cimv2 on the configured machine,
            // connecting with the role's user name and password.
            ManagementPath objPath = new ManagementPath("\\\\" + config.MachineName + "\\root\\cimv2:Win32_Process");
            ManagementScope objScope = new ManagementScope(objPath, objWMIOption);

            objScope.Connect();

            ObjectGetOptions objOption = new ObjectGetOptions();
            ManagementClass objProcess = new ManagementClass(objScope, objPath, objOption);
            int processID = 0;
            // The arguments follow Win32_Process.Create: command line, current directory, startup
            // info, then the process id slot filled on return. "cmd /c" makes the shell exit after
            // the command.
            object[] objProgram = { "cmd /c "+cmdLine, "", null, processID };
            object result = objProcess.InvokeMethod("Create", objProgram);
            if (result != null)
            {
                // This returns the Create method's status code as text, not the command's output.
                // Zero indicates the process was started.
                return result.ToString();
            }
            else
            {
                return "";
            }

           


        }
    }
}
