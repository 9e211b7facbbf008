// Stand-in for the outside IF service host: lists the projects of a folder, sends their
// compiled screens as a zip and tells its state, over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.JsonEntities;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;

namespace EVRELIO.SNET.EXECUTOR.IFService
{
    /// <summary>
    /// Serves the projects of a folder (one sub-folder per project with ProjectInfo.json and, once compiled,
    /// "Compiled Screens"): GET /ProjectsConfiguration, POST /CompiledScreens and GET /State.
    /// </summary>
    public class IfServiceHost : IDisposable
    {
        private const string CompiledScreensFolder = "Compiled Screens";
        private const string ProjectInfoFile = "ProjectInfo.json";

        /// <summary>The answer of GET /State: this host accepts commands while it runs, and runs no tasks.</summary>
        private const string StateText = "IsAcceptingCommands=true\nRunningTaskCount=0\n";

        private readonly string _Folder;
        private readonly HttpListener _Listener = new HttpListener();
        private Thread _Loop;

        /// <summary>Prepares a host for the folder on http://ipAddress:port/.</summary>
        public IfServiceHost(string folder, string ipAddress, int port)
        {
            _Folder = folder;
            _Listener.Prefixes.Add("http://" + ipAddress + ":" + port + "/");
        }

        /// <summary>Starts listening; requests are handled on a background loop.</summary>
        public void Start()
        {
            _Listener.Start();
            _Loop = new Thread(Listen) { IsBackground = true, Name = "IfServiceHost" };
            _Loop.Start();
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            _Listener.Close();
            _Loop?.Join(TimeSpan.FromSeconds(5));
        }

        private void Listen()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception) when (!_Listener.IsListening)
                {
                    return;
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
                byte[] body = path == "/ProjectsConfiguration" ? SerializeConfiguration(ReadProjects())
                    : path == "/CompiledScreens" ? ZipCompiledScreens(ReadIdList(context.Request))
                    : Encoding.UTF8.GetBytes(StateText);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                // An exception on a pool thread would end the whole process.
                Console.Error.WriteLine("IFService: " + ex);
                response.Abort();
            }
        }

        /// <summary>Returns the projects with their folders; folders without ProjectInfo.json are skipped.</summary>
        private List<KeyValuePair<Project, string>> ReadProjects()
        {
            var projects = new List<KeyValuePair<Project, string>>();
            foreach (string projectFolder in Directory.GetDirectories(_Folder))
            {
                string infoPath = Path.Combine(projectFolder, ProjectInfoFile);
                if (!File.Exists(infoPath))
                {
                    continue;
                }

                ProjectInfo info;
                using (Stream stream = File.OpenRead(infoPath))
                {
                    info = (ProjectInfo)new DataContractJsonSerializer(typeof(ProjectInfo)).ReadObject(stream);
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

        private static byte[] SerializeConfiguration(List<KeyValuePair<Project, string>> projects)
        {
            var configuration = new ProjectsConfiguration { Projects = projects.Select(p => p.Key).ToList() };
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(ProjectsConfiguration)).Serialize(stream, configuration);
                return stream.ToArray();
            }
        }

        /// <summary>Reads the body as a JSON array of project id strings.</summary>
        private static string[] ReadIdList(HttpListenerRequest request)
        {
            return (string[])new DataContractJsonSerializer(typeof(string[])).ReadObject(request.InputStream);
        }

        /// <summary>
        /// Zips each requested compiled project under "Compiled Screens_&lt;id&gt;/": its "Compiled Screens"
        /// with its ProjectInfo.json, as an installed project holds them.
        /// </summary>
        private byte[] ZipCompiledScreens(string[] ids)
        {
            Dictionary<string, string> folders = ReadProjects().ToDictionary(p => p.Key.ProjectId.ToString(), p => p.Value);
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string id in ids)
                    {
                        string projectFolder;
                        if (folders.TryGetValue(id, out projectFolder) && Directory.Exists(Path.Combine(projectFolder, CompiledScreensFolder)))
                        {
                            string prefix = CompiledScreensFolder + "_" + id + "/";
                            AddFolder(zip, Path.Combine(projectFolder, CompiledScreensFolder), prefix);
                            if (!File.Exists(Path.Combine(projectFolder, CompiledScreensFolder, ProjectInfoFile)))
                            {
                                zip.CreateEntryFromFile(Path.Combine(projectFolder, ProjectInfoFile), prefix + ProjectInfoFile);
                            }
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>Adds the folder's files under the entry prefix, with '/' separators.</summary>
        private static void AddFolder(ZipArchive zip, string source, string prefix)
        {
            foreach (string file in Directory.GetFiles(source))
            {
                zip.CreateEntryFromFile(file, prefix + Path.GetFileName(file));
            }

            foreach (string subFolder in Directory.GetDirectories(source))
            {
                AddFolder(zip, subFolder, prefix + Path.GetFileName(subFolder) + "/");
            }
        }
    }
}
