using System;
using System.IO;
using System.Net;
using System.Text;
using EVRELIO.SNET.Platform.Common.Entities;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers
{
    /// <summary>
    /// Asks the IF service over HTTP for its project list and for compiled screens.
    /// </summary>
    public class CommunicationHelperManager
    {
        private const int TIMEOUT_IN_MILLISEC = 60000;
        private static readonly CommunicationHelperManager _Instance = new CommunicationHelperManager();

        public static CommunicationHelperManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// The IF service's project list (ProjectsConfiguration XML), or Stream.Null on failure.
        /// </summary>
        public Stream DownloadProjectConfigurationFile(string ipAddress, string portNumber)
        {
            return Request(ipAddress, portNumber, "ProjectsConfiguration", null);
        }

        /// <summary>
        /// A zip of the compiled screens of the projects in the JSON array of ids, or Stream.Null on
        /// failure.
        /// </summary>
        public Stream DownloadCompiledScreenFiles(string ipAddress, string portNumber, string projectIdsJson)
        {
            return Request(ipAddress, portNumber, "CompiledScreens", projectIdsJson);
        }

        private static Stream Request(string ipAddress, string portNumber, string resource, string body)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create($"http://{ipAddress}:{int.Parse(portNumber)}/{resource}");
                request.Timeout = TIMEOUT_IN_MILLISEC;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                    }
                }
                var receivedData = new MemoryStream();
                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    responseStream.CopyTo(receivedData);
                }
                receivedData.Position = 0;
                return receivedData;
            }
            catch (Exception ex)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", ex.Message, ex.StackTrace);
                return Stream.Null;
            }
        }
    }
}
