using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.SNET.EXECUTOR.IFService;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;
using Xunit;

namespace ExecutorWorkspace.Tests
{
    [Collection("Executor")]
    public class ProjectTests
    {
        [Fact]
        public void ImportInstallsTickedProjectsUnderTheirNewNamesAndSkipsInstalledOnes()
        {
            string sourceFolderPath = ExecutorTestFixture.NewTemporaryFolder();
            try
            {
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(sourceFolderPath, "Line A"), 101, "Line A");
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(sourceFolderPath, "Line B"), 102, "Line B");
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(sourceFolderPath, "Line C"), 103, "Line C");
                ProjectManager.Instance.ImportSelectedProjects(sourceFolderPath,
                    new List<ProjectIDNameInfo> { new ProjectIDNameInfo { ProjectID = "102", ProjectName = "Line B" } }, null);

                var selected = new List<ProjectIDNameInfo>
                {
                    new ProjectIDNameInfo { ProjectID = "101", ProjectName = "Packing" },
                    new ProjectIDNameInfo { ProjectID = "102", ProjectName = "Line B renamed" }
                };
                List<ProjectIDNameInfo> imported = ProjectManager.Instance.ImportSelectedProjects(sourceFolderPath, selected, null);
                ExecutorUIController.Instance.UpdateProjectList();

                Assert.Equal(new[] { "101" }, imported.Select(project => project.ProjectID));
                Assert.Equal("Packing", ExecutorUIController.Instance.ProjectList["101"]);
                Assert.Equal("Line B", ExecutorUIController.Instance.ProjectList["102"]);
                Assert.False(ExecutorUIController.Instance.ProjectList.ContainsKey("103"));
                Assert.True(Directory.Exists(Path.Combine(ProjectManager.Instance.GetCompiledScreensFolderPath("101"), "Screen1")));
            }
            finally
            {
                Directory.Delete(sourceFolderPath, true);
                ProjectManager.Instance.DeleteProject("101");
                ProjectManager.Instance.DeleteProject("102");
            }
        }

        [Fact]
        public void IfServiceListsItsProjectsAndZipsTheRequestedCompiledScreens()
        {
            string serviceFolderPath = ExecutorTestFixture.NewTemporaryFolder();
            int port = GetFreePort();
            try
            {
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(serviceFolderPath, "A"), 7, "Mixer");
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(serviceFolderPath, "B"), 9, "Filler");
                Directory.CreateDirectory(Path.Combine(serviceFolderPath, "C"));
                File.WriteAllText(Path.Combine(serviceFolderPath, "C", "ProjectInfo.json"), "{\"ProjectId\": 8, \"ProjectName\": \"Draft\"}");
                foreach (string name in new[] { "A", "B" })
                {
                    File.Copy(Path.Combine(serviceFolderPath, name, "Compiled Screens", "ProjectInfo.json"), Path.Combine(serviceFolderPath, name, "ProjectInfo.json"));
                }

                using (var host = new IfServiceHost(serviceFolderPath, "127.0.0.1", port))
                {
                    host.Start();
                    Stream projectList = CommunicationHelperManager.Instance.DownloadProjectConfigurationFile("127.0.0.1", port.ToString());
                    var configuration = (ProjectsConfiguration)new XmlSerializer(typeof(ProjectsConfiguration)).Deserialize(projectList);
                    Stream zip = CommunicationHelperManager.Instance.DownloadCompiledScreenFiles("127.0.0.1", port.ToString(), "[\"7\",\"9\"]");

                    Assert.Equal(new long[] { 7, 9 }, configuration.ProjectCollection.Values
                        .Where(project => project.ProjectCompilationTime != null).Select(project => project.ProjectId).OrderBy(id => id));
                    Assert.Null(configuration.ProjectCollection[8].ProjectCompilationTime);
                    using (var archive = new ZipArchive(zip))
                    {
                        var entryNames = archive.Entries.Select(entry => entry.FullName).ToList();
                        Assert.Contains("Compiled Screens_7/ProjectInfo.json", entryNames);
                        Assert.Contains("Compiled Screens_9/Screen1/Screen.json", entryNames);
                        Assert.DoesNotContain(entryNames, name => name.StartsWith("Compiled Screens_8"));
                    }
                }
                Assert.Same(Stream.Null, CommunicationHelperManager.Instance.DownloadProjectConfigurationFile("127.0.0.1", port.ToString()));
            }
            finally
            {
                Directory.Delete(serviceFolderPath, true);
            }
        }

        [Fact]
        public void DeleteRemovesTheProjectAndItsStartUpChoice()
        {
            ExecutorTestFixture.WriteCompiledProject(Path.Combine(EVRELIO.EXECUTOR.Utilities.ExecutorFilePathBuilder.GetProjectsFolderPath(), "104"), 104, "Old line");
            ProjectManager.Instance.SaveAutoStartProjectId("104");

            ProjectManager.Instance.DeleteProject("104");

            Assert.DoesNotContain(ProjectManager.Instance.GetAvailableProjectsInfo(), project => project.ProjectID == "104");
            Assert.Null(ProjectManager.Instance.GetSavedAutoStartProjectId());
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
