using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.IO;
using EEHTMLHelp;
using System.Globalization;
using System.Threading;

namespace DetailedEstimatingApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Private Member Variables
        private UnitRateUtility unitRateUtility;
        #endregion Private Member Variables

        #region IniFile and HtmlHelp
        // Record the last action made
        private RadioButton m_rbLastAction;

        private string m_strHelpFile;
        private string m_strHelpFileBase;
        /// <summary>
        /// Context help id added to the topic URL as cshid.
        /// </summary>
        private const string HELP_ID = "64";  // AKA HELPCTXID
        CultureInfo m_OldCultureInfo;
        CultureInfo m_CurCulture;
        EEHelp _help = null;
        #endregion IniFile and HtmlHelp

        #region Constructors
        /// <summary>
        /// Processes the command line.
        /// If the command line does not hold exactly 14 arguments, the window is closed.
        /// Among the arguments used are:
        /// 2) project label
        /// 3) scenario label
        /// 12) base folder of the Html Help files
        /// 13) flag indicating that only the report is displayed
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Get the command line arguments
            string[] args = System.Environment.GetCommandLineArgs();

            ////////////////////////////////////////////////////////////
            // Thread culture...
            m_OldCultureInfo = Thread.CurrentThread.CurrentCulture;
            // Fixes the thread culture to en-US so number and date formatting do not depend on the
            // user's locale. The previous culture is saved so MainWindow_Closing can restore it.
            m_CurCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = m_CurCulture;
            ////////////////////////////////////////////////////////////

            // Check to see if we have the required # of args
            if (args.Length != 14)
            {
                // Close runs inside the constructor, so none of the setup below runs and
                // unitRateUtility stays null when the argument count is wrong.
                this.Close();
            }
            else
            {
                // Set to scenario as default
                this.Title = "Detailed Unit Rate Estimating";

                // Set the project and scenario labels
                this.lblProjectName.Content = "▶  " + args[2];
                // Uses args[2] and args[3]. args[0] is the executable path, so these are the
                // second and third values passed in.
                this.lblScenarioName.Content = "▶  " + args[3];

                // args[12] is the help base folder; both paths are built with a backslash
                // separator.
                m_strHelpFile = args[12] + @"\Subsystems\ACCE\ACCE.htm";
                m_strHelpFileBase = args[12] + @"\Icarus_CSH.htm";

                // Create an instance of the utility
                this.unitRateUtility = new UnitRateUtility(args, this, progressBar1, btnApply);


                // Check for Excel version, this is a must
                if (!this.unitRateUtility.IsExcelPresent())
                {
                    // Close does not end the constructor, so setup continues after this message.
                    MessageBox.Show("Excel 2007 or later is required for Detailed Estimating.  This application will be closed.");
                    Close();
                }


                // Handle the Display Report case
                if (args[13] == "DisplayReport=True")
                {
                    // Now, fire up the report...
                    // Check to see if there is no raw report...
                    // Then use the msg box for that
                    if (!this.unitRateUtility.RawReportFileExists)
                    {
                        // Report-only mode: the report or a message is shown, then the window is
                        // closed without taking any other action.
                        System.Windows.MessageBox.Show("The unit rate cost data is not available. Please evaluate the project.",
                           this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        unitRateUtility.DisplayUnitRateReport();
                    }

                    // The constructor still continues after this Close and fills controls on the
                    // window that is closing.
                    this.Close();
                }

                // Get the status bar text block.
                TextBlock txtBlkStatusBar = (TextBlock)((StatusBarItem)statusBar.Items[0]).Content;

                // Set the default text for the status bar
                txtBlkStatusBar.Text = string.Empty;

                // Handle case where there is no raw report file exists,
                // project uses a reporting COA or when project is in Search Mode.
                // And then disable all the options (i.e To grey out the boxes).
                if ((unitRateUtility.RawReportFileExists == false) ||  // Case #1
                    (unitRateUtility.ProjectCOAType.ToString() == "Reporting") ||  // Case #2
                    (unitRateUtility.ProjectEvalMode.ToString() != "N")) // Case #3
                {
                    // Need to do a bit more work here, check cases and write appropriate message...
                    if (unitRateUtility.RawReportFileExists == false) // Case #1
                    {
                        txtBlkStatusBar.Text = "Note: The unit rate cost data is not available. Please evaluate the project. ";
                    }
                    else if (unitRateUtility.ProjectEvalMode.ToString() != "N")  // Case #3
                    {
                        txtBlkStatusBar.Text = "Note: The project should be evaluated without unit rates to enable create or update. ";
                    }
                    else  // Must be Case #2
                    {
                        txtBlkStatusBar.Text = "Note: This project uses a reporting COA and can be used for reporting purposes only. ";
                    }

                    // Create and both update options need raw cost data, a non-reporting COA and
                    // eval mode "N". Add and Remove stay enabled, and Add is preselected.
                    this.radioButtonCreate.IsEnabled = false;
                    this.radioButtonCreate.Foreground = Brushes.Gray;
                    this.radioButtonUpdate.IsEnabled = false;
                    this.radioButtonUpdate.Foreground = Brushes.Gray;
                    this.radioButtonUpdateIncludesSystemRates.IsEnabled = false;
                    this.radioButtonUpdateIncludesSystemRates.Foreground = Brushes.Gray;

                    // Check the add radio button
                    this.radioButtonAdd.IsChecked = true;
                }

                // Test for User Rate Index, if it exists then we need to report it
                // in the status bar...
                if (unitRateUtility.UserIndexingApplied)
                {
                    // Append this to the base message we have in the status bar,
                    // but don't show this if the project is in search mode...
                    if (unitRateUtility.ProjectEvalMode.ToString() == "N")
                    {
                        // The earlier notes end with a trailing space, so this text can be
                        // appended directly. Without an earlier note it gets its own "Note: "
                        // prefix.
                        const string moreText = "System Unit Rates will reflect User Indexing. Remove Indexing to obtain base System Unit Rates.";
                        if (txtBlkStatusBar.Text == string.Empty)
                        {
                            txtBlkStatusBar.Text = "Note: " + moreText;
                        }
                        else
                        {
                            txtBlkStatusBar.Text += moreText;
                        }
                    }
                }             

                // If it's an empty string, hide the statusbar
                if (txtBlkStatusBar.Text == string.Empty)
                {
                    statusBar.Visibility = Visibility.Hidden;
                }

                // Shows the stored file path and sets the tooltip at once, without waiting for a
                // mouse event.
                txtboxUnitRateInputFile.Text = unitRateUtility.strUnitRateExcelInputFile;
                this.txtboxUnitRateInputFile_IsMouseDirectlyOverChanged(this.txtboxUnitRateInputFile, new DependencyPropertyChangedEventArgs());

                // No action has been applied yet, so the first choice of any action button enables
                // Apply.
                m_rbLastAction = null;
            }
        }
        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// Runs the selected action. The utility may set CancelWindowClosing to keep the window
        /// open; that flag also decides whether Apply stays enabled.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Set the default
            this.unitRateUtility.CancelWindowClosing = false;

            if (this.radioButtonCreate.IsChecked == true)
            {
                // Create is checked before the other actions, so only one action runs per Apply.
                this.unitRateUtility.CreateNewUnitRateInputFile(this.txtboxUnitRateInputFile, null);
                m_rbLastAction = this.radioButtonCreate;
            }
            else if (this.radioButtonUpdate.IsChecked == true)
            {
                this.unitRateUtility.UpdateUnitRateInputFile(this.txtboxUnitRateInputFile, false);
                m_rbLastAction = this.radioButtonUpdate;
            }
            else if (this.radioButtonUpdateIncludesSystemRates.IsChecked == true)
            {
                this.unitRateUtility.UpdateUnitRateInputFile(this.txtboxUnitRateInputFile, true);
                m_rbLastAction = this.radioButtonUpdateIncludesSystemRates;
            }
            else if (this.radioButtonAdd.IsChecked == true)
            {
                this.unitRateUtility.AddUnitRateInputFileToProject(this.txtboxUnitRateInputFile);
                m_rbLastAction = this.radioButtonAdd;
            }
            else if (this.radioButtonRemove.IsChecked == true)
            {
                this.unitRateUtility.RemoveUnitRateInputFileFromProject();
                m_rbLastAction = this.radioButtonRemove;
            }

            // Check to see if we've successfully added the
            // unit rate file, in that case, we need
            // to update the environment so that
            // if we reopen the default dialog box, it
            // keeps with the loaded file
            if (this.radioButtonRemove.IsChecked == false)
            {
                // The text box can hold an invalid path, which makes FileInfo throw. In that case
                // the stored path is left unchanged.
                try
                {
                    FileInfo iFileInfo = new FileInfo(this.txtboxUnitRateInputFile.Text);

                    // If we have a file, set the
                    // EE env var with that filename...
                    if (iFileInfo.Exists && !this.unitRateUtility.CancelWindowClosing)
                    {
                        // The path is stored only when the file exists and the action did not ask
                        // to keep the window open.
                        this.unitRateUtility.strUnitRateExcelInputFile = this.txtboxUnitRateInputFile.Text;
                    }
                }
                catch
                {
                    // Do nothing
                }
            }

            // Disable apply button only
            // If the "user" does not request to cancel the window closing...
            if (this.unitRateUtility.CancelWindowClosing)
            {
                // Apply stays enabled so the user can retry after a cancelled or incomplete
                // action.
                this.btnApply.IsEnabled = true;
            }
            else
            {
                this.btnApply.IsEnabled = false;
            }

        }

        /// <summary>
        /// Create uses a save dialog so a new file can be named; every other action needs an
        /// existing workbook.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string strDefaultDirectory = string.Empty;
            string strDefaultFilename = string.Empty;

            System.Windows.Forms.FileDialog iWinFileDialog;
            if (this.radioButtonCreate.IsChecked == true)
            {
                // Get the object
                iWinFileDialog = new System.Windows.Forms.SaveFileDialog();
            }
            else
            {
                iWinFileDialog = new System.Windows.Forms.OpenFileDialog();
            }

            iWinFileDialog.Title = "Unit Rate File";
            iWinFileDialog.Filter = "Microsoft Excel Workbook(*.xlsx)|*.xlsx";

            // Starts in the folder of the current path when it has one and that folder exists.
            // Otherwise the exceptions fall through to the catch block, which uses the Documents
            // folder.
            try
            {
                FileInfo iFileInfo = new FileInfo(this.txtboxUnitRateInputFile.Text);
                // The file name is still set when the folder falls back, because it is assigned
                // before any throw.
                strDefaultFilename = iFileInfo.Name;

                // If we match up on a naming pattern..
                if (this.txtboxUnitRateInputFile.Text.Contains(@"\"))
                {
                    DirectoryInfo iDirInfo = iFileInfo.Directory;

                    // Check to see if the directory is valid
                    if (iDirInfo.Exists)
                    {
                        strDefaultDirectory = iDirInfo.FullName;
                    }
                    else
                    {
                        throw new DirectoryNotFoundException();
                    }
                }
                else
                {
                    throw new DirectoryNotFoundException();
                }
            }
            catch
            {
                strDefaultDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            // Now set the intial dir and the initial filename
            iWinFileDialog.InitialDirectory = strDefaultDirectory;
            iWinFileDialog.FileName = strDefaultFilename;


            System.Windows.Forms.DialogResult dlgResult =
                iWinFileDialog.ShowDialog();

            // Set the text box with the selected filename
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                this.txtboxUnitRateInputFile.Text = iWinFileDialog.FileName;
                // The handler is called directly so the tooltip matches the new path.
                this.txtboxUnitRateInputFile_IsMouseDirectlyOverChanged(this.txtboxUnitRateInputFile, new DependencyPropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// Apply is enabled only when the basis actually changes; choosing the current basis again
        /// does nothing.
        /// </summary>
        private void radioButtonProjectLevel_Checked(object sender, RoutedEventArgs e)
        {
            if (this.unitRateUtility.UnitRateEstimateBasis != UnitRateUtility.EstimateBasis.Project)
            {
                // Update our EE env var...
                this.unitRateUtility.UnitRateEstimateBasis = UnitRateUtility.EstimateBasis.Project;

                // Enable the apply button
                this.btnApply.IsEnabled = true;
            }
        }
        private void radioButtonContractorLevel_Checked(object sender, RoutedEventArgs e)
        {
            if (this.unitRateUtility.UnitRateEstimateBasis != UnitRateUtility.EstimateBasis.Contractor)
            {
                // Update our EE env var...
                this.unitRateUtility.UnitRateEstimateBasis = UnitRateUtility.EstimateBasis.Contractor;

                // Enable the apply button
                this.btnApply.IsEnabled = true;
            }
        }

        /// <summary>
        /// Help is shut down and the thread culture restored whenever the window closes, including
        /// the early Close calls in the constructor.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_help != null)
            {
                _help.CloseHTMLHelp();
            }
            // Reset
            Thread.CurrentThread.CurrentCulture = m_OldCultureInfo;
        }

        private void txtboxUnitRateInputFile_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.txtboxUnitRateInputFile_IsMouseDirectlyOverChanged(sender, new DependencyPropertyChangedEventArgs());
        }
        /// <summary>
        /// The tooltip content always follows the text, but the tooltip is only visible when the
        /// measured text is wider than the box.
        /// </summary>
        private void txtboxUnitRateInputFile_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox iTextBox = (TextBox)sender;
            ToolTip iToolTip = (ToolTip)iTextBox.ToolTip;

            // Regardless, we need to update the tool tip
            iToolTip.Content = iTextBox.Text;

            // Now, we need to compare if we have text overflow...
            // Get the typeface...
            Typeface typeface = new Typeface(
                iTextBox.FontFamily,
                iTextBox.FontStyle,
                iTextBox.FontWeight,
                iTextBox.FontStretch);


            // Create the formatted text object we will use
            // so we can test for text overflow with the 'could be' bounding box
            FormattedText formattedText = new FormattedText(
               iTextBox.Text,
               System.Globalization.CultureInfo.CurrentCulture,
               FlowDirection.LeftToRight,
               typeface,
               iTextBox.FontSize,
               Brushes.Black);

            // If the formatted text is gt the textbox, show the tool tip
            // if not then collapse it....
            if (formattedText.Width > iTextBox.ActualWidth)
            {
                iToolTip.Visibility = Visibility.Visible;
            }
            else
            {
                iToolTip.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// If Apply is enabled, its click is raised first so OK applies any pending change. If that
        /// action sets CancelWindowClosing, the window stays open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            // Check the button state of the apply...
            // if the apply button is enabled, fire the locally capture event...
            if (this.btnApply.IsEnabled)
            {
                // The problem with the implicit button process is
                // it nether calls the button, or the event....
                // means it can't be captured as we would have wanted...
                this.btnApply.RaiseEvent(
                    new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }

            // Does the user want to cancel the window closing..
            if (!this.unitRateUtility.CancelWindowClosing)
            {
                // Close the utility
                this.Close();
            }
        }

        /// <summary>
        /// Callback for main window button - help
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // A null ExecutedRoutedEventArgs is passed because HelpExecuted never reads it.
            HelpExecuted(sender, null);
        }

        /// <summary>
        /// Callback for F1 help
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The first call only starts help with the base file; a topic is displayed on the
            // second and later calls.
            if (_help == null)
            {
                try
                {
                    _help = new EEHelp();
                    if (_help != null)
                        _help.InitHTMLHelp(m_strHelpFileBase);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                try
                {
                    string strHelpTopic = string.Format(@"file:///{0}#cshid={1}", m_strHelpFile, HELP_ID);
                    _help.DisplayHTMLHelp(strHelpTopic);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        // Used when radio buttons for create/add processes are selected.
        private void radioButtonAction_Click(object sender, RoutedEventArgs e)
        {
            // Apply is enabled only when the chosen action differs from the last one applied.
            if (m_rbLastAction != sender)
            {
                this.btnApply.IsEnabled = true;
            }
        }
        #endregion Event Handlers
    }
}
