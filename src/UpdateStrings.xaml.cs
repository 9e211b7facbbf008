/*
 * A WPF dialog that collects a string, either as typed text or as comma-separated character codes,
 * and closes with DialogResult true only when the input is accepted. The OK handler picks the mode
 * from the radio button, validates, and leaves the result in StringInput. In code mode,
 * AsciiInputArray holds the parsed bytes. While the window is open, it listens to the
 * ExecutorUIController singleton and relabels its controls when CurrentCulture changes.
 */
using System;
using System.Text;
using System.Windows;
using EVRELIO.EXECUTOR.PL.Controls;
using EVRELIO.SNET.Localization;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.SNET.Platform.Common.Entities;
using MessageBoxImage = EVRELIO.EXECUTOR.PL.Controls.MessageBoxImage;


namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    public partial class UpdateStrings : Window
    {
        private int _StringLength;
        /// <summary>
        /// Both bounds are exclusive, so only codes 1 through 196 pass: 0 and 197 are rejected.
        /// </summary>
        private const int GLOBAL_ASCII_START = 0;
        private const int GLOBAL_ASCII_END = 197;

        public UpdateStrings(int stringLength)
        {
            // Must run before Init, whose DataContext assignment targets the loaded controls.
            InitializeComponent();
            _StringLength = stringLength;
            Init();

            ExecutorUIController.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ExecutorUIController_PropertyChanged);
            // Detaching on Closed stops the singleton from holding this window and relabelling it
            // after it closes.
            Closed += (sender, e) => ExecutorUIController.Instance.PropertyChanged -= ExecutorUIController_PropertyChanged;
        }

        public int StartIndex { get; set; }
        public string StringInput { get; set; }
        public byte[] AsciiInputArray { get; set; }

        void Init()
        {
            StartIndex = 1;

            // Pointing DataContext at the window itself lets bindings resolve against StartIndex,
            // StringInput and AsciiInputArray.
            this.DataContext = this;
        }

        bool ValidateInput(string inputString)
        {
            bool ret = true;

            return ret;
        }

        /// <summary>
        /// Splits on commas and stores one byte per item, stopping at the first rejected item. For
        /// example, "65,66" yields [65,66] and returns true. "65,300" stops at 300, leaves [65,0],
        /// shows the error and returns false.
        /// </summary>
        bool ValidateAndFillASCIIInput(string inputString)
        {
            try
            {
                bool ret = true;
                if (ret == true)
                {
                    bool retFlag = true;
                    string[] inputArray = inputString.Split(',');
                    // The array length equals the item count even when the loop stops early, so
                    // unfilled slots stay 0.
                    AsciiInputArray = new byte[inputArray.Length];
                    int i = 0;
                    foreach (string item in inputArray)
                    {
                        int num = 0;
                        // A failed parse sets num to 0, which the range check below rejects, so
                        // text and empty items such as "65,,66" also fail.
                        retFlag = int.TryParse(item, out num);
                        if (num > GLOBAL_ASCII_START && num < GLOBAL_ASCII_END)
                        {
                            if (retFlag == true)
                            {
                                // Cannot overflow a byte because num is at most 196 here.
                                AsciiInputArray[i++] = byte.Parse(item);
                            }
                        }
                        else
                        {
                            retFlag = false;
                            break;
                        }
                    }
                    if (retFlag == false)
                    {
                        ExecutorMessageBox.ShowMessage(LocalizationManager.GetString("Msg_Invalid_ASCII_Input"), this.Title, MessageBoxButtons.OK, MessageBoxImage.Error, this);
                    }
                    ret = retFlag;
                }
                return ret;
            }
            catch (Exception exe)
            {
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", exe.Message, exe.StackTrace);
                // The exception is logged and shown as raw text, and false keeps the dialog open.
                MessageBox.Show(exe.Message);
                return false;
            }
        }

        /// <summary>
        /// Called only from ExecutorUIController_PropertyChanged when the culture changes.
        /// </summary>
        void LocalizeUIControls()
        {
            winGlobalString.Title = LocalizationManager.GetString("Title_Update_Strings");
            txtBlkStartIndex.Text = LocalizationManager.GetString("Title_StartIndex");
            txtBlkInput.Text = LocalizationManager.GetString("Input");
        }

        void btnOK_Click(object sender, RoutedEventArgs e) 
        {
            try
            {
                bool ret = true;

                // Keyboard mode takes the trimmed text as typed. Otherwise the text is read as
                // comma-separated character codes, each the character with that number (Latin-1).
                if (rbKeyboardInput.IsChecked == true)
                {
                    ret = ValidateInput(txtStringInput.Text.Trim());
                    StringInput = txtStringInput.Text.Trim();
                }
                else
                {
                    ret = ValidateAndFillASCIIInput(txtStringInput.Text.Trim());
                    // ISO-8859-1 maps each byte to the character with the same code, so [65,66]
                    // becomes "AB". This decode also runs after rejected input, but ret then stays
                    // false and the dialog stays open.
                    StringInput = Encoding.GetEncoding("iso-8859-1").GetString(AsciiInputArray);
                }

                if (ret == true)
                {
                    // Setting DialogResult throws unless the window was shown with ShowDialog. The
                    // catch below logs that case.
                    DialogResult = true;
                    Close();
                }
            }
            catch (System.Exception exe)
            {
                PlatformDiagnosticLogger.Instance.Logger.Critical("ExecutorWorkspace", exe.Message, exe.StackTrace);
            }
        }

        void btnCancel_Click(object sender, RoutedEventArgs e) 
        {
            try
            {
                DialogResult = false;
                Close();
            }
            catch (System.Exception exe)
            {
                PlatformDiagnosticLogger.Instance.Logger.Critical("ExecutorWorkspace", exe.Message, exe.StackTrace);
            }
        }

        private void ExecutorUIController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {   
            // Matching is by exact property-name string, so other property changes are ignored.
            if (e.PropertyName == "CurrentCulture")
                LocalizeUIControls();
        }
    }
}
