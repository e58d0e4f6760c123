/*
 * Holds line items in a DataSet with one table per account type plus a Summary table, and all of
 * these tables share the same 24 columns. Rows come in through the named-parameter AddRow, which
 * fills nulls with empty strings and passes an object array to the array overload. That overload
 * replaces the account value with its upper-case name and files the row under its account and in
 * Summary. GetDataSet hands out the live DataSet, so callers read and edit these tables directly.
 */
using System;
using System.Linq;
using System.Data;

namespace DetailedEstimatingApp
{
    class UnitRateData
    {
        private DataSet m_data;
        private DataTable m_dtPiping;
        private DataTable m_dtCivil;
        private DataTable m_dtSteel;
        private DataTable m_dtInstrumentation;
        private DataTable m_dtElectrical;
        private DataTable m_dtInsulation;
        private DataTable m_dtPaint;
        private DataTable m_dtSummary;
        /// <summary>
        /// Column count of the last table built; every table has the same count, and the array
        /// overload of AddRow checks row length against it.
        /// </summary>
        int m_nColCount;
        /// <summary>
        /// Values run from Piping = 2 to Paint = 8, and these numbers are the account codes the
        /// report file and the binary file carry.
        /// </summary>
        public enum Account
        {
            Piping = 2,
            Civil,
            Steel,
            Instrumentation,
            Electrical,
            Insulation,
            Paint
        }

        private DataTable CreateTable(string strTableName)
        {
            // Column order matters because AddRow fills rows by position, so the array overload's
            // indexes, such as 3 for Account Type, follow this order.
            DataTable dtTable = new DataTable(strTableName);
            dtTable.Columns.Add("Action", typeof(string));
            dtTable.Columns.Add("Contractor Name", typeof(string));
            dtTable.Columns.Add("Contractor Number", typeof(int));
            dtTable.Columns.Add("Account Type", typeof(string));
            dtTable.Columns.Add("COA", typeof(int));
            dtTable.Columns.Add("COA Subcode", typeof(string));
            dtTable.Columns.Add("COA Description", typeof(string));
            dtTable.Columns.Add("System Item Description", typeof(string));
            dtTable.Columns.Add("New Item Description", typeof(string));
            dtTable.Columns.Add("System Material Symbol", typeof(string));
            dtTable.Columns.Add("New Material Symbol", typeof(string));
            dtTable.Columns.Add("Quantity", typeof(double));
            dtTable.Columns.Add("UOM", typeof(string));
            dtTable.Columns.Add("System Unit Material Cost", typeof(double));
            dtTable.Columns.Add("New Unit Material Cost", typeof(string));
            dtTable.Columns.Add("System Unit Man Hours", typeof(double));
            dtTable.Columns.Add("New Unit Man Hours", typeof(string));
            dtTable.Columns.Add("Adjusted", typeof(string));
            dtTable.Columns.Add("Pipe Diameter", typeof(double));
            dtTable.Columns.Add("Unit Weight", typeof(double));
            dtTable.Columns.Add("System Unit Weight Cost", typeof(double));
            dtTable.Columns.Add("New Unit Weight Cost", typeof(string));
            dtTable.Columns.Add("Updated", typeof(string));
            dtTable.Columns.Add("Row Number", typeof(int));
            m_nColCount = dtTable.Columns.Count;
            return dtTable;
        }

        public UnitRateData()
        {
            m_data = new DataSet("Unit Rate Data");
            m_dtPiping = CreateTable("Piping");
            m_data.Tables.Add(m_dtPiping);
            m_dtCivil = CreateTable("Civil");
            m_data.Tables.Add(m_dtCivil);
            m_dtSteel = CreateTable("Steel");
            m_data.Tables.Add(m_dtSteel);
            m_dtInstrumentation = CreateTable("Instrumentation");
            m_data.Tables.Add(m_dtInstrumentation);
            m_dtElectrical = CreateTable("Electrical");
            m_data.Tables.Add(m_dtElectrical);
            m_dtInsulation = CreateTable("Insulation");
            m_data.Tables.Add(m_dtInsulation);
            m_dtPaint = CreateTable("Paint");
            m_data.Tables.Add(m_dtPaint);
            m_dtSummary = CreateTable("Summary");
            m_data.Tables.Add(m_dtSummary);
        }

        public DataSet GetDataSet()
        {
            return m_data;
        }

        /// <summary>
        /// Null strings become empty strings, so string columns never hold DBNull and casts such as
        /// (string)r["Action"] work. AccountType goes in as the enum value, which the array
        /// overload casts back.
        /// </summary>
        public bool AddRow(string Action, string ContractorName, int ContractorNumber, Account AccountType, int COA,
           string COASubcode, string COADescription, string SystemItemDescription, string NewItemDescription,
           string SystemMaterialSymbol, string NewMaterialSymbol, double Quantity, string UOM, double SystemUnitMaterialCost,
           string NewUnitMaterialCost, double SystemUnitManHours, string NewUnitManHours, string Adjusted, double PipeDiameter,
           double UnitWeight, double SystemUnitWeightCost, string NewUnitWeightCost, string Updated, int RowNumber = -1)
        {
            object[] row = new object[]
                { Action ?? string.Empty, ContractorName ?? string.Empty, ContractorNumber, AccountType, COA, COASubcode ?? string.Empty,
                COADescription ?? string.Empty, SystemItemDescription ?? string.Empty, NewItemDescription ?? string.Empty,
                SystemMaterialSymbol ?? string.Empty, NewMaterialSymbol ?? string.Empty, Quantity, UOM ?? string.Empty,
                SystemUnitMaterialCost, NewUnitMaterialCost ?? string.Empty, SystemUnitManHours, NewUnitManHours ?? string.Empty,
                Adjusted ?? string.Empty, PipeDiameter, UnitWeight, SystemUnitWeightCost, NewUnitWeightCost ?? string.Empty,
                Updated ?? string.Empty, RowNumber
            };
            return AddRow(row);
        }

        /// <summary>
        /// Returns false and adds nothing when the array length differs from the column count or
        /// the account is not one of the seven named values.
        /// </summary>
        public bool AddRow(object[] row)
        {
            if (row.Count() != m_nColCount)
            {
                return false;
            }

            // Another application may create the binary file. As such, we can't count on the
            // Account enum being the same. Instead convert the string using the binary file enum...
            Account eAccountType = (Account)row[3];

            // ...and then changed the string to just be all upper case. That way the values in this datatable are all
            // consistent.
            row[3] = eAccountType.ToString().ToUpper();

            // The name overwrites row[3] in the caller's array before any match, so a rejected row
            // also comes back changed. An undefined value such as 9 becomes "9" and falls through
            // to the final else.
            if (eAccountType == Account.Piping)
            {
                m_dtPiping.Rows.Add(row);
            }
            else if (eAccountType == Account.Civil)
            {
                m_dtCivil.Rows.Add(row);
            }
            else if (eAccountType == Account.Steel)
            {
                m_dtSteel.Rows.Add(row);
            }
            else if (eAccountType == Account.Instrumentation)
            {
                m_dtInstrumentation.Rows.Add(row);
            }
            else if (eAccountType == Account.Electrical)
            {
                m_dtElectrical.Rows.Add(row);
            }
            else if (eAccountType == Account.Insulation)
            {
                m_dtInsulation.Rows.Add(row);
            }
            else if (eAccountType == Account.Paint)
            {
                m_dtPaint.Rows.Add(row);
            }
            else
            {
                return false;
            }
            // Rows.Add builds a new DataRow from the values each time, so the account table and
            // Summary hold two separate rows, and an edit to one does not show in the other.
            m_dtSummary.Rows.Add(row);
            return true;
        }
    }
}
