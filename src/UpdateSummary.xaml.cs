/*
 * Shows a per-account summary of an update or an add of a unit rate file, built once in the
 * constructor from a table of counts and an error object. The rows come in a fixed order, Piping,
 * Civil, Steel, Instrumentation, Electrical, Insulation and Paint, matching indexes 0 to 6 of both
 * inputs. The blnAddToProject flag chooses the title, the column headers, the status note, and
 * whether the error column shows zeros or the error object's text. The status bar appears only
 * when no count is positive or errors exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace DetailedEstimatingApp
{
    /// <summary>
    /// Interaction logic for UpdateSummary.xaml
    /// </summary>
    public partial class UpdateSummary : Window
    {
        /// <summary>
        /// Each property is bound by position to one grid column: the account name, then the two
        /// counts from updateStats, then the error text.
        /// </summary>
        public struct ListViewRowData
        {
            public string AccountType { get; set; }

            public int Column1 { get; set; }
            public int Column2 { get; set; }
            public string Column3 { get; set; }
        }

        /// <summary>
        /// updateStats needs at least 7 rows and 2 columns. In add mode Err.GetErrors must return
        /// at least 7 entries, otherwise the row indexing below throws.
        /// </summary>
        public UpdateSummary(double winParentLeft, double winParentTop,
             int[,] updateStats, UnitRateError Err, bool blnAddToProject = false)
                    {
            InitializeComponent();

            // Offsets the window from the parent, e.g. a parent at (100, 200) places this window
            // at (120, 240).
            Left = winParentLeft + 20;
            Top = winParentTop + 40;

            statusBar.Visibility = Visibility.Hidden;
            string[] strErrors = new string[7];

            // Get the status bar text block.
            TextBlock txtBlkStatusBar = (TextBlock)((StatusBarItem)statusBar.Items[0]).Content;

            //// Query the data grid for any row that has data
            // so we can display the "no updates were found case".
            txtBlkStatusBar.Text = string.Empty;
            // A table holding only zeros or negatives counts as empty, so "nothing changed" is
            // reported.
            bool UpdateItemsEmpty = IsTableEmpty(updateStats);
            bool ErrorsFound = !Err.IsEmpty();

            // If we have no updates or we have errors to report,
            // then we need to display the action status bar
            if (UpdateItemsEmpty || ErrorsFound)
            {
                // Visibility is set here only; otherwise the bar stays hidden from above, even in
                // add mode where the text is always at least "Note:".
                statusBar.Visibility = Visibility.Visible;
            }

            // Get the column headers
            GridView gView = (GridView)listView1.View;
            // Headers are set by index, so the grid view needs at least four columns.
            gView.Columns[0].Header = "Account Type";

            if (blnAddToProject == false)
            {
                this.Title = "Unit Rate File - Update Summary";
                gView.Columns[1].Header = "New Line Items Added";
                gView.Columns[2].Header = "Existing Line Items Updated";
                gView.Columns[3].Header = "Errors/Warnings";

                if (UpdateItemsEmpty)
                {
                    txtBlkStatusBar.Text = "Note: The Unit Rate File was not updated because there are no new line items added or existing line items updated.";
                }

                // In update mode the Err contents are never shown; every error cell reads "0".
                for (int i = 0; i < 7; i++)
                    strErrors[i] = "0";
            }
            else
            {
                this.Title = "Unit Rate File - Add Summary";
                gView.Columns[1].Header = "Line Items Changed";
                gView.Columns[2].Header = "Line Items Deleted";
                gView.Columns[3].Header = "Errors/Warnings";

                // Both notes can be appended in turn, e.g. "Note: The Unit Rate File contains
                // Errors/Warnings. … The Unit Rate File was not added …" when errors exist and all
                // counts are zero.
                txtBlkStatusBar.Text = "Note:";
                if (ErrorsFound)
                {
                    txtBlkStatusBar.Text += " The Unit Rate File contains Errors/Warnings. " +
                        "Please check the \"Errors and Warnings\" worksheet in the Unit Rate File.";
                }
                if (UpdateItemsEmpty)
                {
                    txtBlkStatusBar.Text += " The Unit Rate File was not added to the project because there are no changed or deleted lines.";
                }

                // Get the error object and set up the errors instead of zeroing them out
                strErrors = Err.GetErrors();
            }

            // Add the rows to the listview with the column headers and data summaries
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Piping",
                Column1 = updateStats[0, 0],
                Column2 = updateStats[0, 1],
                Column3 = strErrors[0]
            });
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Civil",
                Column1 = updateStats[1, 0],
                Column2 = updateStats[1, 1],
                Column3 = strErrors[1]
            });
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Steel",
                Column1 = updateStats[2, 0],
                Column2 = updateStats[2, 1],
                Column3 = strErrors[2]
            });
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Instrumentation",
                Column1 = updateStats[3, 0],
                Column2 = updateStats[3, 1],
                Column3 = strErrors[3]
            });
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Electrical",
                Column1 = updateStats[4, 0],
                Column2 = updateStats[4, 1],
                Column3 = strErrors[4]
            });
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Insulation",
                Column1 = updateStats[5, 0],
                Column2 = updateStats[5, 1],
                Column3 = strErrors[5]
            });
            // Paint uses index 6, the last row of both inputs this window reads.
            listView1.Items.Add(new ListViewRowData
            {
                AccountType = "Paint",
                Column1 = updateStats[6, 0],
                Column2 = updateStats[6, 1],
                Column3 = strErrors[6]
            });
        }

        /// <summary>
        /// The foreach visits every cell of the 2-D array in row order and stops at the first
        /// positive value; an array with no cells returns true.
        /// </summary>
        private bool IsTableEmpty(int[,] table)
        {
            foreach (int n in table)
            {
                if (n > 0)
                    return false;
            }

            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Close this window
            this.Close();
        }
    }
}
