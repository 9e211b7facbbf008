/*
 * Manages the projects installed on this terminal as folders on disk under the projects root,
 * keyed by project id. Listing reads each folder's ProjectInfo.json, so the id and name shown come
 * from that file. Importing copies a source project's compiled screens into the matching folder
 * and rewrites its ProjectInfo.json with the chosen name. Deleting removes the whole folder and,
 * when it was the auto-start project, clears the plain-text file that stores that id. Variables
 * are read from Variables.json in the same compiled-screens folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.JsonEntities;
using Newtonsoft.Json;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers
{
    /// <summary>
    /// The installed projects: one folder per project id under the data root, each holding
    /// "Compiled Screens" with ProjectInfo.json, Variables.json and one folder per screen.
    /// </summary>
    public class ProjectManager
    {
        public const string COMPILED_SCREENS_FOLDER_NAME = "Compiled Screens";
        public const string PROJECT_INFO_FILE_NAME = "ProjectInfo.json";
        public const string VARIABLES_FILE_NAME = "Variables.json";
        private static readonly ProjectManager _Instance = new ProjectManager();

        public static ProjectManager Instance
        {
            get { return _Instance; }
        }

        public string GetCompiledScreensFolderPath(string projectId)
        {
            // For project id "12" this gives the projects root, then 12, then Compiled Screens.
            // ReadProjectInfo builds the same path starting from a folder path.
            return Path.Combine(ExecutorFilePathBuilder.GetProjectsFolderPath(), projectId, COMPILED_SCREENS_FOLDER_NAME);
        }

        public List<ProjectIDNameInfo> GetAvailableProjectsInfo()
        {
            var projects = new List<ProjectIDNameInfo>();
            string projectsFolderPath = ExecutorFilePathBuilder.GetProjectsFolderPath();
            // A missing root means nothing is installed and yields an empty list instead of an
            // exception.
            if (!Directory.Exists(projectsFolderPath))
            {
                return projects;
            }
            foreach (string projectFolderPath in Directory.GetDirectories(projectsFolderPath))
            {
                // A folder without ProjectInfo.json is skipped. The listed id is the one inside
                // the file, not the folder name.
                ProjectInfo projectInfo = ReadProjectInfo(projectFolderPath);
                if (projectInfo != null)
                {
                    projects.Add(new ProjectIDNameInfo { ProjectID = projectInfo.ProjectId.ToString(), ProjectName = projectInfo.ProjectName });
                }
            }
            return projects;
        }

        /// <summary>
        /// Installs each selected project found in a folder of project folders, under the name that
        /// the selection holds. A project whose id is already installed is skipped. Returns those
        /// that were installed.
        /// </summary>
        public List<ProjectIDNameInfo> ImportSelectedProjects(string sourceFolderPath, List<ProjectIDNameInfo> selectedProjects, object owner)
        {
            var importedProjects = new List<ProjectIDNameInfo>();
            // Seeded with the ids installed now and extended after each import. Two source folders
            // carrying the same id therefore install only the first one met.
            var installedIds = new HashSet<string>(GetAvailableProjectsInfo().Select(project => project.ProjectID));
            foreach (string projectFolderPath in Directory.GetDirectories(sourceFolderPath))
            {
                ProjectInfo projectInfo = ReadProjectInfo(projectFolderPath);
                // Matching uses the id inside the source ProjectInfo.json. A source folder without
                // that file, or one that was not selected, gives null and is skipped. A selected
                // id with no source folder is simply absent from the result.
                ProjectIDNameInfo selected = projectInfo == null ? null
                    : selectedProjects.FirstOrDefault(project => project.ProjectID == projectInfo.ProjectId.ToString());
                if (selected == null || installedIds.Contains(selected.ProjectID))
                {
                    continue;
                }
                string targetFolderPath = GetCompiledScreensFolderPath(selected.ProjectID);
                // Copies the contents of the source's "Compiled Screens" into the installed
                // project's folder, overwriting files with the same name.
                CopyFolder(Path.Combine(projectFolderPath, COMPILED_SCREENS_FOLDER_NAME), targetFolderPath);
                // The copied ProjectInfo.json is then rewritten with the name from the selection,
                // so later listings show that name instead of the one in the source.
                projectInfo.ProjectName = selected.ProjectName;
                File.WriteAllText(Path.Combine(targetFolderPath, PROJECT_INFO_FILE_NAME), JsonConvert.SerializeObject(projectInfo));
                installedIds.Add(selected.ProjectID);
                importedProjects.Add(selected);
            }
            return importedProjects;
        }

        public void DeleteProject(string projectId)
        {
            // Deletes the project folder and everything in it first. A matching auto-start id is
            // cleared only after that succeeds, so a failed delete leaves the auto-start setting
            // as it was.
            Directory.Delete(Path.Combine(ExecutorFilePathBuilder.GetProjectsFolderPath(), projectId), true);
            if (GetSavedAutoStartProjectId() == projectId)
            {
                SaveAutoStartProjectId(null);
            }
        }

        /// <summary>
        /// The project's global variables, name to value, from Variables.json.
        /// </summary>
        public Dictionary<string, string> GetProjectVariables(string projectId)
        {
            string variablesFilePath = Path.Combine(GetCompiledScreensFolderPath(projectId), VARIABLES_FILE_NAME);
            // A project without Variables.json has no variables: the result is an empty
            // dictionary, not null.
            return File.Exists(variablesFilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(variablesFilePath))
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// The id of the project opened at start-up, or null when none is saved.
        /// </summary>
        public string GetSavedAutoStartProjectId()
        {
            string filePath = ExecutorFilePathBuilder.GetAutoStartProjectFilePath();
            string projectId = File.Exists(filePath) ? File.ReadAllText(filePath).Trim() : string.Empty;
            // An absent, empty or whitespace-only file all count as no auto-start project.
            return projectId.Length == 0 ? null : projectId;
        }

        public void SaveAutoStartProjectId(string projectId)
        {
            string filePath = ExecutorFilePathBuilder.GetAutoStartProjectFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // Null is stored as an empty file, which GetSavedAutoStartProjectId reads back as
            // null.
            File.WriteAllText(filePath, projectId ?? string.Empty);
        }

        private static ProjectInfo ReadProjectInfo(string projectFolderPath)
        {
            string projectInfoFilePath = Path.Combine(projectFolderPath, COMPILED_SCREENS_FOLDER_NAME, PROJECT_INFO_FILE_NAME);
            // Null marks a folder that is not a project; callers skip it.
            return File.Exists(projectInfoFilePath)
                ? JsonConvert.DeserializeObject<ProjectInfo>(File.ReadAllText(projectInfoFilePath))
                : null;
        }

        /// <summary>
        /// Copies files first and then sub-folders, recursively. Files already in the target that
        /// the source lacks are left in place.
        /// </summary>
        private static void CopyFolder(string sourceFolderPath, string targetFolderPath)
        {
            Directory.CreateDirectory(targetFolderPath);
            foreach (string filePath in Directory.GetFiles(sourceFolderPath))
            {
                File.Copy(filePath, Path.Combine(targetFolderPath, Path.GetFileName(filePath)), true);
            }
            foreach (string folderPath in Directory.GetDirectories(sourceFolderPath))
            {
                CopyFolder(folderPath, Path.Combine(targetFolderPath, Path.GetFileName(folderPath)));
            }
        }
    }
}
