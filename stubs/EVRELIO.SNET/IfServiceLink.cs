// Stand-in for the outside EVRELIO.SNET.EXECUTOR.Communication library: the live connection to the
// IF service host, reduced to its state (asked of the service) and a held set of project variables.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;

namespace EVRELIO.SNET.EXECUTOR.Communication
{
    /// <summary>The run-time link to the IF service; holds the running project's variables.</summary>
    public class IfServiceLink
    {
        /// <summary>The program's config file entry with the IF service's address, such as http://127.0.0.1:8085/.</summary>
        private const string ADDRESS_SETTING_NAME = "IfServiceAddress";
        private const int STATE_TIMEOUT_IN_MILLISEC = 500;
        private readonly object _Sync = new object();

        // Entries are only added or cleared all at once, never removed one by one, so a Dictionary
        // enumerates them in insertion order.
        private readonly Dictionary<string, string> _Variables = new Dictionary<string, string>();
        private bool _IsConnected;
        private bool _IsAcceptingCommands;
        private long _RunningProjectId;
        private int _RunningTaskCount;

        private IfServiceLink()
        {
        }

        /// <summary>The single instance.</summary>
        public static IfServiceLink Instance { get; } = new IfServiceLink();

        public bool IsConnected
        {
            get { lock (_Sync) { return _IsConnected; } }
        }

        public bool IsAcceptingCommands
        {
            get { lock (_Sync) { return _IsAcceptingCommands; } }
        }

        public long RunningProjectId
        {
            get { lock (_Sync) { return _RunningProjectId; } }
        }

        public int RunningTaskCount
        {
            get { lock (_Sync) { return _RunningTaskCount; } }
        }

        /// <summary>Connects to the project: holds a copy of its variables (name to value, order kept).</summary>
        public void Connect(long projectId, IDictionary<string, string> projectVariables)
        {
            lock (_Sync)
            {
                _Variables.Clear();
                foreach (KeyValuePair<string, string> pair in projectVariables)
                {
                    _Variables[pair.Key] = pair.Value;
                }

                _RunningProjectId = projectId;
            }
        }

        /// <summary>
        /// Asks the IF service for its state (GET State, lines of Name=Value). No answer within the
        /// short timeout means not connected and not accepting commands.
        /// </summary>
        public void RefreshState()
        {
            Dictionary<string, string> state;
            try
            {
                var request = WebRequest.Create(new System.Uri(ConfigurationManager.AppSettings[ADDRESS_SETTING_NAME] + "State"));
                request.Timeout = STATE_TIMEOUT_IN_MILLISEC;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    state = reader.ReadToEnd().Split('\n').Where(line => line.Contains("="))
                        .ToDictionary(line => line.Split('=')[0], line => line.Split('=')[1]);
                }
            }
            catch (WebException)
            {
                state = null;
            }

            lock (_Sync)
            {
                _IsConnected = state != null;
                _IsAcceptingCommands = state != null && state["IsAcceptingCommands"] == "true";
                _RunningTaskCount = state == null ? 0 : int.Parse(state["RunningTaskCount"]);
            }
        }

        /// <summary>Returns a snapshot copy of the current variable values.</summary>
        public IDictionary<string, string> ReadVariables()
        {
            lock (_Sync)
            {
                return new Dictionary<string, string>(_Variables);
            }
        }
    }
}
