// Stand-in for the outside EVRELIO.SNET.EXECUTOR.Communication library: the live connection to the
// IF service host, reduced to a held set of project variables.
using System.Collections.Generic;

namespace EVRELIO.SNET.EXECUTOR.Communication
{
    /// <summary>The run-time link to the IF service; holds the running project's variables.</summary>
    public class IfServiceLink
    {
        private readonly object sync = new object();

        // Entries are only added or cleared all at once, never removed one by one, so a Dictionary
        // enumerates them in insertion order.
        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private bool isConnected;
        private bool isAcceptingCommands;
        private long runningProjectId;
        private int runningTaskCount;

        private IfServiceLink()
        {
        }

        /// <summary>The single instance.</summary>
        public static IfServiceLink Instance { get; } = new IfServiceLink();

        public bool IsConnected
        {
            get { lock (sync) { return isConnected; } }
            set { lock (sync) { isConnected = value; } }
        }

        public bool IsAcceptingCommands
        {
            get { lock (sync) { return isAcceptingCommands; } }
            set { lock (sync) { isAcceptingCommands = value; } }
        }

        public long RunningProjectId
        {
            get { lock (sync) { return runningProjectId; } }
            private set { lock (sync) { runningProjectId = value; } }
        }

        public int RunningTaskCount
        {
            get { lock (sync) { return runningTaskCount; } }
            set { lock (sync) { runningTaskCount = value; } }
        }

        /// <summary>Connects to the project: holds a copy of its variables (name to value, order kept).</summary>
        public void Connect(long projectId, IDictionary<string, string> projectVariables)
        {
            lock (sync)
            {
                variables.Clear();
                if (projectVariables != null)
                {
                    foreach (KeyValuePair<string, string> pair in projectVariables)
                    {
                        variables[pair.Key] = pair.Value;
                    }
                }

                runningProjectId = projectId;
                isConnected = true;
                isAcceptingCommands = true;
            }
        }

        /// <summary>Disconnects: clears the variables and the running state.</summary>
        public void Disconnect()
        {
            lock (sync)
            {
                variables.Clear();
                runningProjectId = 0;
                isConnected = false;
                isAcceptingCommands = false;
                runningTaskCount = 0;
            }
        }

        /// <summary>Returns a snapshot copy of the current variable values.</summary>
        public IDictionary<string, string> ReadVariables()
        {
            lock (sync)
            {
                return new Dictionary<string, string>(variables);
            }
        }

        /// <summary>Sets a held variable's value (adds it if new).</summary>
        public void WriteVariable(string name, string value)
        {
            lock (sync)
            {
                variables[name] = value;
            }
        }
    }
}
