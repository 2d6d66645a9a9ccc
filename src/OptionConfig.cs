/*
 * Connection target for one machine role: the host name, optional credentials, and whether it is
 * the local machine, which defaults to true.
 */
using System.Data.OleDb;

namespace K3CloudAssistant.Common
{
    public class OptionConfig
    {
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        private bool _IsLocalHost = true;

        public bool IsLocalHost
        {
            get { return _IsLocalHost; }
            set { _IsLocalHost = value; }
        }
    }
}
