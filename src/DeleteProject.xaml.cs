using System.Collections.Generic;
using System.Windows;
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using EVRELIO.SNET.Localization;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Lists the installed projects; the chosen one is removed after a Yes.
    /// </summary>
    public partial class DeleteProject : Window
    {
        public DeleteProject()
        {
            InitializeComponent();
            DataContext = ExecutorUIController.Instance;
            Title = LocalizationManager.GetString("Title_Delete_Project");
            btnDelete.Content = LocalizationManager.GetString("Delete");
            btnClose.Content = LocalizationManager.GetString("Close");
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbProjects.SelectedItem is KeyValuePair<string, string> project
                && ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_Delete_Project") + " " + project.Value,
                                                  Title, MessageBoxButtons.YesNo, MessageBoxImage.Question, this,
                                                  DefaultMessageBoxButton.Button2) == ExecutorMessageBoxResult.Yes)
            {
                ProjectManager.Instance.DeleteProject(project.Key);
                ExecutorUIController.Instance.UpdateProjectList();
            }
        }
    }
}
