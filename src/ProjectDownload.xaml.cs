/*
 * Builds a dialog that lets the user pick projects to import, either from a local .shx archive or
 * from a remote host reached by IP address and port. Both sources fill the same grid collection,
 * and ticking a row's check box copies that project into the selection list. OK then imports only
 * the selected projects through ProjectManager, from the extracted archive folder or from compiled
 * screens freshly downloaded and unzipped in the temp folder. Switching source clears the grid,
 * the selection and the location fields, and disables OK until a project is ticked again.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.EXECUTOR.Subsystem.Workspace.PL.NetworkManagement;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Localization;
using EVRELIO.SNET.Platform.Common.Entities;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Enums;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.JsonEntities;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Interaction logic for ProjectDownload.xaml
    /// </summary>
    public partial class ProjectDownload : Window
    {

        #region Private Fields 

        /// <summary>
        /// Rows shown in the grid; refilled by browsing or by fetching project IDs, and searched by
        /// ID when a check box changes.
        /// </summary>
        private ObservableCollection<ProjectIDNameInfo> _ProjectsForImport;
        /// <summary>
        /// Projects currently ticked in the grid, kept free of duplicate ID and name pairs; this is
        /// the list handed to the import.
        /// </summary>
        private List<ProjectIDNameInfo> _SelectedProjectDetails;
        /// <summary>
        /// Interfaces bound to the network selection grid; replaced as a whole on each scan, so the
        /// DataContext must be reassigned after every scan.
        /// </summary>
        private NetworkInfo _NetworkInfo = new NetworkInfo();
        private const int TIMEOUT_IN_MILLISEC = 60000;

        /// <summary>
        /// Passed to every interface scan; while true, interfaces are listed without checking their
        /// addresses.
        /// </summary>
        private const bool IPV6_IP_VALID_FLAG = true;
        private const string IPV4_IP_ADDERSS_PATTERN = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";

        #endregion  Private Fields

        #region Constructor
        public ProjectDownload()
        {
            InitializeComponent();
            // Init runs after InitializeComponent because it sets values on controls that the XAML
            // creates.
            Init();
            // Routes the Help command, such as F1, to ShowHelp while this window has focus.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, ShowHelp));
        }

        private void Init()
        {
            _ProjectsForImport = new ObservableCollection<ProjectIDNameInfo>();
            _SelectedProjectDetails = new List<ProjectIDNameInfo>();
            fileSystemChoice.IsChecked = true;
            // The grid's DataContext is set only after the scan, because the scan replaces
            // _NetworkInfo with a new object.
            GetNICInfoDictonary(IPV6_IP_VALID_FLAG);
            NICSelectionGrid.DataContext = _NetworkInfo;
            cbNetworkDescription.SelectedIndex = 0;
        }
        #endregion Constructor

        #region Event Handlers
        private void btnBrowseProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both lists are cleared before the dialog opens, so cancelling it still leaves an
                // empty grid and no selection.
                _ProjectsForImport.Clear();
                _SelectedProjectDetails.Clear();
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = $"{LocalizationManager.GetString("ImportFiles")} (*.shx)|*.shx",

                };
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string ifxPath = openFileDialog.FileName;
                    // Returns an empty string if extraction fails; Directory.GetDirectories then
                    // throws on that path, and the catch below logs it.
                    string directoryPath = ExtractIFXFileAndGetDirectoryPath(ifxPath);
                    txtBlkImportProjectNote.Visibility = Visibility.Visible;
                    txtLocation.Text = string.Empty;
                    txtLocation.Text = directoryPath;
                    // Each top-level folder of the extracted archive is a candidate project.
                    string[] allProjectDirectories = Directory.GetDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly);
                    foreach (string projectPath in allProjectDirectories)
                    {
                        if (this.CheckValidProject(projectPath))
                        {
                            // CheckValidProject has already confirmed that this file exists.
                            using (StreamReader file = File.OpenText(Path.Combine(projectPath, "Compiled Screens", "ProjectInfo.json")))
                            {
                                // A file whose JSON does not deserialize to a ProjectInfo is
                                // skipped without adding a row.
                                if (JsonConvert.DeserializeObject(file.ReadToEnd(), typeof(ProjectInfo)) is ProjectInfo projectInfo)
                                {
                                    ProjectIDNameInfo projectIDNameInfo = new ProjectIDNameInfo
                                    {
                                        ProjectID = projectInfo.ProjectId.ToString(),
                                        ProjectName = projectInfo.ProjectName,

                                    };
                                    _ProjectsForImport.Add(projectIDNameInfo);
                                }
                            }
                        }
                    }
                    // Assigning the source after the loop keeps the grid on the same collection
                    // that GetProjectInfo searches.
                    dgImportProject.ItemsSource = _ProjectsForImport;
                }
            }
            catch (Exception exc)
            {
                // Any failure while reading the archive is logged only; the grid keeps whatever
                // rows were added before it.
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isImported = false;

                List<ProjectIDNameInfo> listOfImportedProjects = new List<ProjectIDNameInfo>();
                ObservableCollection<ImportExportProjectStatus> projectStatus = new ObservableCollection<ImportExportProjectStatus>();
                // Called before any import starts.
                ProjectManager.Instance.GetAvailableProjectsInfo();
                foreach (ProjectIDNameInfo item in _SelectedProjectDetails)
                {
                    // The flag is reset for each project, so every status entry begins as
                    // Importing and is changed only by the loop below.
                    isImported = false;

                    ImportExportProjectStatus importExportProject = new ImportExportProjectStatus
                    {
                        Entity = item.ProjectName,
                        Status = (isImported == false) ? ImportExport.Importing : ImportExport.Imported
                    };

                    projectStatus.Add(importExportProject);

                }


                // The source is chosen from the radio buttons: network downloads the selected IDs
                // first, file system reads straight from the extracted archive folder.
                if (networkChoice.IsChecked == true)
                {
                    List<string> listOfProjectsIdForImport = new List<string>();
                    foreach (ProjectIDNameInfo info in _SelectedProjectDetails)
                    {
                        listOfProjectsIdForImport.Add(info.ProjectID);
                    }
                    // The download is made only when at least one project is selected, so an empty
                    // selection leaves the imported list empty.
                    if (listOfProjectsIdForImport.Count > 0)
                    {
                        // Returns an empty string if the download or extraction fails, and that
                        // path is passed on to the import unchanged.
                        string directoryPath = DownloadCompiledScreenFiles(listOfProjectsIdForImport, txtIPAdrees.Text, txtPortNumber.Text);
                        listOfImportedProjects = ProjectManager.Instance.ImportSelectedProjects(directoryPath, _SelectedProjectDetails, this);
                    }
                }
                else if (fileSystemChoice.IsChecked == true)
                {
                    listOfImportedProjects = ProjectManager.Instance.ImportSelectedProjects(txtLocation.Text, _SelectedProjectDetails, this);
                }
                // The project list is refreshed whatever the import returned.
                ExecutorUIController.Instance.UpdateProjectList();
                if (listOfImportedProjects != null && listOfImportedProjects.Count > 0)
                {
                    foreach (ProjectIDNameInfo info in listOfImportedProjects)
                    {
                        // Imported projects are matched to status rows by project name, so each
                        // matching row changes from Importing to Imported.
                        projectStatus.Where(x => x.Entity == info.ProjectName).FirstOrDefault().Status = ImportExport.Imported;
                    }
                }

                // The summary dialog is modal and owned by this window; this window closes only
                // after the user dismisses it.
                ImportedSkippedProjects importedSkipped = new ImportedSkippedProjects(projectStatus)
                {
                    Owner = this
                };
                importedSkipped.ShowDialog();
                // Setting DialogResult tells the caller that OK was used; an exception before this
                // point leaves the window open.
                DialogResult = true;

                this.Close();
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }


        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private bool IsProjectAlreadyPresent(string projectName)
        {
            bool retFlag = false;
            // Names are compared without regard to case across every row, including the row being
            // edited, so renaming "Alpha" to "ALPHA" still counts as a match.
            if ((dgImportProject.ItemsSource as ObservableCollection<ProjectIDNameInfo>).Where(x => x.ProjectName.Equals(projectName, StringComparison.InvariantCultureIgnoreCase)).Count() > 0)
            {
                retFlag = true;
            }
            return retFlag;
        }

        private void dgImportProject_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // The row still holds its old name here, so an unchanged name only matches itself.
                if (e.EditingElement is TextBox editingTextBox && IsProjectAlreadyPresent(editingTextBox.Text)
                    && !editingTextBox.Text.Equals((e.Row.Item as ProjectIDNameInfo).ProjectName, StringComparison.InvariantCultureIgnoreCase))
                {
                    ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_Project_With_Same_Name_Already_Exist"), LocalizationManager.GetString("Msg_Invalid_Project_Name"), MessageBoxButtons.OK,
                                                  EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage.Error, Application.Current.MainWindow, DefaultMessageBoxButton.Second);
                    // The edit box gets the row's stored name back, so the clashing name is not
                    // committed.
                    ProjectIDNameInfo projectInfo = e.Row.Item as ProjectIDNameInfo;
                    editingTextBox.Text = projectInfo.ProjectName;
                }
            }
            catch (Exception exc)
            {
                // Failures here are only logged, and the edit goes ahead.
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }
        }

        private void dgImportProject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void DataGridCell_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked can also fire for a box bound as checked, so IsChecked is tested again.
                if ((sender as CheckBox).IsChecked == true)
                {
                    // The Tag carries the project ID, which is resolved against the grid rows.
                    object o = (sender as CheckBox).Tag;
                    if (o != null)
                    {
                        ProjectIDNameInfo info = this.GetProjectInfo(o);
                        if (info != null)
                        {
                            bool blnFound = false;
                            foreach (ProjectIDNameInfo temp in _SelectedProjectDetails)
                            {
                                // A project counts as already selected only when both ID and name
                                // match without regard to case, so ticking the same row twice adds
                                // it once.
                                if (string.Compare(info.ProjectID, temp.ProjectID, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(info.ProjectName, temp.ProjectName, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    blnFound = true;
                                    break;
                                }
                            }
                            if (!blnFound)
                            {
                                _SelectedProjectDetails.Add(info);
                            }

                        }
                        if (!btnOK.IsEnabled)
                        {
                            // OK is enabled only when a source is usable: a file-system choice
                            // with a location filled in, or a network choice.
                            if ((this.fileSystemChoice.IsChecked == true && !string.IsNullOrEmpty(this.txtLocation.Text)) || this.networkChoice.IsChecked == true)
                            {
                                this.btnOK.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }

        }

        /// <summary>
        /// Returns the first grid row whose ID matches the tag text without regard to case, or null
        /// when none does.
        /// </summary>
        private ProjectIDNameInfo GetProjectInfo(object objProjectId)
        {
            foreach (ProjectIDNameInfo info in _ProjectsForImport)
            {
                if (string.Compare(info.ProjectID, objProjectId.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return info;
                }
            }
            return null;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                object o = (sender as CheckBox).Tag;
                if (o != null)
                {
                    ProjectIDNameInfo entryToBeRemoved = GetProjectInfo(o);
                    if (entryToBeRemoved != null)
                    {
                        // The selection entry is found by matching ID and name, the same rule
                        // CheckBox_Checked uses to prevent duplicates.
                        ProjectIDNameInfo entryToRemove = _SelectedProjectDetails.Where(p =>
                          string.Compare(p.ProjectID, entryToBeRemoved.ProjectID, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(p.ProjectName, entryToBeRemoved.ProjectName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
                        if (entryToRemove != null)
                        {
                            _SelectedProjectDetails.Remove(entryToRemove);
                        }

                    }
                }

                // OK is disabled only when the last selected project is removed; a tag that
                // matches nothing leaves the button as it is.
                if (_SelectedProjectDetails.Count == 0)
                {
                    btnOK.IsEnabled = false;
                }
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }
        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// A folder counts as a project only if it has a Compiled Screens folder with at least one
        /// subfolder somewhere beneath it and a ProjectInfo.json directly inside it.
        /// </summary>
        private bool CheckValidProject(string projectPath)
        {
            string innerPath = Path.Combine(projectPath, "Compiled Screens");
            if (!Directory.Exists(innerPath))
            {
                return false;
            }
            // Searching all depths means one nested folder anywhere is enough to pass this check.
            if (Directory.GetDirectories(innerPath, "*", SearchOption.AllDirectories).Length == 0)
            {
                return false;
            }
            innerPath = Path.Combine(innerPath, "ProjectInfo.json");
            if (!File.Exists(innerPath))
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods

        #region Private Methods
        private void NetworkSelectionExpander_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void cbNetworkDescription_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object o = cbNetworkDescription.SelectedItem;
            if (o != null)
            {
                KeyValuePair<string, NetworkInfoDetails> selectedItem = (KeyValuePair<string, NetworkInfoDetails>)(o);

            }
        }

        /// <summary>
        /// Rescanning builds a new NetworkInfo, so the grid is bound again and the first entry is
        /// selected.
        /// </summary>
        private void btnRescan_Click(object sender, RoutedEventArgs e)
        {
            GetNICInfoDictonary(IPV6_IP_VALID_FLAG);
            NICSelectionGrid.DataContext = _NetworkInfo;
            cbNetworkDescription.SelectedIndex = 0;
        }

        private void configurationExpander_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void btnGetProjectIDs_Click(object sender, RoutedEventArgs e)
        {
            // Earlier rows and selections are dropped even if the download below returns nothing.
            _ProjectsForImport.Clear();
            _SelectedProjectDetails.Clear();
            string ip = txtIPAdrees.Text;
            string port = txtPortNumber.Text;
            Stream receivedData = CommunicationHelperManager.Instance.DownloadProjectConfigurationFile(ip, port);

            // A failed download is told apart by a reference comparison with Stream.Null; when
            // that happens, the grid keeps its cleared collection.
            if (receivedData != Stream.Null)
            {
                List<Project> allProjects = this.ReadProjectsFromXml(receivedData);
                foreach (Project temp in allProjects)
                {
                    // Only projects with a compilation time are offered, since only those have
                    // compiled screens to download.
                    if (temp.ProjectCompilationTime != null)
                    {
                        ProjectIDNameInfo info = new ProjectIDNameInfo
                        {
                            ProjectID = temp.ProjectId.ToString(),
                            ProjectName = temp.ProjectName,
                        };
                        _ProjectsForImport.Add(info);
                    }

                }
                dgImportProject.ItemsSource = _ProjectsForImport;
                txtBlkImportProjectNote.Visibility = Visibility.Visible;
            }

        }

        private void NumericKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Tab and unmodified digit keys from the top row or the number pad pass through; any
            // other key, including Shift with a digit, is marked handled so it never reaches the
            // box.
            if (e.Key == Key.Tab ||
               (Keyboard.Modifiers == ModifierKeys.None && ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))))
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;

        }

        /// <summary>
        /// Gets the Network information of the machine with Operational Status as "Up" and stores it in
        /// a dictionary with Physical Address as Key and value as object containing Network name and description.
        /// </summary>
        /// <param name="ipv6_ip_valid_flag">Takes flag for indicating whether ipv6 is valid or not.</param>
        private void GetNICInfoDictonary(bool ipv6_ip_valid_flag)
        {
            try
            {
                // Results go into a fresh object and replace _NetworkInfo only after the loop, so
                // an exception leaves the previous scan in place.
                NetworkInfo ni = new NetworkInfo();
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (networkInterfaces != null && networkInterfaces.Length != 0)
                {
                    foreach (var currentInterface in networkInterfaces)
                        if (currentInterface.OperationalStatus == OperationalStatus.Up && currentInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        NetworkInfoDetails network = new NetworkInfoDetails();
                        network.NetworkName = currentInterface.Name;
                        network.NetworkDescription = currentInterface.Description;
                        if (ipv6_ip_valid_flag)
                        {
                            // Entries are keyed by the hardware address string, so two interfaces
                            // with the same address leave only the later one.
                            ni.networkInfo[currentInterface.GetPhysicalAddress().ToString()] = network;
                        }
                        else
                        {
                            IPInterfaceProperties iGPP = currentInterface.GetIPProperties();
                            string iP = null;
                            if (iGPP.UnicastAddresses != null && iGPP.UnicastAddresses.Count > 0)
                            {
                                // Only the first unicast address is checked; an interface whose
                                // first address fails the pattern is left out even if a later one
                                // would pass.
                                iP = iGPP.UnicastAddresses[0].Address.ToString().Trim();
                            }
                            if (!string.IsNullOrEmpty(iP) && Regex.IsMatch(iP, IPV4_IP_ADDERSS_PATTERN))
                            {
                                ni.networkInfo[currentInterface.GetPhysicalAddress().ToString()] = network;
                            }

                        }
                    }
                }

                _NetworkInfo = ni;
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
            }
        }

        private List<Project> ReadProjectsFromXml(Stream xmlFileStream)
        {
            List<Project> projects = null;
            try
            {
                string xmlContent;
                // The whole stream is read into a string and the reader disposes the stream, so
                // the caller must not use it afterwards.
                using (StreamReader sr = new StreamReader(xmlFileStream))
                {
                    xmlContent = sr.ReadToEnd();
                }


                XmlSerializer xSer = new XmlSerializer(typeof(ProjectsConfiguration));

                using (StringReader strReader = new StringReader(xmlContent))
                {
                    // The projects come from the Values of ProjectCollection, so their order
                    // follows that collection.
                    projects = ((ProjectsConfiguration)xSer.Deserialize(strReader)).ProjectCollection.Values.ToList();
                }
            }

            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
                MessageBox.Show(exc.Message);
                // Returning an empty list lets the caller's loop run without a null check after
                // the error is shown.
                return new List<Project>();
            }
            return projects;
        }

        private string DownloadCompiledScreenFiles(List<string> projectIdList, string ipAddress, string portNumber)
        {
            string path = string.Empty;
            // The IDs are sent as a JSON array, for example IDs 3 and 7 become ["3","7"].
            string projectsForRetrievingCompiledScreens = JsonConvert.SerializeObject(projectIdList);
            try
            {
                Stream receivedData = CommunicationHelperManager.Instance.DownloadCompiledScreenFiles(ipAddress, portNumber, projectsForRetrievingCompiledScreens);
                if (Stream.Null != receivedData)
                {
                    // Fixed temp names are used, so the old archive and folder are deleted first;
                    // otherwise the write and extraction would collide with leftovers from an
                    // earlier run.
                    string zipFilePath = $"{Path.GetTempPath()}CompiledScreens.zip";
                    string extractFolderPath = $"{Path.GetTempPath()}CompiledScreens\\";
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                    if (Directory.Exists(extractFolderPath))
                    {
                        Directory.Delete(extractFolderPath, true);
                    }
                    using (FileStream zip = new FileStream(zipFilePath, FileMode.Create, FileAccess.Write))
                    {
                        receivedData.CopyTo(zip);
                    }
                    Directory.CreateDirectory(extractFolderPath);
                    // Extraction uses System.IO.Compression here, while the .shx archive is read
                    // with Ionic.Zip.
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipFilePath, extractFolderPath);
                    foreach (string projectDirectoryPath in Directory.GetDirectories(extractFolderPath))
                    {
                        // Each extracted folder name is split on underscores and moved under its
                        // second part, for example "A_B" becomes CompiledScreens\B\A; a name
                        // without an underscore throws, and the catch returns an empty path.
                        string[] nameParts = SplitDirectoryName(projectDirectoryPath);
                        Directory.CreateDirectory(extractFolderPath + nameParts[1]);
                        string destDirName = Path.Combine(extractFolderPath, nameParts[1], nameParts[0]);
                        Directory.Move(projectDirectoryPath, destDirName);
                    }
                    // The path is set only after every folder has been moved, so any earlier
                    // failure returns an empty string.
                    path = extractFolderPath;
                }
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
                MessageBox.Show(exc.Message);

                return path;
            }
            return path;
        }

        private string[] SplitDirectoryName(string directoryName)
        {
            string name = new DirectoryInfo(directoryName).Name;
            // Every underscore splits, so "A_B_C" gives three parts, of which the caller uses only
            // the first two.
            return name.Split('_');
        }

        private string ExtractIFXFileAndGetDirectoryPath(string ifxFilePath)
        {
            string projectDestinationFolderPath = string.Empty;
            // Each browse deletes and rebuilds this one temp folder, so only the last chosen
            // archive is ever present.
            string pathToExtractIFXFile = $"{Path.GetTempPath()}ExtractedIFX\\";
            try
            {
                if (Directory.Exists(pathToExtractIFXFile))
                {
                    Directory.Delete(pathToExtractIFXFile, true);
                }
                Directory.CreateDirectory(pathToExtractIFXFile);
                using (ZipFile ifxFile = ZipFile.Read(ifxFilePath))
                {
                    foreach (ZipEntry item in ifxFile)
                    {
                        // Entries keep their relative paths inside the folder, which is how
                        // project folders end up at its top level.
                        item.Extract(pathToExtractIFXFile);
                    }
                    projectDestinationFolderPath = pathToExtractIFXFile;
                }
            }
            catch (Exception exc)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exc.Message, exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
            // Returns the extraction folder on success and an empty string after any error.
            return projectDestinationFolderPath;
        }

        #endregion Private Methods

        #region ShowHelp

        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            ExecutorFilePathBuilder.ShowExecutorHelpTopic("AddProject");
        }
        #endregion ShowHelp

        private void networkChoice_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to network clears every earlier choice and the grid, so nothing from the
            // file-system source can be imported by mistake.
            cbNetworkDescription.SelectedItem = null;
            _SelectedProjectDetails.Clear();
            btnOK.IsEnabled = false;
            txtIPAdrees.Text = string.Empty;
            txtPortNumber.Text = string.Empty;
            if (dgImportProject.ItemsSource != null)
            {
                dgImportProject.ItemsSource = null;
            }
        }

        private void fileSystemChoice_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to file system clears the location and the grid, so OK stays disabled
            // until a new archive is browsed and a project is ticked.
            txtLocation.Text = string.Empty;
            _SelectedProjectDetails.Clear();
            btnOK.IsEnabled = false;
            if (dgImportProject.ItemsSource != null)
            {
                dgImportProject.ItemsSource = null;
            }
        }
    }
}
