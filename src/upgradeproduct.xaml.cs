/*
 * Lets the user activate or upgrade a license. The window copies the current license state from
 * the LicenseManager singleton and fills two combo boxes with the allowed target version and
 * product name. It shows a product key generated from the unique ID and the chosen target, and on
 * OK it checks the entered registration key and writes the new values back. A demo license gets
 * the activation layout from InitNewLicenseActivation; any other license runs InitCollections and
 * then Init, which needs the combo sources to exist already. The selection and checkbox handlers
 * keep txtProductKey, _ProductVersionToUpgrade and _ProductNameToUpgrade in step for btnOK_Click
 * to read.
 */
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.EXECUTOR.Utilities;
using EVRELIO.SNET.Common;
using EVRELIO.SNET.Controls;
using EVRELIO.SNET.Framework.PL.Controller;
using EVRELIO.SNET.Localization;
using EVRELIO.SNET.Platform.Common.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LicenseManager = EVRELIO.SNET.Framework.PL.Controller.LicenseManager;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Interaction logic for UpgradeProduct.xaml
    /// </summary>
    public partial class UpgradeProduct : Window
    {
        /// <summary>
        /// Edition passed to EncryptProductKey. It is set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private ProductEdition? _ProductEdition;
        /// <summary>
        /// Target version. It starts as the currently licensed version and is replaced whenever
        /// both combos have a selection. It is passed to ValidateRegistrationKey and persisted on
        /// success.
        /// </summary>
        private ProductVersion? _ProductVersionToUpgrade;
        /// <summary>
        /// Backing list for the version combo. The combo's ItemsSource is built from it only in the
        /// init methods.
        /// </summary>
        private List<ProductVersion?> _ProductVersionList;
        /// <summary>
        /// Backing list for the product name combo. It is filled in the init methods and refilled
        /// by the selection handler.
        /// </summary>
        private List<ProductName?> _ProductNameList;
        /// <summary>
        /// Target product name. It starts as the licensed name and is changed by the selection
        /// handler or by chkProductVersion_Checked.
        /// </summary>
        private ProductName? _ProductNameToUpgrade;
        /// <summary>
        /// Read-only fields assigned once in the constructor from the license manager.
        /// </summary>
        private readonly string _ProductKey = string.Empty;
        private readonly string _BuildNo = string.Empty;
        /// <summary>
        /// Identifier passed as the first argument to every EncryptProductKey call in this window.
        /// </summary>
        private readonly string _UniqueID = string.Empty;

        public UpgradeProduct()
        {
            InitializeComponent();

            _ProductEdition = ProductEdition.SCADAEDITION;

            // Current license values are copied before either init path runs, because Init and
            // InitCollections read the two target fields.
            _ProductVersionToUpgrade = LicenseManager.Instance.ProductVersion;
            _ProductKey = LicenseManager.Instance.ProductKey;
            _BuildNo = LicenseManager.Instance.BuildNo;
            _UniqueID = LicenseManager.Instance.UniqueID;
            _ProductNameToUpgrade = LicenseManager.Instance.ProductName;

            // A demo license gets the activation layout; every other version gets the upgrade
            // layout. InitCollections must precede Init, because Init iterates the combo
            // ItemsSource values it sets.
            if (LicenseManager.Instance.ProductVersion.Value == ProductVersion.DEMO)
            {
                this.InitNewLicenseActivation();
            }
            else
            {
                this.InitCollections();
                this.Init();
            }
            // Subscribes to the controller singleton so captions are re-localized when the culture
            // changes while the window is open.
            ExecutorUIController.Instance.PropertyChanged += ExecutorUIController_PropertyChanged;

        }

        /// <summary>
        /// Only CurrentCulture changes trigger relabelling; every other property change is ignored.
        /// </summary>
        private void ExecutorUIController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExecutorUIController.Instance.CurrentCulture))
            {
                this.LocalizeUIControls();
            }
        }

      


        #region Public Members

        private void RadioButton_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Opens a new topmost instance as a modal dialog and reports whether it ended with a
        /// successful upgrade. None of the calling instance's own fields are used.
        /// </summary>
        public bool ShowProductLicenseWindow()
        {
            bool lReturnValue = false;
            UpgradeProduct lUpgradeProduct = new UpgradeProduct
            {
                Topmost = true
            };
            lUpgradeProduct.ShowDialog();
            // DialogResult is a bool?, so only an explicit true counts as success. Cancel, the
            // close box or a failed update all give false here.
            if (lUpgradeProduct.DialogResult == true)
            {
                lReturnValue = true;

            }
            else
            {
                lReturnValue = false;
            }
            return lReturnValue;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowProductLicenseWindow returns false.
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the btnOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each check shows its own error box and returns false. Because && short-circuits,
                // only the first failing check is reported.
                if (this.IsProductEditionSelected() && this.IsRegistrationKeyEntered())
                {

                    // Validates the key shown in txtProductKey against the target version and name
                    // and the license key typed by the user.
                    bool lValidationResult = LicenseManager.Instance.ValidateRegistrationKey(this.txtProductKey.Text,
                        _ProductVersionToUpgrade,
                        _ProductNameToUpgrade, this.txtLicenseKey.Text);

                    // Check is valid Key entered
                    LicenseManager.Instance.ProductName = _ProductNameToUpgrade;
                    // On a valid key, each value is first persisted through an Update* call and
                    // then mirrored into the matching in-memory property. If any step throws,
                    // control jumps to the inner catch, and writes already done are not undone.
                    if (lValidationResult)
                    {
                        try
                        {
                            LicenseManager.Instance.UpdateProductKey(this.txtProductKey.Text);
                            LicenseManager.Instance.UpdateProductName(_ProductNameToUpgrade.Value.ToString());
                            LicenseManager.Instance.ProductName = _ProductNameToUpgrade;
                            LicenseManager.Instance.ProductKey = this.txtProductKey.Text;
                            LicenseManager.Instance.UpdateProductVersion(_ProductVersionToUpgrade.Value.ToString());
                            LicenseManager.Instance.UpdateLicenseKey(this.txtLicenseKey.Text);
                            LicenseManager.Instance.ProductVersion = _ProductVersionToUpgrade;
                            LicenseManager.Instance.LicenseKey = this.txtLicenseKey.Text;


                            // The success message is shown before the settings flags are changed
                            // and the dialog is closed.
                            ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductUpgrade_Successfully"),
                                                                                        LocalizationManager.GetString("Product_Upgrade"),
                                                                                         LocalizationManager.GetString("Title_Executor_Application"),
                                                                                        MessageBoxButtons.OK,
                                                                                         MessageBoxImage.Information,
                                                                                         this);
                            // Marks the terminal as writable and the setup as valid. Setting
                            // DialogResult to true then ends ShowDialog with success.
                            ExecutorApplicationSettings.Instance.IsReadOnlyTerminal = false;
                            ExecutorApplicationSettings.Instance.IsSetupValid = true;
                            this.DialogResult = true;
                        }
                        catch (Exception ex)
                        {
                            // A failure while persisting shows a message pointing to administrator
                            // privileges and logs a critical entry with the exception text and
                            // stack trace. DialogResult stays unset, so the window remains open.
                            ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductRegistration_Failed"),
                                                         LocalizationManager.GetString("Product_Registation_CheckAdministratorPrivileges"),
                                                         LocalizationManager.GetString("Title_Executor_Application"),
                                                        MessageBoxButtons.OK,
                                                         MessageBoxImage.Error,
                                                         this);
                            PlatformDiagnosticLogger.Instance.Logger.Critical("ExecutorWorkspace", "ExecutorWorkspace: UpdateProduct: Update registry" + ex.Message, ex.StackTrace);
                        }
                    }
                    else
                    {
                        // A rejected key only shows an error, and the dialog stays open for
                        // another attempt.
                        ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductUpgrade_InvalidRegistrationKey"),
                                                                                      LocalizationManager.GetString("Product_Upgrade"),
                                                                                      MessageBoxButtons.OK,
                                                                                      MessageBoxImage.Error,
                                                                                       this);
                    }
                }
            }
            catch
            {
                // Any exception from the checks or from validation ends here and is shown as an
                // invalid key, without logging.
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductUpgrade_InvalidRegistrationKey"),
                                                                                        LocalizationManager.GetString("Product_Upgrade"),
                                                                                        MessageBoxButtons.OK,
                                                                                        MessageBoxImage.Error,
                                                                                         this);
            }
        }

        /// <summary>
        /// Shows the help.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Handles the SelectionChanged event of the cboxProductVersion and cboxProductName controls.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cboxProductVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This block needs the window to be loaded, so selections made by Init during
            // construction skip it. It resets the name list to its single allowed value.
            if ((this.cboxProductVersion.SelectedIndex > -1) && this.IsLoaded == true)
            {

                KeyValuePair<string, string> lVersionSelected =
                    (KeyValuePair<string, string>)this.cboxProductVersion.SelectedItem;

                ProductVersion lSelectedProductVersion =
                    (ProductVersion)Enum.Parse(typeof(ProductVersion), lVersionSelected.Key);

                _ProductNameList.Clear();
                _ProductNameList.Add(ProductName.SiOVIEW);



            }
            // Runs regardless of IsLoaded whenever a name is selected, and resets the version list
            // to its single value.
            if (cboxProductName.SelectedIndex > -1)
            {
                KeyValuePair<string, string> lNameSelected =
                    (KeyValuePair<string, string>)cboxProductName.SelectedItem;
                ProductName lSelectedProductName =
                   (ProductName)Enum.Parse(typeof(ProductName), lNameSelected.Key);
                _ProductVersionList.Clear();
                _ProductVersionList.Add(ProductVersion.PROFESSIONAL);
            }
            // The key is regenerated only when both combos have a selection. Both targets are
            // parsed from the selected item keys, which must be enum member names or Enum.Parse
            // throws.
            if ((this.cboxProductVersion.SelectedIndex > -1) && (cboxProductName.SelectedIndex > -1))
            {
                // The current licensed version, not the target, is the third argument to
                // EncryptProductKey.
                ProductVersion? lCurrentProductVersion = LicenseManager.Instance.ProductVersion;
                KeyValuePair<string, string> lVersionSelected =
                    (KeyValuePair<string, string>)this.cboxProductVersion.SelectedItem;
                _ProductVersionToUpgrade = (ProductVersion)Enum.Parse(typeof(ProductVersion), lVersionSelected.Key);

                string lUpgradedProductVersion = _ProductVersionToUpgrade.Value.ToString();
                string lProductEdition = _ProductEdition.Value.ToString();
                string lCurrentdProductName = LicenseManager.Instance.ProductName.ToString();
                KeyValuePair<string, string> lNameSelected =
                  (KeyValuePair<string, string>)cboxProductName.SelectedItem;
                _ProductNameToUpgrade = (ProductName)Enum.Parse(typeof(ProductName), lNameSelected.Key);
                string lUpgradedProductName = _ProductNameToUpgrade.Value.ToString();

                // Argument order: unique ID, edition, current version, target name, target
                // version. For example, a licensed version of DEMO with target PROFESSIONAL passes
                // "DEMO" third and "PROFESSIONAL" last. The result is shown in txtProductKey,
                // which btnOK_Click later validates.
                string lRegistrationKey = LicenseUtility.EncryptProductKey(_UniqueID, lProductEdition,
                                                                           (lCurrentProductVersion.Value.ToString()),
                                                                          lUpgradedProductName,
                                                                           lUpgradedProductVersion);

                this.txtProductKey.Text = lRegistrationKey;


            }
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Initializes the new license activation.
        /// </summary>
        private void InitNewLicenseActivation()
        {
            // The activation layout offers exactly one version and one name. Each combo is
            // preselected through SelectedValuePath "Key", which matches the enum member name
            // returned by ToString.
            _ProductVersionList = new List<ProductVersion?>();
            _ProductVersionList.Add(ProductVersion.PROFESSIONAL);

            _ProductNameList = new List<ProductName?>();
            _ProductNameList.Add(ProductName.SiOVIEW);
            // The "ProductName_" prefix is the same prefix Init puts before enum names to build
            // localization keys.
            this.cboxProductName.ItemsSource = Utility.GetEnumDictionary<ProductName?>(this._ProductNameList, "ProductName_");
            this.cboxProductName.SelectedValuePath = "Key";
            this.cboxProductName.SelectedValue = ProductName.SiOVIEW.ToString();

            this.cboxProductVersion.ItemsSource = Utility.GetEnumDictionary<ProductVersion?>(this._ProductVersionList, "ProductVersion_");
            this.cboxProductVersion.SelectedValuePath = "Key";
            this.cboxProductVersion.SelectedValue = ProductVersion.PROFESSIONAL.ToString();


            // The activation layout uses the purchase texts and title instead of the upgrade texts
            // that Init sets.
            this.tbProductUpgradeNote.Text = LocalizationManager.GetString("Procedure_To_Purchase");

            this.tbUpgradeProcedure.Text = LocalizationManager.GetString("Procedure_To_Purchase_Desc");
            this.Title = LocalizationManager.GetString("License_Activation_Title");
            this.lbSelectProductVersion.Text = LocalizationManager.GetString("Purchase_Version");
            this.lbSelectProductName.Text = LocalizationManager.GetString("Purchase_Name");
            // Hides the installed-license panel and sets a fixed window height of 440 for this
            // layout.
            grdInstalledInfo.Visibility = Visibility.Collapsed;

            Height = 440;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {


            // Each label key is a prefix plus the enum name. For example, "ProductVersion_" plus
            // "PROFESSIONAL" gives "ProductVersion_PROFESSIONAL".
            string lKey = "ProductVersion_";
            // Product Version
            string lProductVersion = lKey + _ProductVersionToUpgrade.Value.ToString();
            tbProductVersion.Text = LocalizationManager.GetString(lProductVersion);

            // Product Name
            lKey = "ProductName_";
            string lProductName = lKey + _ProductNameToUpgrade.Value.ToString();
            tbProductName.Text = LocalizationManager.GetString(lProductName);

            // Product Edition
            lKey = "ProductEdition_";
            string lProductEdition = lKey + _ProductEdition.Value.ToString();

            // The build number is shown as stored, without localization.
            tbProductBuildNo.Text = _BuildNo;

            string lValue;
            lValue = _ProductVersionToUpgrade.Value.ToString();
            // Selects the item whose Key equals the current version's name. If no item matches,
            // nothing is selected and IsProductEditionSelected will block OK. Each item must be a
            // KeyValuePair<string, string>, or the loop cast throws.
            foreach (KeyValuePair<string, string> kvp in cboxProductVersion.ItemsSource)
            {
                if (string.Equals(kvp.Key.ToString(), lValue))
                {
                    cboxProductVersion.SelectedItem = kvp;
                    break;
                }
            }
            string lName;
            lName = _ProductNameToUpgrade.Value.ToString();
            // Same matching for the product name. An empty name list leaves the name combo
            // unselected, so no key is generated from the combos.
            foreach (KeyValuePair<string, string> kvp1 in cboxProductName.ItemsSource)
            {
                if (string.Equals(kvp1.Key.ToString(), lName))
                {
                    cboxProductName.SelectedItem = kvp1;
                    break;
                }
            }
            // Unlike the activation layout, the upgrade layout shows the installed-license panel.
            grdInstalledInfo.Visibility = Visibility.Visible;

            // Modify License Management screen for product upgrade
            Title = LocalizationManager.GetString("Product_Upgrade");

            this.lbSelectProductVersion.Text = LocalizationManager.GetString("Select_Product_Version");
            this.lbSelectProductName.Text = LocalizationManager.GetString("Select_Product_Name");

            this.tbProductUpgradeNote.Text = LocalizationManager.GetString("ProductUpgrade_Note");
            // When the license is already at the PROFESSIONAL version, the version picker is
            // hidden and a different procedure text is shown.
            if (_ProductVersionToUpgrade.Value == ProductVersion.PROFESSIONAL)
            {
                this.lbSelectProductVersion.Visibility = Visibility.Collapsed;
                this.cboxProductVersion.Visibility = Visibility.Collapsed;

                this.tbUpgradeProcedure.Text = LocalizationManager.GetString("Procedure_To_Upgrade_Product");
            }
            else
            {
                this.tbUpgradeProcedure.Text = LocalizationManager.GetString("Obtain_Registration_Key");
            }

        }

        /// <summary>
        /// Builds the combo sources for the upgrade layout. The name list gets its single entry
        /// only when the license has a product name; otherwise the name combo stays empty.
        /// </summary>
        private void InitCollections()
        {
            _ProductVersionList = new List<ProductVersion?>();
            _ProductVersionList.Add(ProductVersion.PROFESSIONAL);

            _ProductNameList = new List<ProductName?>();
            if (_ProductNameToUpgrade.HasValue)
            {
                _ProductNameList.Add(ProductName.SiOVIEW);
            }
            this.cboxProductVersion.ItemsSource = Utility.GetEnumDictionary<ProductVersion?>(this._ProductVersionList, "ProductVersion_");
            this.cboxProductName.ItemsSource = Utility.GetEnumDictionary<ProductName?>(this._ProductNameList, "ProductName_");
        }
        #endregion

        #region Validation

        /// <summary>
        /// Determines whether [is product edition selected].
        /// </summary>
        /// <returns></returns>
        private bool IsProductEditionSelected()
        {
            // Only the version combo is checked here. The name selection is not required for OK.
            bool lIsProductEditionSelected = true;

            if (this.cboxProductVersion.SelectedIndex < 0)
            {
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductUpgrade_SelectProductVersion"),
                                                                            LocalizationManager.GetString("Product_Upgrade"),
                                                                            MessageBoxButtons.OK,
                                                                            MessageBoxImage.Error,
                                                                            this);
                lIsProductEditionSelected = false;
            }

            return lIsProductEditionSelected;
        }

        /// <summary>
        /// Determines whether [is registration key entered].
        /// </summary>
        /// <returns></returns>
        private bool IsRegistrationKeyEntered()
        {
            bool lIsRegistrationKeyEntered = true;

            // Text that is whitespace only counts as no key entered.
            if (string.IsNullOrEmpty(this.txtLicenseKey.Text)
                || string.IsNullOrWhiteSpace(this.txtLicenseKey.Text))
            {
                ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_ProductUpgrade_EmptyRegistrationKey"),
                                                                                        LocalizationManager.GetString("Product_Upgrade"),
                                                                                        MessageBoxButtons.OK,
                                                                                        MessageBoxImage.Error,
                                                                                         this);
                lIsRegistrationKeyEntered = false;
            }

            return lIsRegistrationKeyEntered;
        }
        #endregion
        /// <summary>
        /// The checkbox switches to re-registering the current product. It hides the name picker
        /// and keeps the licensed name as the target.
        /// </summary>
        private void chkProductVersion_Checked(object sender, RoutedEventArgs e)
        {

            lbSelectProductName.Visibility = Visibility.Collapsed;
            cboxProductName.Visibility = Visibility.Collapsed;
            ProductVersion? lCurrentProductVersion = LicenseManager.Instance.ProductVersion;
            ProductName? lCurrentProductName = LicenseManager.Instance.ProductName;
            _ProductNameToUpgrade = lCurrentProductName;
            // Both lProductEdition and lCurrentdProductVersion hold the current version's name.
            string lProductEdition = lCurrentProductVersion.Value.ToString();
            string lCurrentdProductVersion = lCurrentProductVersion.Value.ToString();
            string lCurrentdProductEdition = _ProductEdition.Value.ToString();
            string lCurrentdProductName = lCurrentProductName.Value.ToString();

            // Argument order mirrors the selection handler, but with the current name and the
            // current version in the target slots. The key therefore describes the existing
            // license rather than an upgrade.
            string lRegistrationKey = LicenseUtility.EncryptProductKey(_UniqueID, lCurrentdProductEdition,
                                                                           lProductEdition,
                                                                          lCurrentdProductName,
                                                                           lCurrentdProductVersion);

            this.txtProductKey.Text = lRegistrationKey;

        }

        private void chkProductVersion_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the key first means the box stays empty when the combos do not both have a
            // selection.
            this.txtProductKey.Text = string.Empty;

            lbSelectProductName.Visibility = Visibility.Visible;
            cboxProductName.Visibility = Visibility.Visible;

            // Reruns the selection handler so the key is rebuilt from the combos. The null event
            // args are not read by that handler.
            cboxProductVersion_SelectionChanged(cboxProductName, null);
        }

        /// <summary>
        /// Localize the UI controls of License Management.
        /// </summary>
        private void LocalizeUIControls()
        {
            // Re-reads the five caption resources for the new culture. This method is called from
            // the culture-change handler.
            txtBlkProductVersion.Text = LocalizationManager.GetString("Installed_Product_Version");
            txtBlkProductName.Text= LocalizationManager.GetString("Installed_Product_Name");
            
            txtBlkProductBuildNo.Text = LocalizationManager.GetString("txtBlkProductBuildNo");
            txtBlkProductKey.Text = LocalizationManager.GetString("Product_Key");
            txtBlkProductRegistrationKey.Text = LocalizationManager.GetString("Registration_Key");
        }
    }
}
