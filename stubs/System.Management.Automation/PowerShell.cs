// Stand-in for the PowerShell host (System.Management.Automation), which is not here. Each script
// added with AddScript runs in turn with the machine's shell (sh -c script): its output lines are
// what Invoke returns, its error-output lines fill Streams.Error. The one command it knows is
// Out-String, which joins the output into one string. Only the members the library calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; private set; }

        public override string ToString()
        {
            return Convert.ToString(BaseObject);
        }
    }

    public class ErrorRecord
    {
        private readonly string m_sText;

        public ErrorRecord(string text)
        {
            m_sText = text;
        }

        public override string ToString()
        {
            return m_sText;
        }
    }

    public class PSDataCollection<T> : List<T>
    {
        /// <summary>The items' text, one a line.</summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine, this);
        }
    }

    public class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public class PowerShell
    {
        private readonly List<string> m_lScripts = new List<string>();
        private bool m_bOutString;

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        /// <summary>
        /// The runspace is stored here, but Run never uses it; the real PowerShell runs its
        /// commands in the runspace assigned here.
        /// </summary>
        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public PowerShell AddScript(string script)
        {
            m_lScripts.Add(script);
            return this;
        }

        public PowerShell AddCommand(string cmdlet)
        {
            // Any command other than Out-String throws here, while the real AddCommand accepts any
            // cmdlet name and fails only when the pipeline runs.
            if (cmdlet != "Out-String")
                throw new NotSupportedException(cmdlet);
            m_bOutString = true;
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            return new Collection<PSObject>(Run().Select(x => new PSObject(x)).ToList());
        }

        public Collection<T> Invoke<T>()
        {
            return new Collection<T>(Run().Select(x => (T)Convert.ChangeType(x, typeof(T))).ToList());
        }

        private List<string> Run()
        {
            List<string> lOutput = new List<string>();
            foreach (string sScript in m_lScripts)
            {
                ProcessStartInfo tInfo = new ProcessStartInfo("sh")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                tInfo.Arguments = "-c '" + sScript.Replace("'", "'\\''") + "'";
                using (Process tProcess = Process.Start(tInfo))
                {
                    var tError = tProcess.StandardError.ReadToEndAsync();
                    lOutput.AddRange(Lines(tProcess.StandardOutput.ReadToEnd()));
                    tProcess.WaitForExit();
                    Streams.Error.AddRange(Lines(tError.Result).Select(x => new ErrorRecord(x)));
                }
            }
            if (m_bOutString)
                return new List<string> { string.Concat(lOutput.Select(x => x + Environment.NewLine)) };
            return lOutput;
        }

        private static IEnumerable<string> Lines(string text)
        {
            return text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Length > 0);
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        /// <summary>
        /// Open and Close do nothing in this stub; a real runspace must be opened before a pipeline
        /// can use it.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
