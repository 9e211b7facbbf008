/*
 * A dialog for producing a registration key from an alias the user types. Typing toggles the
 * generate button so that it only works with a non-blank alias. A click pairs that alias with the
 * project's unique ID, which is read from the UI controller and decrypted, then encrypts the pair
 * and shows the key text. The OK and close buttons end the dialog with a true or false result.
 */
using EVRELIO.SNET.Platform.Common;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using System.Windows;
using System.Windows.Controls;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    public partial class GenerateKeyWindow : Window
    {
        public GenerateKeyWindow()
        {
            InitializeComponent();
        }

        private void txtBoxIfServiceAliasName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty, so an alias of spaces keeps the button
            // disabled.
            if (!string.IsNullOrWhiteSpace(txtBoxIfServiceAliasName.Text))
            {
                btnGenerateKey.IsEnabled = true;
            }
            else
            {
                btnGenerateKey.IsEnabled = false;
            }
        }

        private void btnGenerateKey_Click(object sender, RoutedEventArgs e)
        {
            RegistrationKeyMetadata registrationKeyMetadata = new RegistrationKeyMetadata();
            registrationKeyMetadata.ProjectAliasName = this.txtBoxIfServiceAliasName.Text;
            // The stored ID is URL-decoded first, and only the decoded text is decrypted.
            registrationKeyMetadata.ProjectUniqueId = LicenceKeyManager.Instance.DecryptProjectUniqueId(System.Web.HttpUtility.UrlDecode(ExecutorUIController.Instance.EncryptedProjectUniqueID));

            // Each click overwrites the key shown before.
            txtBlkKey.Text = LicenceKeyManager.Instance.EncryptRegistrationKeyData(registrationKeyMetadata);
        }


        /// <summary>
        /// Event mapped with the close dialog window option.
        /// Set the dialog result to false and close the window
        /// without any action.
        /// </summary>
        /// <param name="sender">Close button</param>
        /// <param name="e">clickedevent args</param>
        private void CloseButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
           this.DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the window once it is loaded so that it takes keyboard input.
            this.Focus();
        }
    }
}
