using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVRELIO.SNET.Localization;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Enums;

namespace EVRELIO.EXECUTOR.PL.Controls
{
    /// <summary>
    /// Shows each project of an import with whether it was imported or skipped.
    /// </summary>
    public class ImportedSkippedProjects : Window
    {
        public ImportedSkippedProjects(ObservableCollection<ImportExportProjectStatus> projectStatus)
        {
            Title = LocalizationManager.GetString("Title_Imported_Skipped_Projects");
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var content = new DockPanel { Margin = new Thickness(10) };
            var btnOK = new Button { Content = LocalizationManager.GetString("OK"), Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0), IsDefault = true };
            btnOK.Click += (sender, e) => Close();
            DockPanel.SetDock(btnOK, Dock.Bottom);
            content.Children.Add(btnOK);
            content.Children.Add(new ListBox
            {
                MaxHeight = 300,
                ItemsSource = projectStatus.Select(status => status.Entity + ": " + LocalizationManager.GetString(
                    status.Status == ImportExport.Imported ? "Project_Imported" : "Project_Skipped")).ToList()
            });
            Content = content;
        }
    }
}
