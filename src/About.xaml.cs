/*
 * Shows the product's about dialog. On construction it fills text blocks with the license build
 * number and the localized edition, product name and version. The OK button closes the dialog with
 * a true dialog result.
 */
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Controls;
using EVRELIO.SNET.Framework.PL.Controller;
using EVRELIO.SNET.Localization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : RibbonWindowBase
    {
        #region Constructor
        public About()
        {
            InitializeComponent();
            // Init runs after InitializeComponent because it writes to text blocks that are
            // created from the XAML.
            Init();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Load about View
        /// </summary>
        private void Init()
        {
            tblkBuildNumber.Text = LicenseManager.Instance.BuildNo;
            // Edition and version are optional. When the registry helper returns no value, the
            // matching text block keeps its XAML content. The enum value's name is used as the
            // localization key.
            ProductEdition? ed = ExecutorRegistryUtility.GetProductEdition();
            if (ed.HasValue)
                tblkProductEdition.Text = LocalizationManager.GetString(ed.Value.ToString());

            tblkProductName.Text = LocalizationManager.GetString("ProductName_SIO_SCREEN_VIEWER");
            ProductVersion? pv = ExecutorRegistryUtility.GetProductVersion();
            if (pv.HasValue)
                tblkProductVersion.Text = LocalizationManager.GetString(pv.Value.ToString());
        }

        #endregion

        #region Private Event Handler
        /// <summary>
        /// close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true lets a caller of ShowDialog see that the dialog was
            // accepted.
            this.DialogResult = true;
            this.Close();
        }
        #endregion
    }
}
