// Stand-in for the outside EVRELIO.SNET.Localization library: the user-interface strings read
// from a Key=Text file.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EVRELIO.SNET.Localization
{
    /// <summary>Holds the user-interface strings of the current language.</summary>
    public static class LocalizationManager
    {
        private static readonly object _Sync = new object();
        private static string _ResourceFile;
        private static Dictionary<string, string> _Table = new Dictionary<string, string>();

        /// <summary>The strings file; setting it loads the file (a missing file gives an empty table).</summary>
        public static string ResourceFile
        {
            get
            {
                return _ResourceFile;
            }

            set
            {
                Dictionary<string, string> loaded = KeyValueFile.Read(value);
                lock (_Sync)
                {
                    _ResourceFile = value;
                    _Table = loaded;
                }
            }
        }

        /// <summary>Returns the text for the key, or the key itself when it is missing.</summary>
        public static string GetString(string key)
        {
            if (key == null)
            {
                return null;
            }

            lock (_Sync)
            {
                string text;
                return _Table.TryGetValue(key, out text) ? text : key;
            }
        }
    }

    /// <summary>Reads UTF-8 files of "Key=Text" lines.</summary>
    internal static class KeyValueFile
    {
        /// <summary>
        /// Reads the file: blank lines and lines starting with '#' are skipped, the text is everything after
        /// the first '=', and the two characters \n become a newline. A missing file gives an empty table.
        /// </summary>
        public static Dictionary<string, string> Read(string path)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return result;
            }

            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }

                string key = line.Substring(0, equals).Trim();
                result[key] = line.Substring(equals + 1).Replace("\\n", "\n");
            }

            return result;
        }
    }
}
