// Stand-in for the outside IF service host: lists the projects of a folder and sends their
// compiled screens as a zip, over HTTP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;

namespace EVRELIO.SNET.EXECUTOR.IFService
{
    /// <summary>
    /// Serves the projects of a folder (one sub-folder per project with ProjectInfo.json and, once compiled,
    /// "Compiled Screens"): GET /ProjectsConfiguration and POST /CompiledScreens.
    /// </summary>
    public class IfServiceHost : IDisposable
    {
        private const string CompiledScreensFolder = "Compiled Screens";
        private const string ProjectInfoFile = "ProjectInfo.json";

        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();
        private Thread loop;

        /// <summary>Prepares a host for the folder on http://ipAddress:port/.</summary>
        public IfServiceHost(string folder, string ipAddress, int port)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                throw new ArgumentNullException(nameof(ipAddress));
            }

            if (port < 1 || port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            this.folder = folder;
            IPAddress address;
            string host = IPAddress.TryParse(ipAddress, out address) && address.AddressFamily == AddressFamily.InterNetworkV6
                ? "[" + ipAddress + "]"
                : ipAddress;
            Prefix = "http://" + host + ":" + port.ToString(CultureInfo.InvariantCulture) + "/";
            listener.Prefixes.Add(Prefix);
        }

        /// <summary>The URL prefix served.</summary>
        public string Prefix { get; }

        /// <summary>Starts listening; requests are handled on a background loop.</summary>
        public void Start()
        {
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "IfServiceHost" };
            loop.Start();
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
            loop?.Join(TimeSpan.FromSeconds(5));
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string method = context.Request.HttpMethod;
                if (path == "/ProjectsConfiguration")
                {
                    if (method != "GET")
                    {
                        Send(response, 405, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Use GET."));
                        return;
                    }

                    Send(response, 200, "application/xml; charset=utf-8", SerializeConfiguration(ReadProjects()));
                }
                else if (path == "/CompiledScreens")
                {
                    if (method != "POST")
                    {
                        Send(response, 405, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Use POST."));
                        return;
                    }

                    List<string> ids = ReadIdList(context.Request);
                    if (ids == null)
                    {
                        Send(response, 400, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("The body must be a JSON array of project id strings."));
                        return;
                    }

                    Send(response, 200, "application/zip", ZipCompiledScreens(ids));
                }
                else
                {
                    Send(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found."));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("IFService: " + ex);
                try
                {
                    Send(response, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Internal error."));
                }
                catch (Exception)
                {
                    // The response could not be sent any more.
                }
            }
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Returns the projects with their folders, by folder name; unreadable or repeated ids are skipped.</summary>
        private List<KeyValuePair<Project, string>> ReadProjects()
        {
            var projects = new List<KeyValuePair<Project, string>>();
            if (!Directory.Exists(folder))
            {
                return projects;
            }

            var seen = new HashSet<long>();
            foreach (string projectFolder in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                ProjectInfoJson info = ReadProjectInfo(Path.Combine(projectFolder, ProjectInfoFile));
                if (info == null || !seen.Add(info.ProjectId))
                {
                    continue;
                }

                string compiled = Path.Combine(projectFolder, CompiledScreensFolder);
                var project = new Project
                {
                    ProjectId = info.ProjectId,
                    ProjectName = info.ProjectName,
                    ProjectCompilationTime = Directory.Exists(compiled) ? Directory.GetLastWriteTimeUtc(compiled) : (DateTime?)null
                };
                projects.Add(new KeyValuePair<Project, string>(project, projectFolder));
            }

            return projects;
        }

        private static ProjectInfoJson ReadProjectInfo(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                byte[] json = Encoding.UTF8.GetBytes(File.ReadAllText(path, Encoding.UTF8));
                using (var stream = new MemoryStream(json))
                {
                    return (ProjectInfoJson)new DataContractJsonSerializer(typeof(ProjectInfoJson)).ReadObject(stream);
                }
            }
            catch (Exception ex) when (ex is SerializationException || ex is IOException || ex is XmlException)
            {
                Console.Error.WriteLine("IFService: skipping " + path + ": " + ex.Message);
                return null;
            }
        }

        private static byte[] SerializeConfiguration(List<KeyValuePair<Project, string>> projects)
        {
            var configuration = new ProjectsConfiguration { Projects = projects.Select(p => p.Key).ToList() };
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    new XmlSerializer(typeof(ProjectsConfiguration)).Serialize(writer, configuration);
                }

                return stream.ToArray();
            }
        }

        /// <summary>Reads the body as a JSON array of strings; null when it is not one.</summary>
        private static List<string> ReadIdList(HttpListenerRequest request)
        {
            try
            {
                string[] ids;
                using (var body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    body.Position = 0;
                    ids = (string[])new DataContractJsonSerializer(typeof(string[])).ReadObject(body);
                }

                return ids?.ToList();
            }
            catch (Exception ex) when (ex is SerializationException || ex is XmlException || ex is InvalidCastException)
            {
                return null;
            }
        }

        /// <summary>Zips each requested project's "Compiled Screens" under "Compiled Screens_&lt;id&gt;/"; unknown ids are skipped.</summary>
        private byte[] ZipCompiledScreens(List<string> ids)
        {
            Dictionary<long, string> folders = ReadProjects().ToDictionary(p => p.Key.ProjectId, p => p.Value);
            var done = new HashSet<long>();
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string text in ids)
                    {
                        long id;
                        string projectFolder;
                        if (text == null
                            || !long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                            || !done.Add(id)
                            || !folders.TryGetValue(id, out projectFolder))
                        {
                            continue;
                        }

                        string compiled = Path.Combine(projectFolder, CompiledScreensFolder);
                        if (Directory.Exists(compiled))
                        {
                            AddFolder(zip, compiled, CompiledScreensFolder + "_" + id.ToString(CultureInfo.InvariantCulture) + "/");
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>Adds the folder's files (and empty folders) under the entry prefix, with '/' separators.</summary>
        private static void AddFolder(ZipArchive zip, string source, string prefix)
        {
            string[] files = Directory.GetFiles(source);
            string[] subFolders = Directory.GetDirectories(source);
            if (files.Length == 0 && subFolders.Length == 0)
            {
                zip.CreateEntry(prefix);
                return;
            }

            foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
            {
                zip.CreateEntryFromFile(file, prefix + Path.GetFileName(file), CompressionLevel.Optimal);
            }

            foreach (string subFolder in subFolders.OrderBy(d => d, StringComparer.Ordinal))
            {
                AddFolder(zip, subFolder, prefix + Path.GetFileName(subFolder) + "/");
            }
        }

        /// <summary>The fields of ProjectInfo.json; ProjectId must be present.</summary>
        [DataContract]
        private sealed class ProjectInfoJson
        {
            [DataMember(IsRequired = true)]
            public long ProjectId { get; set; }

            [DataMember]
            public string ProjectName { get; set; }
        }
    }
}
