/*
 * Writes the CHANGE and DELETE rows of a UnitRateData Summary table to a binary file made of an
 * 8-byte header and one fixed-size record per row. Create walks the rows, turns each field into a
 * fixed-width ASCII string or a 4-byte number, and buffers the bytes. Problems go into the
 * caller's UnitRateError, which Create stores in the static m_Err so that
 * CreateNullTerminatedString can add truncation warnings there. The file is written only after
 * every row has been processed.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;

namespace DetailedEstimatingApp
{
    class UnitRateBinaryFile
    {
        private static string m_strTruncatedCharWarning = "{0} has been truncated to {1} characters.";
        private static string m_strTruncatedDigitWarning = "{0} exceeds the maximum allowed value of {1} significant digits.";
        /// <summary>
        /// Shared with CreateNullTerminatedString, which writes its warnings here; it holds
        /// whatever error object the latest Create call received.
        /// </summary>
        static UnitRateError m_Err;

        public static void Create(string strFileName, string strCurrencySymbol, string strProjectUOM, UnitRateData LineItems, ref UnitRateError Err)
        {
            DataTable dtSummary = LineItems.GetDataSet().Tables["Summary"];
            ASCIIEncoding encoding = new ASCIIEncoding();
            List<byte> listRows = new List<byte>();
            m_Err = Err;
            bool blnDelete;

            string strAccountType = string.Empty;
            UnitRateData.Account eAccountType;
            string strNewItemDescription;
            string strNewSymMat;
            int nRowNumber = 0;

            // A row that throws adds nothing to the buffer, because every conversion happens
            // before the byte-append block. The exception becomes one error entry under the
            // current account name and row number.
            foreach (DataRow r in dtSummary.Rows)
            {
                try
                {
                    blnDelete = false;
                    strAccountType = (string)r["Account Type"];

                    // Summary stores the account as an upper-case name such as PIPING, which
                    // TryParse matches case-insensitively. A row whose name does not parse is
                    // skipped without any error or warning.
                    if (Enum.TryParse(strAccountType, true, out eAccountType))
                    {
                        // Rows marked IGNORE, or with any other action, are passed over.
                        if ((string)r["Action"] != "CHANGE" && (string)r["Action"] != "DELETE") continue;
                        if ((string)r["Action"] == "DELETE") blnDelete = true;
                        int nContractorNumber = (int)r["Contractor Number"];
                        int nAccountType = (int)eAccountType;
                        int nCOA = (int)r["COA"];
                        nRowNumber = (int)r["Row Number"];
                        // Each text field is fixed width including its terminating null, so a
                        // 25-byte field holds at most 24 characters.
                        string strContractor = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["Contractor Name"], 25);
                        string strSubcode = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["COA Subcode"], 4);
                        string strCOADescription = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["COA Description"], 25);
                        string strSystTruncatedItemDescription = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["System Item Description"], 29);
                        strNewItemDescription = (string)r["New Item Description"];
                        // The new description is cut to 27 characters, one fewer than its 29-byte
                        // field could hold, so the helper call that follows never truncates it
                        // again.
                        if (strNewItemDescription.Length > 27)
                        {
                            m_Err.AddWarning(strAccountType, nRowNumber, string.Format(m_strTruncatedCharWarning, strNewItemDescription, 27));
                            strNewItemDescription = strNewItemDescription.Substring(0, 27);
                        }
                        string strNewTruncatedItemDescription = CreateNullTerminatedString(strAccountType, nRowNumber, strNewItemDescription, 29);
                        string strSystSymMat = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["System Material Symbol"], 6);
                        strNewSymMat = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["New Material Symbol"], 6);
                        string strUOM = CreateNullTerminatedString(strAccountType, nRowNumber, (string)r["UOM"], 9);

                        if (blnDelete == true)
                        {
                            // Row 0 is passed here because neither value is long enough to raise a
                            // warning.
                            strNewTruncatedItemDescription = CreateNullTerminatedString(strAccountType, 0, "DELETE", 29);
                            strNewSymMat = CreateNullTerminatedString(strAccountType, 0, string.Empty, 6);
                        }

                        float fSystUnitCost = Convert.ToSingle((double)r["System Unit Material Cost"]);
                        float fSystUnitMH = Convert.ToSingle((double)r["System Unit Man Hours"]);

                        string strNullChecked = ((string)r["New Unit Material Cost"]);
                        float fUnitCost;
                        if (string.IsNullOrWhiteSpace(strNullChecked) | blnDelete)
                        {
                            // There is no material cost for this item - set to -999 as specified by file format.
                            fUnitCost = (float)-999.0;
                        }
                        else
                        {
                            // A value over 15 characters is cut to its first 15 with a warning.
                            // Convert.ToSingle then parses it with the current culture and throws
                            // on text that is not a number, which ends the row in the catch.
                            if (strNullChecked.Length > 15)
                            {
                                m_Err.AddWarning(strAccountType, nRowNumber, string.Format(m_strTruncatedDigitWarning, strNullChecked, 14));
                                strNullChecked = strNullChecked.Substring(0, 15);
                            }
                            fUnitCost = Convert.ToSingle(strNullChecked);
                            // A negative entry is also written as the -999 marker, so -5 and a
                            // blank field produce the same bytes.
                            if (fUnitCost < 0)
                            {
                                fUnitCost = (float)-999.0;
                            }
                        }
                        strNullChecked = ((string)r["New Unit Man Hours"]);
                        float fUnitMH;
                        if (string.IsNullOrWhiteSpace(strNullChecked) | blnDelete)
                        {
                            // There are no man hours for this item - set to -999 as specified by file format.
                            fUnitMH = (float)-999.0;
                        }
                        else
                        {
                            if (strNullChecked.Length > 15)
                            {
                                m_Err.AddWarning(strAccountType, nRowNumber, string.Format(m_strTruncatedDigitWarning, strNullChecked, 14));
                                strNullChecked = strNullChecked.Substring(0, 15);
                            }
                            // Man hours follow the same 15-character limit and -999 marker as the
                            // material cost.
                            fUnitMH = Convert.ToSingle(strNullChecked);
                            if (fUnitMH < 0)
                            {
                                fUnitMH = (float)-999.0;
                            }
                        }

                        /*
                         * If a new unit weight cost is given, the material cost per unit
                         * field is populated from the weight cost per unit instead.
                        */
                        if (nAccountType == (int)UnitRateData.Account.Piping && !blnDelete)
                        {
                            // For piping, a non-negative weight cost times a positive unit weight
                            // replaces the material cost. For example, 2.5 × 4.0 writes 10.0. A
                            // zero unit weight, or a deleted row, leaves the earlier cost untouched.
                            strNullChecked = ((string)r["New Unit Weight Cost"]);
                            if (!string.IsNullOrWhiteSpace(strNullChecked))
                            {
                                // The weight cost allows 12 characters rather than 15.
                                if (strNullChecked.Length > 12)
                                {
                                    m_Err.AddWarning(strAccountType, nRowNumber, string.Format(m_strTruncatedDigitWarning, strNullChecked, 11));
                                    strNullChecked = strNullChecked.Substring(0, 12);
                                }
                                float fNewUnitWeightCost = Convert.ToSingle(strNullChecked);

                                if (fNewUnitWeightCost >= 0)
                                {
                                    float fUnitWeight = Convert.ToSingle((double)r["Unit Weight"]);
                                    if (fUnitWeight > 0)
                                    {
                                        fUnitCost = fNewUnitWeightCost * fUnitWeight;
                                    }
                                }
                            }
                        }

                        // Each record is 153 bytes: contractor number 4, contractor 25, account 4,
                        // COA 4, subcode 4, COA description 25, system description 29, system
                        // symbol 6, UOM 9, new description 29, new symbol 6, unit cost 4 and man
                        // hours 4. The numbers use BitConverter's machine byte order, and ASCII
                        // gives one byte per character, so each string's byte count equals its
                        // length.
                        listRows.AddRange(BitConverter.GetBytes(nContractorNumber));
                        listRows.AddRange(encoding.GetBytes(strContractor));
                        listRows.AddRange(BitConverter.GetBytes(nAccountType));
                        listRows.AddRange(BitConverter.GetBytes(nCOA));
                        listRows.AddRange(encoding.GetBytes(strSubcode));
                        listRows.AddRange(encoding.GetBytes(strCOADescription));
                        listRows.AddRange(encoding.GetBytes(strSystTruncatedItemDescription));
                        listRows.AddRange(encoding.GetBytes(strSystSymMat));
                        listRows.AddRange(encoding.GetBytes(strUOM));
                        listRows.AddRange(encoding.GetBytes(strNewTruncatedItemDescription));
                        listRows.AddRange(encoding.GetBytes(strNewSymMat));
                        listRows.AddRange(BitConverter.GetBytes(fUnitCost));
                        listRows.AddRange(BitConverter.GetBytes(fUnitMH));
                    }
                }
                catch (Exception e)
                {
                    m_Err.AddError(strAccountType, nRowNumber, "Exception: " + e.Message);
                }
            }
            
            // With no record buffered, no file is created and any existing file is left as it was;
            // otherwise FileMode.Create replaces it.
            if (listRows.Count > 0)
            {
                FileStream fileStream = new FileStream(strFileName, FileMode.Create, FileAccess.Write);
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);

                // The header is the currency symbol and then the project UOM, 4 bytes each, which
                // means up to 3 characters plus a null. Their truncation records no warning.
                string strCurrency = CreateNullTerminatedString(string.Empty, 0, strCurrencySymbol, 4, false);
                string strUOM = CreateNullTerminatedString(string.Empty, 0, strProjectUOM, 4, false);
                binaryWriter.Write(encoding.GetBytes(strCurrency));
                binaryWriter.Write(encoding.GetBytes(strUOM));

                byte[] byteArrayRows = listRows.ToArray();
                binaryWriter.Write(byteArrayRows);

                binaryWriter.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// Returns exactly totalBytes characters. Shorter input is space-padded to totalBytes − 1
        /// and null-terminated, so "ABC" with 6 gives ABC, two spaces and a null. Input of length
        /// totalBytes or more keeps its first totalBytes − 1 characters and records a warning when
        /// blnWarnings is set.
        /// </summary>
        private static string CreateNullTerminatedString(string strAccountType, int nRow, string strInput, int totalBytes, bool blnWarnings = true)
        {
            string strOutput;
            if (strInput.Length >= totalBytes)
            {
                strOutput = strInput.Substring(0, totalBytes - 1) + '\0';
                if (blnWarnings == true)
                {
                    m_Err.AddWarning(strAccountType, nRow, string.Format(m_strTruncatedCharWarning, strInput, totalBytes - 1));
                }
            }
            else
            {
                strOutput = strInput.PadRight(totalBytes - 1) + '\0';
            }

            return strOutput;
        }

        public static bool Exists(string strFileName)
        {
            FileInfo Info = new FileInfo(strFileName);
            return Info.Exists;
        }
    }
}
