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
        public void ProjectsFromTheIfServiceInstallThroughTheImport()
        {
            string serviceFolderPath = ExecutorTestFixture.NewTemporaryFolder();
            string extractFolderPath = ExecutorTestFixture.NewTemporaryFolder();
            int port = GetFreePort();
            try
            {
                // The service's layout: ProjectInfo.json beside Compiled Screens, and for 7 kept inside as copied; 8 is not compiled.
                ExecutorTestFixture.WriteCompiledProject(Path.Combine(serviceFolderPath, "A"), 7, "Mixer");
                File.Copy(Path.Combine(serviceFolderPath, "A", "Compiled Screens", "ProjectInfo.json"), Path.Combine(serviceFolderPath, "A", "ProjectInfo.json"));
                Directory.CreateDirectory(Path.Combine(serviceFolderPath, "C"));
                File.WriteAllText(Path.Combine(serviceFolderPath, "C", "ProjectInfo.json"), "{\"ProjectId\": 8, \"ProjectName\": \"Draft\"}");

                using (var host = new IfServiceHost(serviceFolderPath, "127.0.0.1", port))
                {
                    host.Start();
                    Stream projectList = CommunicationHelperManager.Instance.DownloadProjectConfigurationFile("127.0.0.1", port.ToString());
                    var configuration = (ProjectsConfiguration)new XmlSerializer(typeof(ProjectsConfiguration)).Deserialize(projectList);
                    Stream zip = CommunicationHelperManager.Instance.DownloadCompiledScreenFiles("127.0.0.1", port.ToString(), "[\"7\"]");

                    Assert.NotNull(configuration.ProjectCollection[7].ProjectCompilationTime);
                    Assert.Null(configuration.ProjectCollection[8].ProjectCompilationTime);
                    // As the Add Project window does: extract, move Compiled Screens_<id> to <id>/Compiled Screens, import.
                    using (var archive = new ZipArchive(zip))
                    {
                        archive.ExtractToDirectory(extractFolderPath);
                    }
                    Directory.CreateDirectory(Path.Combine(extractFolderPath, "7"));
                    Directory.Move(Path.Combine(extractFolderPath, "Compiled Screens_7"), Path.Combine(extractFolderPath, "7", "Compiled Screens"));
                    List<ProjectIDNameInfo> imported = ProjectManager.Instance.ImportSelectedProjects(extractFolderPath,
                        new List<ProjectIDNameInfo> { new ProjectIDNameInfo { ProjectID = "7", ProjectName = "Mixer" } }, null);

                    Assert.Equal(new[] { "7" }, imported.Select(project => project.ProjectID));
                    Assert.Contains(ProjectManager.Instance.GetAvailableProjectsInfo(), project => project.ProjectID == "7" && project.ProjectName == "Mixer");
                }
                Assert.Same(Stream.Null, CommunicationHelperManager.Instance.DownloadProjectConfigurationFile("127.0.0.1", port.ToString()));
            }
            finally
            {
                Directory.Delete(serviceFolderPath, true);
                Directory.Delete(extractFolderPath, true);
                ProjectManager.Instance.DeleteProject("7");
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
