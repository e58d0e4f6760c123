using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FlexCel.Core;
using FlexCel.Report;
using FlexCel.XlsAdapter;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text;
using System.Runtime.InteropServices;

namespace DetailedEstimatingApp
{
    /// <summary>
    /// Provides common methods used in the Unit Rate Information Window
    /// </summary>
    class UnitRateUtility
    {
        #region Private Member Variables

        /// <summary>
        /// Rows are indexed by account enum value minus Piping's, for seven accounts. Column 0 counts
        /// changed or added items and column 1 counts deleted or updated items.
        /// </summary>
        private int[,] m_arUpdateStats = new int[7, 2];

        private string m_strEEVersion;
        private string m_strProject;
        private string m_strScenario;
        private string m_strCountryBase;
        private string m_strUnitsOfMeasure;
        private string m_strCurrencySymbol;
        private string m_strPipeDiameterSpecialUnits;
        private string m_strDriverPowerSpecialUnits;
        private string m_strWireSizeSpecialUnits;
        private string m_strWeightUnits;
        private string m_strProjectCacheDirectory;
        private string m_strSystemCacheDirectory;
        private string m_strHelpDirectory;
        private string m_strMessageBoxCaption;

        //independent of the year
        private const string m_strCopyrightYear = "2001-2020";

        private const string m_strRawReportTextFile = "UCEREP.U000";
        private const string m_strUnitRateBinaryFile = "UCE.DAT";
        private const string m_strTempFile = "URIF_LOC.TMP";
        private const string m_strUnitRateExcelReportFile = "Unit Rates Report.xlsx";
        private const string m_strCachedUnitRateInputFile = "Unit Rates Input.xlsx";

        //Skip 3 rows for headers and 1 row for Action = AUTO in line items tables.
        private const int DATA_ROW_START = 7;
        // No of columns in the Line items table of URIF V1
        private const int DATA_COL_END = 15;

        private int m_URIFTRevID; //Unit Rate File Template Revision ID
        private int m_UserSpecifiedURIFRevID; //Revision ID of Unit Rate File specified by User
        private EstimateBasis m_UnitRateEstimateBasis;
        private string m_strUnitRateExcelInputFile;

        private object m_App;
        private DataSet m_RawReportDataSet;
        private UnitRateError m_Err;
        private Window m_winMain;
        private ProgressBarManager m_pbManager;

        #endregion

        #region Public Members

        public enum EstimateBasis { Project, Contractor };

        //For passing around the currently loaded input file
        public string strUnitRateExcelInputFile
        {
            get
            {
                // The path is read back from the cache temp file on first use, so it can survive a
                // new instance for the same project cache. An empty result means the stored path
                // is missing or no longer exists.
                if (m_strUnitRateExcelInputFile == string.Empty)
                {
                    //read the temporary file, which stores the path of the most recently loaded input file
                    m_strUnitRateExcelInputFile = ReadTempFile();
                }
                return m_strUnitRateExcelInputFile;
            }
            set
            {
                m_strUnitRateExcelInputFile = value;

                //write the path of the user inputed file to a temporary file 
                WriteTempFile(m_strUnitRateExcelInputFile);
            }
        }

        public EstimateBasis UnitRateEstimateBasis
        {
            get { return m_UnitRateEstimateBasis; }
            set { m_UnitRateEstimateBasis = value; }
        }

        public bool RawReportFileExists { get; set; }
        public bool RawReportFileHasAdjustedItems { get; set; }
        public bool UnitRateBinaryFileExists { get; set; }
        public bool UserIndexingApplied { get; set; }
        public bool CancelWindowClosing { get; set; }

        public RawReportFile.COA_Type ProjectCOAType { get; set; }
        public RawReportFile.Evaluation_Mode_Basis ProjectEvalMode { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// A constructor to instantiate this class from 
        /// the Unit Rate dialog window
        /// </summary>
        /// <param name="args">Arguments passed to this class from the Unit Rate dialog window, mostly they are aguments passed in from EE.EXE</param>
        /// <param name="winMain">The Unit Rate dialog window </param>
        /// <param name="progressBar">The progress bar from the Unit Rate dialog window </param>
        /// <param name="btnApply">The Apply button from the Unit Rate dialog window, disabled when reading/writing unit rate files</param>
        public UnitRateUtility(string[] args, Window winMain, ProgressBar progressBar, Button btnApply)
        {
            m_strEEVersion = args[1];
            m_strProject = args[2];
            m_strScenario = args[3];
            m_strUnitsOfMeasure = args[4];
            m_strCountryBase = args[5];
            m_strCurrencySymbol = args[6];
            m_strPipeDiameterSpecialUnits = args[7];
            m_strDriverPowerSpecialUnits = args[8];
            m_strWireSizeSpecialUnits = args[9];
            m_strProjectCacheDirectory = args[10];
            m_strSystemCacheDirectory = args[11];
            m_strHelpDirectory = args[12];

            //if the arguments are "A" or "M", they are not special units and the args need to be converted to the names of the special units 
            if (m_strWireSizeSpecialUnits == "A")  { m_strWireSizeSpecialUnits = "AWG"; }
            if (m_strWireSizeSpecialUnits == "M") {  m_strWireSizeSpecialUnits = "MM2"; }

            // Only "I-P" gives pounds. Every other units value gives kilograms, and this choice
            // feeds the cost-per-weight symbols in the reports.
            m_strWeightUnits = (m_strUnitsOfMeasure == "I-P") ? "LBS" : "KG";

            //for when concatentaing paths
            if (!m_strProjectCacheDirectory.EndsWith("\\")) { m_strProjectCacheDirectory = m_strProjectCacheDirectory + "\\";}
            if (!m_strSystemCacheDirectory.EndsWith("\\")) { m_strSystemCacheDirectory = m_strSystemCacheDirectory + "\\"; }

            m_strUnitRateExcelInputFile = string.Empty;
            m_UnitRateEstimateBasis = EstimateBasis.Project; //initialize as project by default            
            m_strMessageBoxCaption = "Detailed Unit Rate Estimating";
            m_Err = new UnitRateError();
            m_winMain = winMain;
            m_pbManager = ProgressBarManager.GetInstance(progressBar, btnApply);
            UnitRateBinaryFileExists = UnitRateBinaryFile.Exists(m_strProjectCacheDirectory + m_strUnitRateBinaryFile);
            RawReportFileExists = RawReportFile.Exists(m_strProjectCacheDirectory + m_strRawReportTextFile);
            RawReportFileHasAdjustedItems = RawReportFile.HasAdjustedItems(m_strProjectCacheDirectory + m_strRawReportTextFile);
            ProjectCOAType = RawReportFile.GetCOAType(m_strProjectCacheDirectory + m_strRawReportTextFile);
            UserIndexingApplied = RawReportFile.UserIndexingStatus(m_strProjectCacheDirectory + m_strRawReportTextFile);
            ProjectEvalMode = RawReportFile.GetEvaluationModeBasis(m_strProjectCacheDirectory + m_strRawReportTextFile);

            //Get the Unit Rate File template revision ID to update URIF when it uses old format without a need to reload it.
            Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("DetailedEstimatingApp.UnitRateInputFileTemplate.xlsx");
            // The embedded template's revision is the one every user file is compared against,
            // both to decide when an upgrade is needed and to set the highest revision accepted.
            m_URIFTRevID = GetURIFRevisionIDStream(st);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets Unit Rate File Revision ID from the specified file.
        /// </summary>
        public int GetURIFRevisionID(string strWorkbookFileName)
        {
            FileInfo Fi = new FileInfo(strWorkbookFileName);
            if (!Fi.Exists)
            {
                // -1 separates a missing file from revision 0 and from the -2 read failure.
                return -1;
            }
            try
            {
                XlsFile xlsInputWorkbook = new XlsFile(false);
                int nXF = 0;
                xlsInputWorkbook.Open(strWorkbookFileName);
                int nSheetIndex = xlsInputWorkbook.GetSheetIndex("Revision_History", false);
                // GetSheetIndex returns 0 or less when the sheet is absent.
                if (nSheetIndex > 0)
                {
                    return Convert.ToInt32(xlsInputWorkbook.GetCellValue(nSheetIndex, 2, 2, ref nXF));
                }
                else
                {
                    // Files older than revision 1 have no Revision_History sheet, so their absence
                    // is reported as revision 0. The callers then treat -1 as missing file and -2
                    // as unreadable.
                    return 0; //Unit Rate File prior to revision ID 1 didn't have "Revision_History" to specify 0 implicitly 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return -2;
            }
        }

        /// <summary>
        /// Gets Unit Rate File Revision ID from the specified file.
        /// </summary>
        public int GetURIFRevisionIDStream(Stream WorkbookFileStream)
        {
            try
            {
                XlsFile xlsInputWorkbook = new XlsFile(false);
                int nXF = 0;
                xlsInputWorkbook.Open(WorkbookFileStream);
                int nSheetIndex = xlsInputWorkbook.GetSheetIndex("Revision_History", false);
                if (nSheetIndex > 0)
                {
                    return Convert.ToInt32(xlsInputWorkbook.GetCellValue(nSheetIndex, 2, 2, ref nXF));
                }
                else
                {
                    return 0; //Unit Rate File prior to revision ID 1 didn't have "Revision_History" to specify 0 implicitly 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return -2;
            }
        }


        /// <summary>
        /// Reads the temp file to determine the most recently read user inputed file.
        /// </summary>
        private string ReadTempFile()
        {
            string strPath = string.Empty;
            FileInfo fileInfo = new FileInfo(m_strProjectCacheDirectory + m_strTempFile);

            if (fileInfo.Exists)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(m_strProjectCacheDirectory + m_strTempFile))
                    {
                        strPath = sr.ReadLine();
                        // A stored path whose file has since been removed comes back as empty
                        // rather than as a stale path.
                        fileInfo = new FileInfo(strPath);
                        if (!fileInfo.Exists)
                            strPath = string.Empty;
                    }
                }
                catch { }//temp might be corrupt?
            }

            return strPath;
        }

        /// <summary>
        /// Writes the most recent loaded user inputed file to the Temp file.
        /// </summary>
        private void WriteTempFile(string strFilePath)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(m_strProjectCacheDirectory + m_strTempFile, false))
                {
                    sw.WriteLine(strFilePath);
                }
            }
            catch { }
        }

        /// <summary>
        /// creates the Unit Rate Report Excel file based on the Unit Rate Report relational dataset
        /// </summary>
        public void DisplayUnitRateReport()
        {
            string strCOANote;

            // if we have already populated the dataset, reuse the source rather than have to reread the file...
            if (m_RawReportDataSet == null)
            {
                try
                {
                    m_pbManager.Reset(); m_pbManager.SetValue(0);
                    m_RawReportDataSet = RawReportFile.GetData(m_strProjectCacheDirectory + m_strRawReportTextFile);
                    m_pbManager.SetValue(25);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    m_pbManager.Reset(); return;
                }
            }

            // besides the data, we also rely on some of the text outputs from the RawReport file to populate certain cells in the report
            DataTable dtSummaryData = m_RawReportDataSet.Tables["Summary"];
            m_pbManager.SetValue(50);

            try
            {
                using (FlexCelReport fc = new FlexCelReport(true))
                {
                    // if using the reporting COA, add a note accordingly.
                    if (ProjectCOAType == RawReportFile.COA_Type.Reporting)
                    {
                        strCOANote = "This report uses a reporting COA and can be used for reporting purposes only.";
                    }
                    else
                    {
                        strCOANote = "This report is based on indexing COA and can form the basis for creating a unit rate file.";
                    }

                    // if the user has manually adjusted items, add a second note to indicate system rates reflect the indexing factors...
                    if (UserIndexingApplied)
                    {
                        strCOANote += "  System Unit Rates will reflect User Indexing. Remove Indexing to obtain base System Unit Rates.";
                    }

                    fc.AddTable("Summary", dtSummaryData);
                    fc.SetValue("EE Version", m_strEEVersion);
                    fc.SetValue("Copyright Year", m_strCopyrightYear);
                    fc.SetValue("Project Name", m_strProject);
                    fc.SetValue("Scenario Name", m_strScenario);
                    fc.SetValue("Unit Rate Estimate Basis", m_UnitRateEstimateBasis.ToString() + " Level");
                    fc.SetValue("COA Note", strCOANote);
                    fc.SetValue("Country Base", m_strCountryBase);
                    fc.SetValue("Units of Measure", m_strUnitsOfMeasure);
                    fc.SetValue("Currency Symbol", m_strCurrencySymbol);
                    fc.SetValue("Pipe Diameter Special Units", m_strPipeDiameterSpecialUnits);
                    fc.SetValue("Driver Power Special Units", m_strDriverPowerSpecialUnits);
                    fc.SetValue("Wire Size Special Units", m_strWireSizeSpecialUnits);
                    fc.SetValue("Cost Per Unit Weight Symbol", m_strCurrencySymbol + "/" + m_strWeightUnits);
                    fc.SetValue("Unit Weight Per UOM Symbol", m_strWeightUnits + "/UOM");

                    m_pbManager.SetValue(75);

                    // write the fully populated report to the user cache directory
                    using (Stream UREStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DetailedEstimatingApp.UnitRateReportTemplate.xlsx"))
                    using (FileStream FS = new FileStream(m_strProjectCacheDirectory + m_strUnitRateExcelReportFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fc.Run(UREStream, FS);
                    }
                }
                m_pbManager.SetValue(100);
                System.Diagnostics.Process.Start(m_strProjectCacheDirectory + m_strUnitRateExcelReportFile);
                m_pbManager.Reset();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                m_pbManager.Reset(); return;
            }
        }

        /// <summary>
        /// Creates the Unit Rate Input File based on the UnitRateInputFile Excel template
        /// </summary>
        /// <param name="tb_FileLocation">The textbox with the location for where to save the file</param>
        /// <param name="ExistingData">An optional dataset, containing the data from an existing Unit Rate File.</param>
        /// <returns></returns>
        public bool CreateNewUnitRateInputFile(TextBox tb_FileLocation, UnitRateData ExistingData = null)
        {
            // first ensure that the specified file name is valid...
            if (!CheckFile(tb_FileLocation))
            {
                return false;
            }

            // warn the user when overwriting an existing unit rate file...
            if (new FileInfo(tb_FileLocation.Text).Exists)
            {
                string strOverWriteMessage = "'" + tb_FileLocation.Text + "' already exists. \nClick 'OK' to replace the file.";

                // for when this was call from the update method
                if (ExistingData != null)
                {
                    strOverWriteMessage = "'" + tb_FileLocation.Text + "' will be updated to the new format. \nClick 'OK' to replace the file.";
                }
                if (System.Windows.Forms.MessageBox.Show(strOverWriteMessage,
                                                         "Unit Rate File", 
                                                         System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                         System.Windows.Forms.MessageBoxIcon.Warning,
                                                         System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Cancel)
                {
                    CancelWindowClosing = true;
                    return false;
                }
            }

            m_pbManager.Reset(); m_pbManager.SetValue(0);

            // first populate the report dataset, if it wasn't passed in, but has yet to be loaded...
            DataSet ds;
            if (ExistingData != null)
            {
                ds = ExistingData.GetDataSet();
            }
            else
            {
                if (m_RawReportDataSet == null)
                {
                    try
                    {
                        m_RawReportDataSet = RawReportFile.GetData(m_strProjectCacheDirectory + m_strRawReportTextFile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                        m_pbManager.Reset(); 
                        return false;
                    }
                }
                ds = m_RawReportDataSet;
            }
            m_pbManager.SetValue(25);

            // create dataviews for each DataTable
            List<DataView> dataViewList = new List<DataView>();

            DataView dv_Piping = new DataView(ds.Tables["Piping"]); dataViewList.Add(dv_Piping);
            DataView dv_Civil = new DataView(ds.Tables["Civil"]); dataViewList.Add(dv_Civil);
            DataView dv_Steel = new DataView(ds.Tables["Steel"]); dataViewList.Add(dv_Steel);
            DataView dv_Instrumentation = new DataView(ds.Tables["Instrumentation"]); dataViewList.Add(dv_Instrumentation);
            DataView dv_Electrical = new DataView(ds.Tables["Electrical"]); dataViewList.Add(dv_Electrical);
            DataView dv_Insulation = new DataView(ds.Tables["Insulation"]); dataViewList.Add(dv_Insulation);
            DataView dv_Paint = new DataView(ds.Tables["Paint"]); dataViewList.Add(dv_Paint);

            // for a project level unit rates file filter the dataset to just lump sum
            if (ExistingData == null && m_UnitRateEstimateBasis == EstimateBasis.Project)
            {
                foreach (DataView dv in dataViewList)
                {
                    // Project-level files keep only the all-contractor lump-sum rows, with
                    // contractor number 0.
                    dv.RowFilter = "([Contractor Name] = 'ALL') AND ([Contractor Number] = 0)";
                    dv.RowStateFilter = DataViewRowState.CurrentRows;
                }
            }

            m_pbManager.SetValue(50);

            // create the unit rate input file
            try
            {
                using (FlexCelReport fc = new FlexCelReport(true))
                {
                    string strIndexingNote;
                    if (UserIndexingApplied)
                    {
                        strIndexingNote = "Note: System Unit Rates will reflect User Indexing. Remove Indexing to obtain base System Unit Rates.";
                    }
                    else
                    {
                        strIndexingNote = string.Empty;
                    }

                    fc.AddTable("Piping", dv_Piping);
                    fc.AddTable("Civil", dv_Civil);
                    fc.AddTable("Steel", dv_Steel);
                    fc.AddTable("Instrumentation", dv_Instrumentation);
                    fc.AddTable("Electrical", dv_Electrical);
                    fc.AddTable("Insulation", dv_Insulation);
                    fc.AddTable("Paint", dv_Paint);

                    fc.SetValue("EE Version", m_strEEVersion);
                    fc.SetValue("Copyright Year", m_strCopyrightYear);
                    fc.SetValue("Project Name", m_strProject);
                    fc.SetValue("Scenario Name", m_strScenario);
                    fc.SetValue("Unit Rate Estimate Basis", m_UnitRateEstimateBasis.ToString() + " Level");
                    fc.SetValue("Indexing Note", strIndexingNote);
                    fc.SetValue("Country Base", m_strCountryBase);
                    fc.SetValue("Units of Measure", m_strUnitsOfMeasure);
                    fc.SetValue("Currency Symbol", m_strCurrencySymbol);
                    fc.SetValue("Pipe Diameter Special Units", m_strPipeDiameterSpecialUnits);
                    fc.SetValue("Driver Power Special Units", m_strDriverPowerSpecialUnits);
                    fc.SetValue("Wire Size Special Units", m_strWireSizeSpecialUnits);
                    fc.SetValue("Cost Per Unit Weight Symbol", m_strCurrencySymbol + "/" + m_strWeightUnits);
                    fc.SetValue("Unit Weight Per UOM Symbol", m_strWeightUnits + "/UOM");
                    
                    m_pbManager.SetValue(75);
                                        
                    //This sets the new user input file to Unit Rate Input File Template.
                    using (Stream URIFStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DetailedEstimatingApp.UnitRateInputFileTemplate.xlsx"))
                    //Save as the specified unit rate file name
                    using (FileStream FS = new FileStream(m_strUnitRateExcelInputFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fc.Run(URIFStream, FS);
                    }
                }

                XlsFile xlsInputWorkbook = new XlsFile(true);
                //Check protect worksheet for sheet (Line item) 1 only.
                xlsInputWorkbook.Open(m_strUnitRateExcelInputFile);
                // Only sheet 1 is protected. The password protects contents, objects and
                // scenarios.
                xlsInputWorkbook.ActiveSheet = 1;
                TSheetProtectionOptions sheetOptions = new TSheetProtectionOptions(false);
                sheetOptions.Contents = true;
                sheetOptions.Objects = true;
                sheetOptions.Scenarios = true;
                xlsInputWorkbook.Protection.SetSheetProtection("<sheet-protection-password>", sheetOptions);

                xlsInputWorkbook.ActiveSheet = 2; //Select summary sheet workbook on open, leave sheet 1 protected.
                xlsInputWorkbook.Save(m_strUnitRateExcelInputFile);
                m_pbManager.SetValue(100);

                // open the file.
                if (ExistingData == null)
                {
                    System.Diagnostics.Process.Start(m_strUnitRateExcelInputFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                m_pbManager.Reset();
                return false;
            }
            
            m_pbManager.Reset();
            return true;
        }

        /// <summary>
        /// Creates an Excel workbook with the details of any, or all error or warnings. If the Errors and Warning workbook already exists, it will be replaced.
        /// </summary>
        /// <param name="strWorkbookFileName">nName of the workbook to be updated on the specified worksheet</param>
        /// <returns>an int, describing the status of the update.
        /// 0 = No status messages logged for either the original or the new unit rate file.
        /// 1 = Completed successfully
        /// 2 = Unable to Save due to file lock.
        /// </returns>
        public int CreateErrorReport(string strWorkbookFileName)
        {
            XlsFile xlsInputWorkbook = new XlsFile(true);
            xlsInputWorkbook.Open(strWorkbookFileName);

            int nSheetIndex = xlsInputWorkbook.GetSheetIndex("Errors and Warnings", false);
            // delete the existing Errors and Warnings sheet
            if (nSheetIndex > 0)
            {
                xlsInputWorkbook.ActiveSheet = nSheetIndex;
                // DeleteSheet removes the given number of sheets starting at the active sheet, so
                // this deletes only the old error sheet.
                xlsInputWorkbook.DeleteSheet(1);
                
                try
                {
                    xlsInputWorkbook.ActiveSheet = 2;
                    xlsInputWorkbook.Save(strWorkbookFileName);
                }
                catch (Exception ex)
                {
                    CancelWindowClosing = true;
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return 2;
                }
                
            }

            // return 0, if we don't have any errors to report...
            if (m_Err.IsEmpty())
            {
                return 0;
            }

            // create the error and warning report...
            DataSet ds = m_Err.GetReportData();

            using (FlexCelReport fc = new FlexCelReport(true))
            {
                fc.AddTable(ds);

                fc.SetValue("EE Version", m_strEEVersion);
                fc.SetValue("Copyright Year", m_strCopyrightYear);
                fc.SetValue("Project Name", m_strProject);
                fc.SetValue("Scenario Name", m_strScenario);
                fc.SetValue("Unit Rate Estimate Basis", m_UnitRateEstimateBasis.ToString() + " Level");
                fc.SetValue("Country Base", m_strCountryBase);
                fc.SetValue("Units of Measure", m_strUnitsOfMeasure);
                fc.SetValue("Currency Symbol", m_strCurrencySymbol);
                fc.SetValue("Pipe Diameter Special Units", m_strPipeDiameterSpecialUnits);
                fc.SetValue("Driver Power Special Units", m_strDriverPowerSpecialUnits);
                fc.SetValue("Wire Size Special Units", m_strWireSizeSpecialUnits);

                // stream the error report template, create an excel file for it...
                Stream URF_ErrorReportStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DetailedEstimatingApp.UnitRateErrorReportTemplate.xlsx");
                XlsFile o_XlsReport_ErrorWorkbook = new XlsFile(true);
                o_XlsReport_ErrorWorkbook.Open(URF_ErrorReportStream);
                fc.Run(o_XlsReport_ErrorWorkbook);

                // finally insert the error report as the first worksheet in the input file
                xlsInputWorkbook.InsertAndCopySheets(1, 1, 1, o_XlsReport_ErrorWorkbook);
                xlsInputWorkbook.ActiveSheet = 1;
                xlsInputWorkbook.SheetName = "Errors and Warnings";

                try
                {
                    xlsInputWorkbook.Save(strWorkbookFileName);
                }
                catch (Exception ex)
                {
                    CancelWindowClosing = true;
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return 2;
                }
                
            }
            return 1;
        }

        /// <summary>
        /// Adds the specified unit rate input file, named in the specified textbox, to the project directory
        /// </summary>
        /// <param name="tb_FileLocation">The textbox which contains the name and location of the unit rate input file to add to the project directory.</param>
        public void AddUnitRateInputFileToProject(TextBox tb_FileLocation)
        {
            // first ensure that the file to be copied is a valid source...
            if (!CheckFile(tb_FileLocation, true))
            {
                return;
            }

            m_pbManager.Reset(); m_pbManager.SetValue(0);

            FileInfo fileInfo = new FileInfo(tb_FileLocation.Text);

            // overwrite the earlier version, if we happen to already have one...
            try
            {
                fileInfo.CopyTo(m_strProjectCacheDirectory + m_strCachedUnitRateInputFile, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                m_pbManager.Reset(); 
                return;
            }

            bool UnitRateBinaryFileIsUpdated = false;
            bool blnLumpSumOnly = false;
            if (m_UnitRateEstimateBasis == EstimateBasis.Project)
                blnLumpSumOnly = true;

            UnitRateData InputFileData = new UnitRateData();
            UnitRateData OverrideFileData = new UnitRateData();
            m_UserSpecifiedURIFRevID = GetURIFRevisionID(tb_FileLocation.Text);
            if (m_UserSpecifiedURIFRevID != m_URIFTRevID )
            {
                MessageBox.Show("Old Unit Rate File. Please use \"Append to existing\" to update to new format.", m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                //delete existing unit rate file for UCE.dat calculation.
                fileInfo = new FileInfo(m_strProjectCacheDirectory + m_strCachedUnitRateInputFile);
                fileInfo.Delete();
                CancelWindowClosing = true;
                return;
            }
            ReadUnitRateInputFile(m_strProjectCacheDirectory + m_strCachedUnitRateInputFile, InputFileData, m_UserSpecifiedURIFRevID);

            m_pbManager.SetValue(25);

            DataTable dt = InputFileData.GetDataSet().Tables["Summary"];

            // reset the update stats for a ne update pass...
            for (int i = 0; i < 7; i++)
            {
                m_arUpdateStats[i, 0] = 0;
                m_arUpdateStats[i, 1] = 0;
            }

            // copy the data...
            double nRowIndex = 0.0;
            double nRowCount = dt.Rows.Count;
            foreach (DataRow dr in dt.Rows)
            {
                nRowIndex += 1.0;
                m_pbManager.SetValue((nRowIndex / nRowCount) * 100);

                // don't load when just loading lump sum items and this isn't one of them...
                if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                {
                    continue;
                }

                bool blnIsEmptyEntry = true;
                bool blnErrorDetected = false;
                int nAccountType; int nOverrideStatType;

                string strItemAction = (string)dr["Action"];

                object[] items = dr.ItemArray;
                // The account name string is replaced by its enum value in the copied item array.
                // The cast of that value gives the stats index.
                string strAccountType = items[3].ToString(); items[3] = System.Enum.Parse(typeof(UnitRateData.Account), strAccountType, true);
                nAccountType = (int)items[3];

                // a lot of the acceptance logic is determined by whether or not the unit rate entries have been filled in,
                // and which 'Action' has been selected.
                if (string.IsNullOrWhiteSpace((string)dr["New Item Description"]) &&
                    string.IsNullOrWhiteSpace((string)dr["New Material Symbol"]) &&
                    string.IsNullOrWhiteSpace((string)dr["New Unit Material Cost"]) &&
                    string.IsNullOrWhiteSpace((string)dr["New Unit Man Hours"]))
                {
                    blnIsEmptyEntry = true;
                }
                else
                {
                    blnIsEmptyEntry = false;
                }
                if (nAccountType == (int)UnitRateData.Account.Piping)
                {
                    // For piping, a cost by weight also counts as an entry.
                    if (!string.IsNullOrWhiteSpace((string)dr["New Unit Weight Cost"])) { blnIsEmptyEntry = false; }
                }

                blnErrorDetected = false;

                if (strItemAction == "CHANGE")
                {
                    nOverrideStatType = 0;
                    // we need at least one new entry when loading a changed item...
                    if (blnIsEmptyEntry)
                    {
                        m_Err.AddWarning(strAccountType, (int)dr["Row Number"], "No unit rate values have been specified, but the action has been specified as \"CHANGE\"");
                        continue;
                    }

                    if (nAccountType == (int)UnitRateData.Account.Piping)
                    {
                        // we need at most one new unit cost entry, since the user can only specify the cost in one way...
                        if (!string.IsNullOrWhiteSpace((string)dr["New Unit Material Cost"]) && !string.IsNullOrWhiteSpace((string)dr["New Unit Weight Cost"]))
                        {
                            blnErrorDetected = true;
                            m_Err.AddError(strAccountType, (int)dr["Row Number"], "Enter either the User Unit Material Cost by UOM Basis or by Weight Basis. Entering both values is not allowed.");
                        }
                        // we cannot have a weight cost when the weight is specified as 0.  Will allow a material cost by UOM
                        // to be entered while leaving the weight as 0.
                        else if (!string.IsNullOrWhiteSpace((string)dr["New Unit Weight Cost"]) && (double)dr["Unit Weight"] == 0)
                        {
                            blnErrorDetected = true;
                            m_Err.AddError(strAccountType, (int)dr["Row Number"], "The User Unit Material Cost by Weight Basis may not be entered if the Unit Weight value is 0.");
                        }
                    }
                }
                else if (strItemAction == "DELETE")
                {
                    nOverrideStatType = 1;
                }
                else
                {
                    // Action = 'IGNORE'... 
                    // if we have new entries, warn the user that the action has ignored...
                    if (!blnIsEmptyEntry)
                    {
                        m_Err.AddWarning(strAccountType, (int)dr["Row Number"], "A unit rate value has been specified, but will be ignored since the action has been specified as \"IGNORE\"");
                    }
                    // IGNORE rows never reach the override data, whether or not values were
                    // entered.
                    continue;
                }

                // only add the line item to the cache if we don't have an error...
                if (!blnErrorDetected)
                {
                    OverrideFileData.AddRow(items);
                    UnitRateBinaryFileIsUpdated = true;
                    // The first index is the account enum value minus Piping's (2), so the seven
                    // rows of m_arUpdateStats assume account values run from 2 to 8. Column 0 counts
                    // CHANGE rows and column 1 counts DELETE rows, as chosen by nOverrideStatType
                    // above.
                    m_arUpdateStats[nAccountType - (int)UnitRateData.Account.Piping, nOverrideStatType]++;
                }
            }

            // only write the cache if we have valid entries performed...
            if (UnitRateBinaryFileIsUpdated)
            {
                try
                {
                    // write the unit rate binary file...
                    UnitRateBinaryFile.Create(m_strProjectCacheDirectory + m_strUnitRateBinaryFile,
                                              m_strCurrencySymbol,
                                              m_strUnitsOfMeasure,
                                              OverrideFileData,
                                              ref m_Err);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    m_pbManager.Reset(); 
                    return;
                }
            }

            m_pbManager.Reset();

            // write an Excel Worksheet describing the Warnings and Errors encountered in processing the file...
            int iResultCode = CreateErrorReport(fileInfo.FullName);

            // reload the cached input file, if we were successfully able to add an error report...
            if (iResultCode == 1)
            {
                try
                {
                    fileInfo.CopyTo(m_strProjectCacheDirectory + m_strCachedUnitRateInputFile, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning); 
                    return;
                }
            }

            // display a summary of the most recent changes...
            if (iResultCode != 2)// display the summary as long as the Excel file is not locked.
            {
                UpdateSummary updateSummary = new UpdateSummary(m_winMain.Left, m_winMain.Top, m_arUpdateStats, m_Err, true);
                updateSummary.ShowDialog();
            }
            // Messages are cleared only here, so errors from the update path carry into the next
            // load's report.
            m_Err.Clear();
            return;
        }

        /// <summary>
        /// Removes the Unit Rate Input File from the project, when the user selected "Do not use in Project"
        /// </summary>
        public void RemoveUnitRateInputFileFromProject()
        {
            // Do not use in project has been selected, the user no longer wishes to use the specified file for the project...

            string strMessage;
            bool binaryFileExisted = false;
            FileInfo fileInfo = new FileInfo(m_strProjectCacheDirectory + m_strCachedUnitRateInputFile);

            FileInfo binaryFileInfo = new FileInfo(m_strProjectCacheDirectory + m_strUnitRateBinaryFile);
            try
            {
                // The binary file is deleted first, and the message depends only on whether it
                // existed, not on the cached spreadsheet.
                if (binaryFileInfo.Exists)
                {
                    binaryFileInfo.Delete();
                    binaryFileExisted = true;
                }

                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (binaryFileExisted)
            {
                strMessage = "The Unit Rate File has been removed from the project.";
            }
            else
            {
                strMessage = "The Unit Rate File does not exist in this project.";
            }
            
            MessageBox.Show(strMessage, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// fills the binary unit rate file from the Excel unit rate input file
        /// </summary>
        /// <param name="tb_FileLocation">The file containing the specified unit rate changes.</param>
        /// <param name="blnIncludeSystemRates">Compare the specified unit rate file to the existing system unit rates. 
        /// Any differences found are updated in the unit rate file.</param>
        /// <param name="blnUpdateRevision">Only update the Unit Rate File with latest URIF template. Rest of the values in the Unit rate File are retained.</param>
        /// <param name="FromRevisionID">Revision ID of the Unit Rate File that is being updated.</param>
        public void UpdateUnitRateInputFile(TextBox tb_FileLocation, bool blnIncludeSystemRates = false, bool blnUpdateRevision = false, int FromRevisionID = 0)
        {
            // first ensure that the file to be copied is a valid source...
            if (!CheckFile(tb_FileLocation, true))
            {
                return;
            }

            m_pbManager.Reset(); m_pbManager.SetValue(0);

            bool blnLineItemsAdded = false;

            UnitRateData InputFileData = new UnitRateData();
            UnitRateData LineItemsAdded = new UnitRateData();
            UnitRateData LineItemsUpdated = new UnitRateData();

            // first populate the report dataset, if it wasn't passed in, but has yet to be loaded...
            if (m_RawReportDataSet == null)
            {
                try
                {
                    m_RawReportDataSet = RawReportFile.GetData(m_strProjectCacheDirectory + m_strRawReportTextFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    m_pbManager.Reset(); 
                    return;
                }
            }

            // We need to compare Unit Rate File Template Rev Id with the Rev Id of the specificed.
            m_UserSpecifiedURIFRevID = GetURIFRevisionID(tb_FileLocation.Text);
            // An older-revision file is rebuilt on the current template. Its rows are read, a
            // blank current-format file is written over it, the rows are re-added, the old
            // estimate basis text is restored, and then this method calls itself with
            // blnUpdateRevision set. The recursive call sees the template revision and so does not
            // repeat this block.
            if (m_UserSpecifiedURIFRevID != m_URIFTRevID)
            {
                ReadUnitRateInputFile(tb_FileLocation.Text, InputFileData, m_UserSpecifiedURIFRevID);
                UnitRateUtility.EstimateBasis tmpUnitRateEstimateBasis = GetUserInputFileEstimateBasis(tb_FileLocation);
                string strAppendedEstimateBasis = string.Format("Unit Rate Estimate Basis:  {0} Level", tmpUnitRateEstimateBasis.ToString());
                // Passing an empty UnitRateData, rather than null, switches the overwrite prompt
                // to the "updated to new format" wording. It also skips the project-level filter
                // and prevents the new file from being opened in Excel.
                if (!CreateNewUnitRateInputFile(tb_FileLocation, new UnitRateData())) //creates blank URIF for updates forward
                {
                    CancelWindowClosing = true;
                    return;
                }
                UpdateUserInputFileEstimateBasis(tb_FileLocation, strAppendedEstimateBasis);
                AddLineItemsToUserInputFile(tb_FileLocation, InputFileData, false);
                UpdateUnitRateInputFile(tb_FileLocation, true, true, m_UserSpecifiedURIFRevID); //recursion
                // The outer call then re-reads the rebuilt file at the template revision into a
                // fresh object.
                InputFileData = new UnitRateData(); //clear the dataset so it can be (re)used.
            }

            // load the user inputed file...
            ReadUnitRateInputFile(tb_FileLocation.Text, InputFileData, m_URIFTRevID);

            DataSet dsInputFile = InputFileData.GetDataSet();
            DataTable dtRawReportFile = m_RawReportDataSet.Tables["Summary"];
            DataTable dtInputFile = dsInputFile.Tables["Summary"];

            UnitRateData.Account eAccountType;

            // reset the update stats for a ne update pass...
            for (int i = 0; i < 7; i++)
            {
                m_arUpdateStats[i, 0] = 0;
                m_arUpdateStats[i, 1] = 0;
            }

            // populate dictionaries where the key contains all identifying info for a line item and the value stores its row index in the DataTable
            Dictionary<string, int> dictRawReportFile = new Dictionary<string, int>();
            Dictionary<string, int> dictInputFile = new Dictionary<string, int>();
            PopulateDictionary(dictRawReportFile, dtRawReportFile);
            PopulateDictionary(dictInputFile, dtInputFile);

            // search the rawReportFile for line items that are in the input file and need to be updated
            foreach (string key in dictRawReportFile.Keys)
            {
                if (dictInputFile.ContainsKey(key))
                {
                    if (blnIncludeSystemRates)
                    {
                        //Check Unit Rates.
                        DataRow drRawReportFile = dtRawReportFile.Rows[dictRawReportFile[key]];
                        DataRow drInputfile = dtInputFile.Rows[dictInputFile[key]];

                        Enum.TryParse(drInputfile.Field<string>("Account Type"), true, out eAccountType); //Will need to support more account types if new types are added.
                        bool blnUnitValuesDiffer = true;

                        // compare the two line items, flagging it for update if we find any differences
                        blnUnitValuesDiffer = (((double)drInputfile["System Unit Material Cost"] != (double)drRawReportFile["System Unit Material Cost"]) ||
                                 ((double)drInputfile["System Unit Man Hours"] != (double)drRawReportFile["System Unit Man Hours"]));

                        if (eAccountType == UnitRateData.Account.Piping)
                        {
                            // Piping rows also compare unit weight, weight cost and pipe diameter,
                            // so a change to any of these flags the row as well.
                            blnUnitValuesDiffer = blnUnitValuesDiffer || (((double)drInputfile["Unit Weight"] != (double)drRawReportFile["Unit Weight"]) ||
                                 ((double)drInputfile["System Unit Weight Cost"] != (double)drRawReportFile["System Unit Weight Cost"]) ||
                                 ((double)drInputfile["Pipe Diameter"] != (double)drRawReportFile["Pipe Diameter"]));
                        }

                        // add updated line items when user has selected to update system unit rates
                        if (blnUnitValuesDiffer && !blnUpdateRevision)
                        {
                            object[] rowItems = drRawReportFile.ItemArray;
                            object[] itemsToUpdate = drInputfile.ItemArray;

                            string strAccountType = itemsToUpdate[3].ToString();
                            itemsToUpdate[3] = Enum.Parse(typeof(UnitRateData.Account), strAccountType, true);

                            // Only item positions 13 and 15, plus 18–20 for piping, are taken from
                            // the raw report row. Every other value, including the user's action
                            // and new entries, stays as read from the input file.
                            itemsToUpdate[13] = rowItems[13];
                            itemsToUpdate[15] = rowItems[15];

                            if (eAccountType == UnitRateData.Account.Piping)
                            {
                                itemsToUpdate[18] = rowItems[18];
                                itemsToUpdate[19] = rowItems[19];
                                itemsToUpdate[20] = rowItems[20];
                            }

                            LineItemsUpdated.AddRow(itemsToUpdate);
                        }

                        // Revision-0 files carry no pipe weight data, so a revision upgrade from 0
                        // copies positions 18–20 for piping even when the values match. The
                        // upgraded rows then get their weight columns filled.
                        if (blnUpdateRevision && FromRevisionID == 0)
                        {
                            if (eAccountType == UnitRateData.Account.Piping)
                            {
                                //Revision 2 BLog, Pipe Diameter Unit and Pipe Diameter Special Unit = 0; set by recalculation when path is saved.
                                object[] rowItems = drRawReportFile.ItemArray;
                                object[] itemsToUpdate = drInputfile.ItemArray;
                                string strAccountType = itemsToUpdate[3].ToString();
                                itemsToUpdate[3] = Enum.Parse(typeof(UnitRateData.Account), strAccountType, true);
                                itemsToUpdate[18] = rowItems[18];
                                itemsToUpdate[19] = rowItems[19];
                                itemsToUpdate[20] = rowItems[20];
                                LineItemsUpdated.AddRow(itemsToUpdate);
                            }
                        }
                    }

                    continue;
                }

                // flag new line items that need to be appended
                if (!blnUpdateRevision) //leave new items out when only updating the version.
                {
                    DataRow drRawReportFile = dtRawReportFile.Rows[dictRawReportFile[key]];
                    object[] rowItems = drRawReportFile.ItemArray;

                    string strAccountType = rowItems[3].ToString();
                    rowItems[3] = Enum.Parse(typeof(UnitRateData.Account), strAccountType, true);

                    LineItemsAdded.AddRow(rowItems);
                    blnLineItemsAdded = true;
                }
            }

            // update the system unit rates of the existing line items in the input file
            bool blnInputFileSaved = true;
            if (blnIncludeSystemRates)
            {
                // A failed save of the updates also stops the append step below.
                blnInputFileSaved = UpdateLineItemsInUserInputFile(tb_FileLocation, LineItemsUpdated, blnLineItemsAdded);
            }

            // update the input file with new line items as flagged
            if (blnLineItemsAdded)
            {
                if (blnInputFileSaved)
                {
                    blnInputFileSaved = AddLineItemsToUserInputFile(tb_FileLocation, LineItemsAdded, blnIncludeSystemRates);
                }
            }

            // If any line items were updated in the RawReportFile, update the EstimateBasis field in Row 4 of the Input File.
            // Else, if any line items, were added to the input file, update the EstimateBasis field in Row 4 of the Input File.
            if (!blnUpdateRevision && (blnIncludeSystemRates || blnLineItemsAdded))
            {
                UpdateUserInputFileEstimateBasis(tb_FileLocation);
            }

            m_pbManager.Reset();

            // display a summary of the most recent changes...
            if (blnInputFileSaved && !blnUpdateRevision)
            {
                UpdateSummary updateSummary = new UpdateSummary(m_winMain.Left, m_winMain.Top, m_arUpdateStats, m_Err, false);
                updateSummary.ShowDialog();

                try
                {
                    System.Diagnostics.Process.Start(tb_FileLocation.Text);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            return;
        }

        /// <summary>
        /// This method populates a dictionary for the DataTables that are used to update the input file
        /// dictionary keys identify the line item by its contractor, COA, subcodes, and description
        /// dictionary values represent the row index where the data is stored in the DataTables
        /// </summary>
        private void PopulateDictionary(Dictionary<string, int> dict, DataTable dt, bool blnIncludeSystemRates = false)
        {
            bool lumpSumOnly = false;
            StringBuilder strB = new StringBuilder();
            int i = 0;

            if (m_UnitRateEstimateBasis == EstimateBasis.Project)
            {
                lumpSumOnly = true;
            }

            foreach (DataRow dr in dt.Rows)
            {
                // The index is taken before the lump-sum skip, so each stored value stays equal to
                // the DataTable row position even when rows are skipped.
                int nRowIndex = i++;

                // don't load when just loading lump sum items and this isn't one of them...
                if (lumpSumOnly && (int)dr["Contractor Number"] > 0)
                {
                    continue;
                }

                strB.Clear();
                // The key is the plain concatenation of contractor number, COA, subcode,
                // description, material symbol and UOM, with no separator between the parts.
                strB.Append(dr["Contractor Number"]);
                strB.Append(dr["COA"]);
                strB.Append(dr["COA Subcode"]);
                strB.Append(dr["System Item Description"]);
                strB.Append(dr["System Material Symbol"]);
                strB.Append(dr["UOM"]);

                try
                {
                    // On a duplicate key Add throws, and the throw is swallowed, so only the first
                    // row with that key is kept for matching.
                    dict.Add(strB.ToString(), nRowIndex);
                }
                catch { }
            }
        }

        /// <summary>
        /// Read the Unit rate Change file
        /// </summary>
        /// <param name="strUserInputFileLocation">The location of the unit rate change file.</param>
        /// <param name="InputFileData">The object to populate based on the unit rate change file.</param>
        /// <param name="RevisionID">The Unit Rate File Revision ID</param>
        private void ReadUnitRateInputFile(string strUserInputFileLocation, UnitRateData InputFileData, int RevisionID)
        {
            XlsFile xlsInputWorkbook = new XlsFile(strUserInputFileLocation, false);

            int i, j;

            for (i = 1; i <= xlsInputWorkbook.SheetCount; i++)
            {
                xlsInputWorkbook.ActiveSheet = i;

                UnitRateData.Account eType;
                // Sheets whose name is not an account type, such as the summary or the error
                // report, are skipped.
                try { eType = (UnitRateData.Account)System.Enum.Parse(typeof(UnitRateData.Account), xlsInputWorkbook.SheetName, true); }
                catch { continue; }

                if (eType == UnitRateData.Account.Piping && RevisionID == 1)
                {
                    // Revision 1 piping sheets have one extra header row, so their data starts at
                    // row 8 instead of DATA_ROW_START. They also hold weight, weight cost and
                    // diameter in columns 16–19.
                    for (j = 8; j <= xlsInputWorkbook.RowCount; j++)
                    {
                        // read the sheet, adding it to the UnitRateData object if properly formatted...
                        try
                        {
                            string strItemAction = (string)xlsInputWorkbook.GetCellValue(j, 1);
                            // Rows whose column 1 is not one of the three actions are skipped.
                            // This skips headers, blanks and the end marker. A row whose cells
                            // fail to convert is dropped silently by the catch.
                            if (!(strItemAction == "IGNORE" || strItemAction == "CHANGE" || strItemAction == "DELETE"))
                            {
                                continue;
                            }

                            object tmpArCostArg = xlsInputWorkbook.GetCellValue(j, 13);
                            string strUserMaterialCostbyUOMBasis;
                            if (tmpArCostArg == null)
                            {
                                strUserMaterialCostbyUOMBasis = string.Empty;
                            }
                            else
                            {
                                strUserMaterialCostbyUOMBasis = System.Convert.ToString(tmpArCostArg);
                            }

                            object tmpArMHArg = xlsInputWorkbook.GetCellValue(j, DATA_COL_END);
                            string strUserManhoursUOM;
                            if (tmpArMHArg == null)
                            {
                                strUserManhoursUOM = string.Empty;
                            }
                            else
                            {
                                strUserManhoursUOM = System.Convert.ToString(tmpArMHArg);
                            }

                            object tmpArWtArg = xlsInputWorkbook.GetCellValue(j, 18);
                            string strUserMaterialCostbyWeightBasis;
                            if (tmpArWtArg == null)
                            {
                                strUserMaterialCostbyWeightBasis = string.Empty;
                            }
                            else
                            {
                                strUserMaterialCostbyWeightBasis = System.Convert.ToString(tmpArWtArg);
                            }

                            InputFileData.AddRow(strItemAction, //Action
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 2)), //Contractor Name 
                                                System.Convert.ToInt32 (xlsInputWorkbook.GetCellValue(j, 3)),      //Contractor Number
                                                eType,                                                         //Account Type
                                                System.Convert.ToInt32 (xlsInputWorkbook.GetCellValue(j, 4)),      //COA
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 5)), //COA Subcode
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 6)), //COA Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 7)), //System Item Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 8)), //User Item Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 9)), //System Material Symbol
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 10)),      //User Material Symbol
                                                 0.0,                                                          //Quantity
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 11)),      //UOM
                                                System.Convert  .ToDouble(xlsInputWorkbook.GetCellValue(j, 12)),         //System Unit Material Cost
                                                strUserMaterialCostbyUOMBasis,                                  //User Material Cost By UOM
                                                System.Convert.ToDouble  (xlsInputWorkbook.GetCellValue(j, 14)),         //System Unit Man Hours
                                                strUserManhoursUOM,                                             //User Unit Man Hours
                                                "NO",                                                           //Adjusted
                                                System.Convert.ToDouble  (xlsInputWorkbook.GetCellValue(j, 19)),         //Pipe Diameter
                                                System.Convert.ToDouble  (xlsInputWorkbook.GetCellValue(j, 16)),         //Unit Weight
                                                System.Convert.ToDouble  (xlsInputWorkbook.GetCellValue(j, 17)),         //System Unit Weight Cost
                                                strUserMaterialCostbyWeightBasis,                               //User Material Cost By Weight Basis
                                                "NO",                                                           //Updated
                                                j);
                            continue;
                        }
                        catch (Exception) { continue; }
                    }
                    continue;
                }

                // Non-piping sheets, and piping sheets of any other revision, fill the weight
                // fields with 0.0 and empty strings.
                for (j = DATA_ROW_START; j <= xlsInputWorkbook.RowCount; j++)
                {
                    // read the sheet, adding it to the UnitRateData object if properly formatted...
                    try
                        {
                            string strItemAction = (string)xlsInputWorkbook.GetCellValue(j, 1);
                            if (!(strItemAction == "IGNORE" || strItemAction == "CHANGE" || strItemAction == "DELETE"))
                            {
                                continue;
                            }

                            object tmpArCostArg = xlsInputWorkbook.GetCellValue(j, 13);
                            string strUserMaterialCostbyUOMBasis;
                            if (tmpArCostArg == null)
                            {
                                strUserMaterialCostbyUOMBasis = string.Empty;
                            }
                            else
                            {
                                strUserMaterialCostbyUOMBasis = System.Convert.ToString(tmpArCostArg);
                            }

                            object tmpArMHArg = xlsInputWorkbook.GetCellValue(j, DATA_COL_END);
                            string strUserManhoursUOM;
                            if (tmpArMHArg == null)
                            {
                                strUserManhoursUOM = string.Empty;
                            }
                            else
                            {
                                strUserManhoursUOM = System.Convert.ToString(tmpArMHArg);
                            }

                            InputFileData.AddRow(strItemAction, //Action
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 2)), //Contractor Name 
                                                System.Convert.ToInt32 (xlsInputWorkbook.GetCellValue(j, 3)),      //Contractor Number
                                                eType,                                                         //Account Type
                                                System.Convert.ToInt32 (xlsInputWorkbook.GetCellValue(j, 4)),      //COA
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 5)), //COA Subcode
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 6)), //COA Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 7)), //System Item Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 8)), //User Item Description
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 9)), //System Material Symbol
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 10)),      //User Material Symbol
                                                 0.0,                                                          //Quantity
                                                System.Convert     .ToString(xlsInputWorkbook.GetCellValue(j, 11)),      //UOM
                                                System.Convert  .ToDouble(xlsInputWorkbook.GetCellValue(j, 12)),         //System Unit Material Cost
                                                strUserMaterialCostbyUOMBasis,                                  //User Material Cost By UOM
                                                System.Convert.ToDouble  (xlsInputWorkbook.GetCellValue(j, 14)),         //System Unit Man Hours
                                                strUserManhoursUOM,                                             //User Unit Man Hours
                                                "NO",                                                           //Adjusted
                                                 0.0,         //Pipe Diameter
                                                 0.0,         //Unit Weight
                                                 0.0,         //System Unit Weight Cost
                                                string.Empty,                                                   //User Material Cost By Weight Basis
                                                 "NO",                                                          //Updated
                                                j);
                            continue;
                        }
                    catch (Exception) { continue; }
                }
            }
        }

        /// <summary>
        /// Adds the Line Items into Unit Rate Input file.
        /// </summary>
        /// <param name="tb_FileLocation">The textbox with the location for where to save the file</param>
        /// <param name="ItemsAdded">Unit Rate file Line Items that are added.</param>
        /// <returns></returns>
        private bool AddLineItemsToUserInputFile(TextBox tb_FileLocation, UnitRateData ItemsAdded, bool blnIncludeSystemRates)
        {
            const double CHANGE_UPDATES_WEIGHT = 50.0;
            // Progress split between the two passes. APPEND_UPDATES_WEIGHT = 1.0 - 50/100 = 0.5.
            // When system rates were updated first, that pass fills 0–50% (UpdateWeightFactor 0.5)
            // and this pass fills 50–100%. For example, row 10 of 20 on sheet 3 of 6 gives (0.5 *
            // 0.5) * 100 * 0.5 + 50 = 62.5.
            const double APPEND_UPDATES_WEIGHT = 1.0 - CHANGE_UPDATES_WEIGHT / 100;

            double AppendWeightFactor = 1.0;
            double ChangeWeightFactor = 0.0;
            if (blnIncludeSystemRates)
            {
                AppendWeightFactor = APPEND_UPDATES_WEIGHT;
                ChangeWeightFactor = CHANGE_UPDATES_WEIGHT;
            }

            XlsFile xlsInputWorkbook = new XlsFile(tb_FileLocation.Text, true);

            UnitRateData.Account eAccountType;
            DataTable dt;
            DataSet ds = ItemsAdded.GetDataSet();
            bool blnLineItemsAdded;

            TFlxFormat defaultFormat_GreyFill_Text = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_GreyFill_Text.FillPattern.Pattern = TFlxPatternStyle.Solid;
            defaultFormat_GreyFill_Text.FillPattern.FgColor = TExcelColor.FromArgb(217, 217, 217);
            defaultFormat_GreyFill_Text.Format = "@";
            defaultFormat_GreyFill_Text.HAlignment = THFlxAlignment.left;
            int nidx_defaultFormat_GreyFill_Text = xlsInputWorkbook.AddFormat(defaultFormat_GreyFill_Text);

            TFlxFormat defaultFormat_Text = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_Text.Format = "@";
            defaultFormat_Text.HAlignment = THFlxAlignment.left;
            int nidx_defaultFormat_Text = xlsInputWorkbook.AddFormat(defaultFormat_Text);

            TFlxFormat defaultFormat_GreyFill_Int = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_GreyFill_Int.FillPattern.Pattern = TFlxPatternStyle.Solid;
            defaultFormat_GreyFill_Int.FillPattern.FgColor = TExcelColor.FromArgb(217, 217, 217);
            defaultFormat_GreyFill_Int.Format = "0";
            defaultFormat_GreyFill_Int.HAlignment = THFlxAlignment.left;
            int nidx_defaultFormat_GreyFill_Int = xlsInputWorkbook.AddFormat(defaultFormat_GreyFill_Int);

            TFlxFormat defaultFormat_GreyFill_Float = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_GreyFill_Float.FillPattern.Pattern = TFlxPatternStyle.Solid;
            defaultFormat_GreyFill_Float.FillPattern.FgColor = TExcelColor.FromArgb(217, 217, 217);
            defaultFormat_GreyFill_Float.Format = "0.00";
            defaultFormat_GreyFill_Float.HAlignment = THFlxAlignment.right;
            int nidx_defaultFormat_GreyFill_Float = xlsInputWorkbook.AddFormat(defaultFormat_GreyFill_Float);

            TFlxFormat defaultFormat_GreyFill_Float_NR = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_GreyFill_Float_NR.FillPattern.Pattern = TFlxPatternStyle.Solid;
            defaultFormat_GreyFill_Float_NR.FillPattern.FgColor = TExcelColor.FromArgb(217, 217, 217);
            defaultFormat_GreyFill_Float_NR.Format = "0.00;-0.00;;@";
            defaultFormat_GreyFill_Float_NR.HAlignment = THFlxAlignment.right;
            int nidx_defaultFormat_GreyFill_Float_NR = xlsInputWorkbook.AddFormat(defaultFormat_GreyFill_Float_NR);

            TFlxFormat defaultFormat_Float = xlsInputWorkbook.GetDefaultFormat;
            defaultFormat_Float.Format = "0.00";
            defaultFormat_Float.HAlignment = THFlxAlignment.right;
            int nidx_defaultFormat_Float = xlsInputWorkbook.AddFormat(defaultFormat_Float);

            // create data validations for the 'Action' column to control user inputed actions...
            TDataValidationInfo dataValidationAction = new TDataValidationInfo();
            dataValidationAction.ValidationType = TDataValidationDataType.List;
            // The \0 characters separate the items of an explicit list in FlexCel, which gives
            // three choices: IGNORE, CHANGE and DELETE.
            dataValidationAction.FirstFormula = "=\"IGNORE\0CHANGE\0DELETE\"";
            dataValidationAction.IgnoreEmptyCells = true;
            dataValidationAction.InCellDropDown = true;
            dataValidationAction.ExplicitList = true;
            dataValidationAction.ShowErrorBox = true;
            dataValidationAction.ErrorBoxCaption = "Error";
            dataValidationAction.ErrorBoxText = "Choose IGNORE, CHANGE, or DELETE";

            // create a data validation for the 'New Item Description column to control the max legnth of the user inputed Item Description...
            TDataValidationInfo dataValidationItemDesc = new TDataValidationInfo();
            dataValidationItemDesc.ValidationType = TDataValidationDataType.TextLenght;
            dataValidationItemDesc.Condition = TDataValidationConditionType.LessOrEqualTo;
            // 27 characters is the same limit applied when truncating descriptions from revision-0
            // files below.
            dataValidationItemDesc.FirstFormula = "=27";
            dataValidationItemDesc.IgnoreEmptyCells = true;
            dataValidationItemDesc.InCellDropDown = true;
            dataValidationItemDesc.ShowErrorBox = true;
            dataValidationItemDesc.ErrorBoxCaption = "Error";
            dataValidationItemDesc.ErrorBoxText = "Length of User Item Description must be 27 characters or less.";

            // create a data validation for the 'New Material Symbol' column to control the max legnth of the user inputed Material Symbol...
            TDataValidationInfo dataValidationMaterialSymbol = new TDataValidationInfo();
            dataValidationMaterialSymbol.ValidationType = TDataValidationDataType.TextLenght;
            dataValidationMaterialSymbol.Condition = TDataValidationConditionType.LessOrEqualTo;
            dataValidationMaterialSymbol.FirstFormula = "=5";
            dataValidationMaterialSymbol.IgnoreEmptyCells = true;
            dataValidationMaterialSymbol.InCellDropDown = true;
            dataValidationMaterialSymbol.ShowErrorBox = true;
            dataValidationMaterialSymbol.ErrorBoxCaption = "Error";
            dataValidationMaterialSymbol.ErrorBoxText = "Length of User Material must be 5 characters or less.";

            // create a data validation for the 'New Unit Material Cost' column to control the max legnth of the user inputed New Unit Material Cost...
            TDataValidationInfo dataValidationCost = new TDataValidationInfo();
            dataValidationCost.ValidationType = TDataValidationDataType.TextLenght;
            dataValidationCost.Condition = TDataValidationConditionType.LessOrEqualTo;
            dataValidationCost.FirstFormula = "=15";
            dataValidationCost.IgnoreEmptyCells = true;
            dataValidationCost.InCellDropDown = true;
            dataValidationCost.ShowErrorBox = true;
            dataValidationCost.ErrorBoxCaption = "Error";
            dataValidationCost.ErrorBoxText = "Length of User Unit Material Cost must be 15 digits or less including the decimal point.";

            // create a data validation for the 'New Unit Man Hours' column to control the max legnth of the user inputed New Unit Man Hours...
            TDataValidationInfo dataValidationMH = new TDataValidationInfo();
            dataValidationMH.ValidationType = TDataValidationDataType.TextLenght;
            dataValidationMH.Condition = TDataValidationConditionType.LessOrEqualTo;
            dataValidationMH.FirstFormula = "=15";
            dataValidationMH.IgnoreEmptyCells = true;
            dataValidationMH.InCellDropDown = true;
            dataValidationMH.ShowErrorBox = true;
            dataValidationMH.ErrorBoxCaption = "Error";
            dataValidationMH.ErrorBoxText = "Length of User Unit Man-Hours must be 15 digits or less including the decimal point.";

            // create a data validation for the 'New Unit Material Cost' column to control that the 'by Weight Basis' is empty if the
            // 'by UOM Basis' has been specified
            TDataValidationInfo dataValidationMatCost = new TDataValidationInfo();
            dataValidationMatCost.ValidationType = TDataValidationDataType.Custom;
            dataValidationMatCost.Condition = TDataValidationConditionType.LessOrEqualTo;
            // FlexCel custom-validation formulas are relative to the first cell of the range, so
            // before each piping range is added the row is set to the range's first row, and each
            // row checks its own R and T cells.
            dataValidationMatCost.FirstFormula = "=ISBLANK(R8)";
            dataValidationMatCost.IgnoreEmptyCells = true;
            dataValidationMatCost.InCellDropDown = true;
            dataValidationMatCost.ShowErrorBox = true;
            dataValidationMatCost.ErrorBoxCaption = "Error";
            dataValidationMatCost.ErrorBoxText = "The User Unit Material Cost by UOM Basis may not be entered if the User Unit Material Cost by Weight Basis has already been specified.";

            // create a data validation for the 'New Unit Material Cost By Weight Basis' column to control that the 'by UOM Basis' is empty if the
            // 'by Weight Basis' has been specified
            TDataValidationInfo dataValidationWtCost = new TDataValidationInfo();
            dataValidationWtCost.ValidationType = TDataValidationDataType.Custom;
            dataValidationWtCost.Condition = TDataValidationConditionType.LessOrEqualTo;
            dataValidationWtCost.FirstFormula = "=T8";
            dataValidationWtCost.IgnoreEmptyCells = true;
            dataValidationWtCost.InCellDropDown = true;
            dataValidationWtCost.ShowErrorBox = true;
            dataValidationWtCost.ErrorBoxCaption = "Error";
            dataValidationWtCost.ErrorBoxText = "The User Unit Material Cost by Weight Basis may not be entered if the Unit Weight value is 0.0 or the User Unit Material Cost by UOM Basis has been specified.";

            double TotalLineItemSheets = xlsInputWorkbook.SheetCount;
            
            int nRowStart, nCurrentRow, nAccountType;
            bool blnLumpSumOnly = false;
            
            // if we are in project level, only process Lump Sum items
            if (m_UnitRateEstimateBasis == EstimateBasis.Project)
            {
                blnLumpSumOnly = true;
            }

            // determine the row to begin inserting data
            TCellAddress FirstEmptyLineItemTextCell = new TCellAddress(DATA_ROW_START, 1);
            for (int i = 1; i <= xlsInputWorkbook.SheetCount; i++)
            {
                xlsInputWorkbook.ActiveSheet = i;

                // initialize the nRowStart for each worksheet...
                blnLineItemsAdded = false;

                try
                {
                    eAccountType = (UnitRateData.Account)Enum.Parse(typeof(UnitRateData.Account), xlsInputWorkbook.SheetName, true);
                    dt = ds.Tables[eAccountType.ToString()];
                    nAccountType = (int)eAccountType;
                }
                catch { continue; }
                
                // populate a string containing the user's current worksheet and count for progress bar
                double nRowIndex = 0.0;
                double nRowCount = dt.Rows.Count;
                double nSheetIndex = i;

                // New rows go directly above the "LAST ROW" marker in column 1. InsertAndCopyRange
                // shifts the marker down and gives the inserted rows the marker row's formatting.
                // A sheet without the marker gets no rows.
                TXlsCellRange FindRange = new TXlsCellRange(DATA_ROW_START - 1, 1, xlsInputWorkbook.GetRowCount(i), 1);
                TCellAddress foundcell = xlsInputWorkbook.Find("LAST ROW", FindRange, FirstEmptyLineItemTextCell, true, true, false, true);
                if (foundcell != null) //Use user input file with correct line breaks
                {
                        nRowStart = foundcell.Row;
                        nCurrentRow = foundcell.Row;
                        // The count must apply the same lump-sum skip as the write loop below, or
                        // the inserted block and the written rows would differ in size.
                        int nNewRowsRequired = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // don't load when just loading lump sum items and this isn't one of them...
                            if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                            {
                                continue;
                            }
                            nNewRowsRequired++;
                        }

                        TXlsCellRange CopyFormatRange;
                        if (eAccountType == UnitRateData.Account.Piping)
                            CopyFormatRange = new TXlsCellRange(nRowStart, 1, nRowStart, 20);
                        else
                            CopyFormatRange = new TXlsCellRange(nRowStart, 1, nRowStart, DATA_COL_END);

                        xlsInputWorkbook.InsertAndCopyRange(CopyFormatRange, nRowStart, 1, nNewRowsRequired, TFlxInsertMode.ShiftRangeDown);

                        if (eAccountType == UnitRateData.Account.Piping)
                        {

                            foreach (DataRow dr in dt.Rows)
                            {
                                nRowIndex += 1.0;
                                // Progress is scaled by both the row fraction and the sheet
                                // fraction, then shifted by ChangeWeightFactor. Without
                                // system-rate updates the factors are 1.0 and 0.0, and the bar
                                // runs 0–100 for this pass alone.
                                m_pbManager.SetValue((((nRowIndex / nRowCount) * (nSheetIndex / TotalLineItemSheets)) * 100 * AppendWeightFactor + ChangeWeightFactor));

                                // don't load when just loading lump sum items and this isn't one of them...
                                if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                                {
                                    continue;
                                }

                                // populate the cells for each columnm which exists in the unit rate input file...
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  1, dr["Action"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  2, dr["Contractor Name"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  3, dr["Contractor Number"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  4, dr["COA"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  5, dr["COA Subcode"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  6, dr["COA Description"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow,  7, dr["System Item Description"]);

                                // if the revision ID is 0, truncate the user item description to 27 characters...
                                if (m_UserSpecifiedURIFRevID == 0)
                                {
                                    string tmp = (string)dr["New Item Description"];
                                    if (tmp.Length > 27)
                                    {
                                        tmp = tmp.Substring(0, 27);
                                    }
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 8, tmp);
                                }
                                else
                                {
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 8, dr["New Item Description"]);
                                }

                                xlsInputWorkbook.SetCellValue(nCurrentRow,  9, dr["System Material Symbol"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 10, dr["New Material Symbol"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 11, dr["UOM"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 12, dr["System Unit Material Cost"]);

                                // convert the numerical types from strings into doubles...
                                if (!string.IsNullOrEmpty((string)dr["New Unit Material Cost"]))
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 13, System.Convert.ToDouble(dr["New Unit Material Cost"]));
                                else
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 13, dr["New Unit Material Cost"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 14, dr["System Unit Man Hours"]);

                                if (!string.IsNullOrEmpty((string)dr["New Unit Man Hours"]))
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, DATA_COL_END, System.Convert.ToDouble(dr["New Unit Man Hours"]));
                                else
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, DATA_COL_END, dr["New Unit Man Hours"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 16, dr["Unit Weight"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 17, dr["System Unit Weight Cost"]);

                                if (!String.IsNullOrEmpty((string)dr["New Unit Weight Cost"]))
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 18, System.Convert.ToDouble(dr["New Unit Weight Cost"]));
                                else
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 18, dr["New Unit Weight Cost"]); 

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 19, dr["Pipe Diameter"]);
                                
                                // Column T holds TRUE only when column M (cost by UOM) is blank
                                // and column Q is above 0. The custom validation on column R
                                // ("=T8") reads it to decide whether a cost by weight may be
                                // entered.
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 20, new TFormula(string.Format("=AND(ISBLANK(M{0}),Q{0}>0)",nCurrentRow)));

                                // update flags...
                                blnLineItemsAdded = true;
                                nCurrentRow += 1;

                                // Rows added on a sheet are counted in column 0 of the update
                                // stats. Rows updated by UpdateLineItemsInUserInputFile are
                                // counted in column 1.
                                m_arUpdateStats[nAccountType - (int)UnitRateData.Account.Piping, 0]++;
                            }
                            // if we added any line items in this worksheet, update various formatting
                            if (blnLineItemsAdded)
                            {
                                xlsInputWorkbook.SetCellFormat(nRowStart, 1, nCurrentRow - 1, 1, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 2, nCurrentRow - 1, 2, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 3, nCurrentRow - 1, 4, nidx_defaultFormat_GreyFill_Int);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 5, nCurrentRow - 1, 7, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 8, nCurrentRow - 1, 8, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 9, nCurrentRow - 1, 9, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 10, nCurrentRow - 1, 10, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 11, nCurrentRow - 1, 11, nidx_defaultFormat_GreyFill_Text);

                                xlsInputWorkbook.SetCellFormat(nRowStart, 12, nCurrentRow - 1, 12, nidx_defaultFormat_GreyFill_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 13, nCurrentRow - 1, 13, nidx_defaultFormat_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 14, nCurrentRow - 1, 14, nidx_defaultFormat_GreyFill_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, DATA_COL_END, nCurrentRow - 1, DATA_COL_END, nidx_defaultFormat_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 16, nCurrentRow - 1, 17, nidx_defaultFormat_GreyFill_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 18, nCurrentRow - 1, 18, nidx_defaultFormat_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 19, nCurrentRow - 1, 19, nidx_defaultFormat_GreyFill_Float_NR);

                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 1, nCurrentRow - 1, 1), dataValidationAction);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 8, nCurrentRow - 1, 8), dataValidationItemDesc);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 10, nCurrentRow - 1, 10), dataValidationMaterialSymbol);
                                dataValidationMatCost.FirstFormula = string.Format("=ISBLANK(R{0})", nRowStart);
                                dataValidationWtCost.FirstFormula = string.Format("=T{0}", nRowStart);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 13, nCurrentRow - 1, 13), dataValidationMatCost);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, DATA_COL_END, nCurrentRow - 1, DATA_COL_END), dataValidationMH);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 18, nCurrentRow - 1, 18), dataValidationWtCost);
                            }
                        }
                        else // Account.Civil: //etc.
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                nRowIndex += 1.0;
                                m_pbManager.SetValue((((nRowIndex / nRowCount) * (nSheetIndex / TotalLineItemSheets)) * 100 * AppendWeightFactor + ChangeWeightFactor));

                                // don't load when just loading lump sum items and this isn't one of them...
                                if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                                {
                                    continue;
                                }

                                // populate the cells for each columnm which exists in the unit rate input file...
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 1, dr["Action"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 2, dr["Contractor Name"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 3, dr["Contractor Number"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 4, dr["COA"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 5, dr["COA Subcode"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 6, dr["COA Description"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 7, dr["System Item Description"]);

                                // if the revision ID is 0, truncate the user item description to 27 characters...
                                if (m_UserSpecifiedURIFRevID == 0)
                                {
                                    string tmp = (string)dr["New Item Description"];
                                    if (tmp.Length > 27)
                                    {
                                        tmp = tmp.Substring(0, 27);
                                    }
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 8, tmp);
                                }
                                else
                                {
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 8, dr["New Item Description"]);
                                }

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 9, dr["System Material Symbol"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 10, dr["New Material Symbol"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 11, dr["UOM"]);
                                xlsInputWorkbook.SetCellValue(nCurrentRow, 12, dr["System Unit Material Cost"]);

                                // convert the numerical types from strings into doubles...
                                if (!string.IsNullOrEmpty((string)dr["New Unit Material Cost"]))
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 13, System.Convert.ToDouble(dr["New Unit Material Cost"]));
                                else
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, 13, dr["New Unit Material Cost"]);

                                xlsInputWorkbook.SetCellValue(nCurrentRow, 14, dr["System Unit Man Hours"]);

                                if (!string.IsNullOrEmpty((string)dr["New Unit Man Hours"]))
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, DATA_COL_END, System.Convert.ToDouble(dr["New Unit Man Hours"]));
                                else
                                    xlsInputWorkbook.SetCellValue(nCurrentRow, DATA_COL_END, dr["New Unit Man Hours"]);

                                // update flags...
                                blnLineItemsAdded = true;
                                nCurrentRow += 1;

                                m_arUpdateStats[nAccountType - (int)UnitRateData.Account.Piping, 0]++;
                            }
                            if (blnLineItemsAdded)
                            {
                                xlsInputWorkbook.SetCellFormat(nRowStart, 1, nCurrentRow - 1, 1, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 2, nCurrentRow - 1, 2, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 3, nCurrentRow - 1, 4, nidx_defaultFormat_GreyFill_Int);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 5, nCurrentRow - 1, 7, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 8, nCurrentRow - 1, 8, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 9, nCurrentRow - 1, 9, nidx_defaultFormat_GreyFill_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 10, nCurrentRow - 1, 10, nidx_defaultFormat_Text);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 11, nCurrentRow - 1, 11, nidx_defaultFormat_GreyFill_Text);

                                xlsInputWorkbook.SetCellFormat(nRowStart, 12, nCurrentRow - 1, 12, nidx_defaultFormat_GreyFill_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 13, nCurrentRow - 1, 13, nidx_defaultFormat_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, 14, nCurrentRow - 1, 14, nidx_defaultFormat_GreyFill_Float);
                                xlsInputWorkbook.SetCellFormat(nRowStart, DATA_COL_END, nCurrentRow - 1, DATA_COL_END, nidx_defaultFormat_Float);

                                // set various data validations...
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 1, nCurrentRow - 1, 1), dataValidationAction);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 8, nCurrentRow - 1, 8), dataValidationItemDesc);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 10, nCurrentRow - 1, 10), dataValidationMaterialSymbol);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, 13, nCurrentRow - 1, 13), dataValidationCost);
                                xlsInputWorkbook.AddDataValidation(new TXlsCellRange(nRowStart, DATA_COL_END, nCurrentRow - 1, DATA_COL_END), dataValidationMH);
                            }
                        }
                    }                
            }

            try
            {
                // Sheet 2 is made active before saving so the file opens on the summary sheet
                // rather than on the protected sheet 1.
                xlsInputWorkbook.ActiveSheet = 2; //Select summary sheet workbook on open, leave sheet 1 protected.
                xlsInputWorkbook.Save(tb_FileLocation.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                m_pbManager.SetValue(100.00);
                return false;
            }

            m_pbManager.SetValue(100.00);

            return true;
        }

        /// <summary>
        /// Updates the Line Items that are changed in User Input File.
        /// </summary>
        /// <param name="tb_FileLocation">Name of the File to which the values are updated.</param>
        /// <param name="ItemsUpdated">The changed values from Raw report File.</param>
        /// <param name="blnLineItemsAdded">Any Line items were added before updating, 
        /// the progress bar needs to adjuted to take the initial completed percent into consideration.</param>
        private bool UpdateLineItemsInUserInputFile(TextBox tb_FileLocation, UnitRateData ItemsUpdated, bool blnLineItemsAdded)
        {
            double UpdateWeightFactor = 1.0;

            // When new rows will also be appended, this pass takes only the first half of the
            // progress bar.
            if (blnLineItemsAdded)
            {
                UpdateWeightFactor = 0.5;
            }

            bool blnLineItemsUpdated = false;

            XlsFile xlsInputWorkbook = new XlsFile(tb_FileLocation.Text, true);

            UnitRateData.Account eAccountType;
            DataTable dt;
            DataSet ds = ItemsUpdated.GetDataSet();

            double TotalLineItemSheets = xlsInputWorkbook.SheetCount;

            int nRowStart, nAccountType;
            bool blnLumpSumOnly = false;

            // if we are in project level, only process Lump Sum items
            if (m_UnitRateEstimateBasis == EstimateBasis.Project)
            {
                blnLumpSumOnly = true;
            }

            // loop through each worksheet of input file
            for (int i = 1; i <= xlsInputWorkbook.SheetCount; i++)
            {
                xlsInputWorkbook.ActiveSheet = i;

                try 
                {
                    eAccountType = (UnitRateData.Account)Enum.Parse(typeof(UnitRateData.Account), xlsInputWorkbook.SheetName, true);
                    dt = ds.Tables[eAccountType.ToString()];
                    nAccountType = (int) eAccountType;
                }
                catch { continue; }

                // populate a string containing the user's current worksheet and count for progress bar
                double nRowIndex = 0.0;
                double nRowCount = dt.Rows.Count;
                double nSheetIndex = i;

                if (eAccountType == UnitRateData.Account.Piping)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        nRowIndex += 1.0;
                        m_pbManager.SetValue((((nRowIndex / nRowCount) * (nSheetIndex / TotalLineItemSheets)) * 100 * UpdateWeightFactor));

                        // don't load when just loading lump sum items and this isn't one of them...
                        if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                        {
                            continue;
                        }

                        // Row Number is the worksheet row recorded by ReadUnitRateInputFile.
                        // Values are written back into that same row, so the file must not gain or
                        // lose rows between the read and this write.
                        nRowStart = (int)dr["Row Number"];
                        
                        xlsInputWorkbook.SetCellValue(nRowStart, 12, dr["System Unit Material Cost"]);
                        xlsInputWorkbook.SetCellValue(nRowStart, 14, dr["System Unit Man Hours"]);

                        xlsInputWorkbook.SetCellValue(nRowStart, 16, dr["Unit Weight"]);
                        xlsInputWorkbook.SetCellValue(nRowStart, 17, dr["System Unit Weight Cost"]);

                        xlsInputWorkbook.SetCellValue(nRowStart, 19, dr["Pipe Diameter"]);

                        m_arUpdateStats[nAccountType - (int)UnitRateData.Account.Piping, 1]++;
                        blnLineItemsUpdated = true;
                    }
                }
                else
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        nRowIndex += 1.0;
                        m_pbManager.SetValue((((nRowIndex / nRowCount) * (nSheetIndex / TotalLineItemSheets)) * 100 * UpdateWeightFactor));

                        // don't load when just loading lump sum items and this isn't one of them...
                        if (blnLumpSumOnly && (int)dr["Contractor Number"] > 0)
                        {
                            continue;
                        }

                        nRowStart = (int)dr["Row Number"];
                        
                        xlsInputWorkbook.SetCellValue(nRowStart, 12, dr["System Unit Material Cost"]);
                        xlsInputWorkbook.SetCellValue(nRowStart, 14, dr["System Unit Man Hours"]);

                        m_arUpdateStats[nAccountType - (int)UnitRateData.Account.Piping, 1]++;
                        blnLineItemsUpdated = true;
                    }
                }
                // The bar still advances for sheets that have no updated rows, at most to 100 *
                // UpdateWeightFactor.
                m_pbManager.SetValue((((nSheetIndex) / TotalLineItemSheets) * 100 * UpdateWeightFactor));
            }

            if (blnLineItemsUpdated)
            {
                try
                {
                    xlsInputWorkbook.ActiveSheet = 2; //Select summary sheet workbook on open, leave sheet 1 protected.
                    xlsInputWorkbook.Save(tb_FileLocation.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the Estimate Basis from User Specified File
        /// </summary>
        /// <param name="tb_FileLocation">User Specified File</param>
        private UnitRateUtility.EstimateBasis GetUserInputFileEstimateBasis(TextBox tb_FileLocation)
        {
            string strEstimateBasisText = string.Empty;
            EstimateBasis eUnitRateEstimateBasis = EstimateBasis.Project;
            TCellAddress addrEstimateBasis = new TCellAddress(4, 1);

            // read row 4 of the first line item worksheet of the input file...
            XlsFile xlsInputWorkbook = new XlsFile(tb_FileLocation.Text, true);
            for (int i = 1; i <= xlsInputWorkbook.SheetCount; i++)
            {
                xlsInputWorkbook.ActiveSheet = i;

                UnitRateData.Account eAccountType;
                try
                {
                    eAccountType = (UnitRateData.Account)Enum.Parse(typeof(UnitRateData.Account), xlsInputWorkbook.SheetName, true);

                    // Only the first sheet whose name parses as an account type is read. The break
                    // after the try means later sheets are never checked. A missing or non-string
                    // cell leaves the default Project basis.
                    strEstimateBasisText = (string)xlsInputWorkbook.GetCellValue(addrEstimateBasis.Row, addrEstimateBasis.Col);
                    if (strEstimateBasisText.Contains("Contractor"))
                    {
                        eUnitRateEstimateBasis = EstimateBasis.Contractor;
                    }
                }
                catch { continue; }

                break;
            }
            return eUnitRateEstimateBasis;
        }

        /// <summary>
        /// Updates the Estimate Basis of the User Specified File
        /// </summary>
        /// <param name="tb_FileLocation">The textbox with the location for where to save the file</param>
        /// <param name="strEstimateBasis">The estimate Level to be appended to Unit Rate Information in URIF.</param>
        private bool UpdateUserInputFileEstimateBasis(TextBox tb_FileLocation, string strEstimateBasis = null)
        {
            bool blnEstimateBasisUpdated = false;
            bool blnRequireEstimateBasisUpdate = false;
            string strIndexingNote = string.Empty;
            string strEstimateBasisText = string.Empty;
            EstimateBasis eUserInputFileEstimateBasis = GetUserInputFileEstimateBasis(tb_FileLocation);
            EstimateBasis eUnitRateEstimateBasis = UnitRateEstimateBasis;

            TCellAddress addrEstimateBasis = new TCellAddress(4, 1);

            // The basis is only ever raised from Project to Contractor, never lowered. Contractor
            // rows added to a Project file would otherwise be mislabelled.
            blnRequireEstimateBasisUpdate = (eUserInputFileEstimateBasis == UnitRateUtility.EstimateBasis.Project && eUnitRateEstimateBasis == EstimateBasis.Contractor);
            strEstimateBasisText = "Unit Rate Estimate Basis:  Contractor Level";
            if (UserIndexingApplied)
            {
                strIndexingNote = "Note: System Unit Rates will reflect User Indexing. Remove Indexing to obtain base System Unit Rates.";
            }

            // Update row 4 of the input file to contractor level before writing new line items...
            XlsFile xlsInputWorkbook = new XlsFile(tb_FileLocation.Text, true);
            for (int i = 1; i <= xlsInputWorkbook.SheetCount; i++)
            {
                xlsInputWorkbook.ActiveSheet = i;

                UnitRateData.Account eAccountType;
                try
                {
                    eAccountType = (UnitRateData.Account)Enum.Parse(typeof(UnitRateData.Account), xlsInputWorkbook.SheetName, true);

                    // update the 'Estimate Basis' field since lines were added...
                    if (strEstimateBasis == null)
                    {
                        // The indexing note sits in a different cell on piping sheets (row 3,
                        // column 13) than on the other sheets (row 5, column 12). When no indexing
                        // is applied, an empty string overwrites the note.
                        if (eAccountType == UnitRateData.Account.Piping)
                        {
                            xlsInputWorkbook.SetCellValue(3, 13, strIndexingNote);
                        }
                        else
                        {
                            xlsInputWorkbook.SetCellValue(5, 12, strIndexingNote);
                        }

                        if (blnRequireEstimateBasisUpdate)
                        {
                            xlsInputWorkbook.SetCellValue(addrEstimateBasis.Row, addrEstimateBasis.Col, strEstimateBasisText);
                            blnEstimateBasisUpdated = true;
                        }
                    }
                    else
                    {
                        // An explicit text restores the basis line read from an older file after
                        // it was rebuilt on the template.
                        xlsInputWorkbook.SetCellValue(addrEstimateBasis.Row, addrEstimateBasis.Col, strEstimateBasis);
                    }
                }
                catch { }

            }
            try
            {
                xlsInputWorkbook.ActiveSheet = 2; //Select summary sheet workbook on open, leave sheet 1 protected.
                xlsInputWorkbook.Save(tb_FileLocation.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return blnEstimateBasisUpdated;
        }

        /// <summary>
        /// Ensures that the specified user input file has the correct format prior to attempting to read
        /// </summary>
        /// <param name="tb_FileLocation">The file location of the input to validate</param>
        private bool CheckExcelFormat(TextBox tb_FileLocation)
        {
            int nRowStart;
            UnitRateData.Account eAccountType;

            bool blnIsValidFile = false;
            string strInvalidFileMessage = "This Excel file does not appear to be a valid Unit Rate File. Please select a different Unit Rate File.";

            try
            {
                XlsFile xlsInputWorkbook = new XlsFile(tb_FileLocation.Text, false);
                if (xlsInputWorkbook.ExcelFileFormat == TExcelFileFormat.v2003)
                {
                    throw new InvalidOperationException(@"Excel 2003 files are not supported by this application.");
                }

                // Validate Revision ID in the Specified Unit Rate File.
                int nUserSpecifiedURIFRevID = GetURIFRevisionID(tb_FileLocation.Text);

                //verify that we have a version which we are able to support
                if (nUserSpecifiedURIFRevID < 0 || nUserSpecifiedURIFRevID > m_URIFTRevID)
                {
                    throw new InvalidOperationException(String.Format("Please select a different Unit Rate File. Revision {0} is not recognized by this application.", nUserSpecifiedURIFRevID));
                }

                // the column names expected in every line item worksheet
                StringBuilder strExpectedHeaders = new StringBuilder();
                strExpectedHeaders.Append("Action");
                strExpectedHeaders.Append("Contractor Name");
                strExpectedHeaders.Append("Contractor Number");
                strExpectedHeaders.Append("COA");
                strExpectedHeaders.Append("COA Subcode");
                strExpectedHeaders.Append("COA Description");
                strExpectedHeaders.Append("System Item Description");
                strExpectedHeaders.Append("User Item Description");
                strExpectedHeaders.Append("System Material");
                strExpectedHeaders.Append("User Material");
                strExpectedHeaders.Append("UOM");

                for (int i = 1; i <= xlsInputWorkbook.SheetCount; i++)
                {
                    nRowStart = DATA_ROW_START - 1;
                    xlsInputWorkbook.ActiveSheet = i;
                    if (Enum.TryParse(xlsInputWorkbook.SheetName, true, out eAccountType))
                    {
                        // Current-revision piping sheets have their column headers one row lower
                        // than the other sheets.
                        if (eAccountType == UnitRateData.Account.Piping && nUserSpecifiedURIFRevID == m_URIFTRevID)
                        {
                            nRowStart = DATA_ROW_START;
                        }

                        // If we are on a valid input file worksheet, check that the header info
                        // is properly formatted to further determine whether to except the data.
                        if (((string)xlsInputWorkbook.GetCellValue(3, 7)) != m_strCurrencySymbol)
                        {
                            throw new InvalidOperationException(@"The Unit Rate File Currency Symbol does not match the Current Project Currency Symbol. Please select a different Unit Rate File.");
                        }
                        if (((string)xlsInputWorkbook.GetCellValue(4, 7)) != m_strUnitsOfMeasure)
                        {
                            throw new InvalidOperationException(@"The Unit Rate File Unit of Measure does not match the Current Project Unit of Measure. Please select a different Unit Rate File.");
                        }
                        if (((string)xlsInputWorkbook.GetCellValue(2, 10)) != m_strPipeDiameterSpecialUnits)
                        {
                            throw new InvalidOperationException(@"The Unit Rate File Special Units of Measure for Pipe Diameter does not match the Current Project Unit of Measure. Please select a different Unit Rate File.");
                        }
                        if (((string)xlsInputWorkbook.GetCellValue(3, 10)) != m_strDriverPowerSpecialUnits)
                        {
                            throw new InvalidOperationException(@"The Unit Rate File Special Units of Measure for Driver Power does not match the Current Project Unit of Measure. Please select a different Unit Rate File.");
                        }
                        if (((string)xlsInputWorkbook.GetCellValue(4, 10)) != m_strWireSizeSpecialUnits)
                        {
                            throw new InvalidOperationException(@"The Unit Rate File Special Units of Measure for Wire Size does not match the Current Project Unit of Measure. Please select a different Unit Rate File.");
                        }

                        // finally, read the column names to verify we have a properly formed table...
                        StringBuilder strB = new StringBuilder();
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 1));//Action
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 2));//Contractor Name
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 3));//Contractor Number
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 4));//COA
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 5));//COA Subcode
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 6));//COA Description
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 7));//System Item Description
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 8));//User Item Description
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 9));//System Material
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 10));//User Material
                        strB.Append((string)xlsInputWorkbook.GetCellValue(nRowStart, 11));//UOM

                        // Headers are compared as one joined string, so both the text and the
                        // order of columns 1–11 must match.
                        if (strExpectedHeaders.ToString() != strB.ToString())
                            throw new InvalidOperationException(strInvalidFileMessage);

                        blnIsValidFile = true;
                    }
                }
                // A workbook with no account-named sheet is rejected, even if no other check
                // failed.
                if (!blnIsValidFile)
                {
                    throw new InvalidOperationException(strInvalidFileMessage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method checks if the specified file is properly formatted for either an import or save as operation
        /// </summary>
        /// <param name="tb_FileLocation">The location of the file to check</param>
        /// <param name="blnCheckExcelFormat">Whether or not we expect to import this file</param>
        /// <returns>true if the file is acceptible, false otherwise</returns>
        private bool CheckFile(TextBox tb_FileLocation, bool blnCheckExcelFormat = false)
        {
            // is a file name set at all?
            if (tb_FileLocation.Text == "")
            {
                MessageBox.Show("Please select a Unit Rate File name and location.", m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.CancelWindowClosing = true;
                return false;
            }

            try
            {
                // if we have a localized patch, ready for import...
                if (!Path.IsPathRooted(tb_FileLocation.Text))
                {
                    string strFullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (!strFullPath.EndsWith("\\"))
                    {
                        strFullPath = strFullPath + "\\";
                    }
                    strFullPath = strFullPath + tb_FileLocation.Text;

                    // append the file extension, if we didn't specify one...
                    if (Path.GetExtension(strFullPath).Length == 0)
                    {
                        strFullPath = strFullPath + ".xlsx";
                    }
                    tb_FileLocation.Text = strFullPath;
                }
                else // we have a path to the file...
                {
                    string strFullPath = tb_FileLocation.Text;

                    // append the file extension, if we didn't specify one...
                    if (Path.GetExtension(strFullPath).Length == 0)
                    {
                        strFullPath = strFullPath + ".xlsx";
                        tb_FileLocation.Text = strFullPath;
                    }
                }

                string strFileName = Path.GetFileNameWithoutExtension(tb_FileLocation.Text);
                string strExt = Path.GetExtension(tb_FileLocation.Text);

                // Only .xlsx is accepted, since the file is both created from and checked against
                // the xlsx template.
                if (strFileName == string.Empty || strExt != ".xlsx")
                {
                    this.CancelWindowClosing = true;
                    throw new InvalidOperationException(@"Please specify a valid .xlsx file name for the Unit Rate File.");
                }
                FileInfo fileInfo = new FileInfo(tb_FileLocation.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_strMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The field is set directly, so the temp file is not rewritten here.
            m_strUnitRateExcelInputFile = tb_FileLocation.Text;

            if (blnCheckExcelFormat)
            {
                return CheckExcelFormat(tb_FileLocation);
            }

            return true;
        }

        /// <summary>
        /// Internal method to determine whether or not excel is installed on this machine
        /// </summary>
        public bool IsExcelPresent()
        {
            try
            {
                // An already running Excel is reused first and kept in m_App. A new instance is
                // started only if none is found, and is released again, which closes it.
                m_App = (Excel.Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch (Exception)
            {
                try
                {
                    // active object failed, lets try instantiating a new one...
                    Type appType = Type.GetTypeFromProgID("Excel.Application", true);
                    m_App = Activator.CreateInstance(appType);
                    Marshal.ReleaseComObject(m_App);
                    m_App = null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
    
}
