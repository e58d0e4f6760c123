/*
 * Collects per-row errors and warnings in two tables of one DataSet, each entry recording an
 * account name and a row number. Entries come in through AddError and AddWarning. IsEmpty tells
 * whether anything was recorded, and GetErrors totals both tables per account.
 */
using System;
using System.Data;
using System.Linq;

namespace DetailedEstimatingApp
{
    public class UnitRateError
    {
        private DataTable m_dtError;
        private DataTable m_dtWarning;
        private DataSet m_data;

        public UnitRateError()
        {
            m_data = new DataSet("Errors/Warnings");
            m_dtError = new DataTable("Errors");
            m_dtError.Columns.Add("Account Type", typeof(string));
            m_dtError.Columns.Add("Row Number", typeof(int));
            m_dtError.Columns.Add("Error Message", typeof(string));
            m_dtWarning = new DataTable("Warnings");
            m_dtWarning.Columns.Add("Account Type", typeof(string));
            m_dtWarning.Columns.Add("Row Number", typeof(int));
            m_dtWarning.Columns.Add("Warning Message", typeof(string));
            m_data.Tables.Add(m_dtError);
            m_data.Tables.Add(m_dtWarning);
        }

        public void AddError(string strAccount, int nRow, string strErrorMessage)
        {
            DataRow NewRow = m_dtError.NewRow();
            NewRow["Account Type"] = strAccount;
            NewRow["Row Number"] = nRow;
            NewRow["Error Message"] = strErrorMessage;
            m_dtError.Rows.Add(NewRow);
        }
        public void AddWarning(string strAccount, int nRow, string strWarningMessage)
        {
            DataRow NewRow = m_dtWarning.NewRow();
            NewRow["Account Type"] = strAccount;
            NewRow["Row Number"] = nRow;
            NewRow["Warning Message"] = strWarningMessage;
            m_dtWarning.Rows.Add(NewRow);
        }

        public DataSet GetReportData()
        {
            return m_data;
        }

        /// <summary>
        /// DataSet.Clear removes the rows of both tables but keeps their columns, so the object can
        /// be reused.
        /// </summary>
        public void Clear()
        {
            m_data.Clear();
        }

        public Boolean IsEmpty()
        {
            Boolean blnEmpty = true;
            int nCount = 0;

            nCount += m_dtError.Rows.Count;
            nCount += m_dtWarning.Rows.Count;

            if (nCount > 0)
            {
                blnEmpty = false;
            }

            return blnEmpty;
        }

        /// <summary>
        /// Returns one count per account, errors and warnings together, in enum order. The span 8 −
        /// 2 + 1 gives 7 slots, and slot i takes the name of value i + 2, so slot 0 is Piping.
        /// Names match case-insensitively, so entries stored as PIPING still count. Entries under
        /// an empty or unknown account name appear in no slot.
        /// </summary>
        public string[] GetErrors()
        {
            int nSum;
            int nAccountCount = (int)UnitRateData.Account.Paint - (int)UnitRateData.Account.Piping + 1;
            string[] strErrors = new string[nAccountCount];
            for (int i = 0; i < nAccountCount; i++)
            {
                string strAccount = Enum.GetName(typeof(UnitRateData.Account), (i + (int)UnitRateData.Account.Piping));

                nSum = 0;
                nSum += m_dtError.AsEnumerable().Where(r => r.Field<string>("Account Type").Equals(strAccount, StringComparison.InvariantCultureIgnoreCase)).Count();
                nSum += m_dtWarning.AsEnumerable().Where(r => r.Field<string>("Account Type").Equals(strAccount, StringComparison.InvariantCultureIgnoreCase)).Count();
                strErrors[i] = nSum.ToString();
            }
            return strErrors;
        }
    }
}
