/*
 * Reads a fixed-width text report whose first line is a header and whose later lines are line
 * items. GetCOAType, GetEvaluationModeBasis and UserIndexingStatus each reread the first line into
 * the shared m_strHeader and search it for markers, returning a default when the file is absent.
 * GetData skips the header and cuts every item line into columns. It takes descriptions from an
 * EPROJID file in the same directory when that file yields a map, and it loads the rows into a new
 * UnitRateData. HasAdjustedItems scans the same item lines for an adjusted flag.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;

namespace DetailedEstimatingApp
{
    class RawReportFile
    {
        /// <summary>
        /// The header of the file last read. Each header method reads it again from the file it is
        /// given.
        /// </summary>
        static string m_strHeader = null;
        public enum COA_Type
        {
            Default = 1,
            Indexing,
            Reporting
        }
        public enum Evaluation_Mode_Basis { N = 1, P, C, S };
        static Dictionary <int, string> dictCOAMap;

        /// <summary>
        /// Throws FileNotFoundException when the file is absent; otherwise it keeps only the first
        /// line, which is null for an empty file.
        /// </summary>
        static void ReadFileHeader(string strFileName)
        {
            FileInfo Info = new FileInfo(strFileName);
            if (!Info.Exists) throw new FileNotFoundException();

            using (StreamReader stream = new StreamReader(strFileName))
            {
                m_strHeader = stream.ReadLine();
            }
        }

        public static bool Exists(string strFileName)
        {
            FileInfo Info = new FileInfo(strFileName);
            return Info.Exists;
        }

        public static COA_Type GetCOAType(string strFileName)
        {
            COA_Type eCOAType = COA_Type.Default;

            if (!Exists(strFileName)) return eCOAType;

            ReadFileHeader(strFileName);

            // INDCOA is checked first, so a header holding both markers reports Indexing, and one
            // holding neither stays Default.
            if (m_strHeader.Contains("INDCOA"))
            {
                eCOAType = COA_Type.Indexing;
            }
            else if (m_strHeader.Contains("REPCOA"))
            {
                eCOAType = COA_Type.Reporting;
            }

            return eCOAType;
        }

        public static Evaluation_Mode_Basis GetEvaluationModeBasis(string strFileName)
        {
            int nIndex = 0;
            Evaluation_Mode_Basis eBasis = Evaluation_Mode_Basis.N;

            if (!Exists(strFileName)) return eBasis;

            ReadFileHeader(strFileName);

            // If EVAL_MODE= is absent, or a parse fails, the basis stays N.
            nIndex = m_strHeader.IndexOf("EVAL_MODE=");
            if (nIndex < 0) return eBasis;
            try
            {
                // Only the single character right after the ten-character marker is parsed,
                // case-insensitively, so "EVAL_MODE=p" gives P. A marker at the very end of the
                // header puts the index out of range, and the catch turns that into N.
                eBasis = (Evaluation_Mode_Basis)Enum.Parse(typeof(Evaluation_Mode_Basis), m_strHeader[nIndex + 10].ToString(), true);
            }
            catch { }

            return eBasis;
        }

        public static bool UserIndexingStatus(string strFileName)
        {
            // A missing file reports false, while an existing file whose header lacks
            // INDEXING=NONE reports true.
            bool blnIndexed = true;

            if (!Exists(strFileName)) return false;

            ReadFileHeader(strFileName);

            // If the indexing section of the header is "NONE" user indexing was turned off
            if (m_strHeader.Contains("INDEXING=NONE"))
            {
                blnIndexed = false;
            }

            return blnIndexed;
        }

        /// <summary>
        /// Maps the number in columns 0–7 of each EPROJID line to the trimmed description in
        /// columns 9–32, so each line must be at least 33 characters long. A repeated number keeps
        /// the description from its last line. Returns true only when more than one entry was read,
        /// so a file with a single entry counts as no map.
        /// </summary>
        private static bool BuildCOAMap(string strProjectDir)
        {
            string strFilePath = strProjectDir + "\\EPROJID";
            if (!Exists(strFilePath)) return false;

            dictCOAMap = new Dictionary<int, string>();

            using (StreamReader stream = new StreamReader(strFilePath))
            {
                string strLine;
                while ((strLine = stream.ReadLine()) != null)
                {
                    int nCoaNum = int.Parse(strLine.Substring(0, 8));
                    string strCoaDesc = strLine.Substring(9, 24).Trim();
                    try
                    {
                        dictCOAMap.Add(nCoaNum, strCoaDesc);
                    }
                    catch (ArgumentException)
                    {
                        dictCOAMap[nCoaNum] = strCoaDesc;
                    }
                }
            }

            if (dictCOAMap.Count > 1) return true;

            return false;
        }

        public static DataSet GetData(string strFileName)
        {
            UnitRateData LineItems = new UnitRateData();

            // Only the report's directory is passed, so EPROJID must sit beside the report; when
            // no map is built, every description comes from the line itself.
            bool blnCOASuccess = BuildCOAMap((new FileInfo(strFileName)).DirectoryName);

            using (StreamReader stream = new StreamReader(strFileName))
            {
                string strLine;
                double result;

                UnitRateData.Account eAccountType = UnitRateData.Account.Piping;

                // Store columns in this list in this order, then we can just add them all to the DataTable
                List<object> RowData = new List<object>();
                strLine = stream.ReadLine();
                while ((strLine = stream.ReadLine()) != null)
                {
                    // Offsets are fixed, and the last field needs a line of at least 199
                    // characters. RowData holds, by index, contractor number, account digit, COA,
                    // subcode, COA description, item description, material symbol, UOM, material
                    // cost, man hours, adjusted flag, contractor name, pipe diameter, unit weight,
                    // unit weight cost and quantity.
                    RowData.Clear();
                    RowData.Add(Int32.Parse(strLine.Substring(0, 2)));
                    RowData.Add(Int32.Parse(strLine.Substring(3, 1)));
                    RowData.Add(Int32.Parse(strLine.Substring(5, 8)));
                    RowData.Add(strLine.Substring(14, 3).Trim());
                    if (blnCOASuccess)
                    {
                        try
                        {
                            // A COA that is not in the map throws KeyNotFoundException, and the
                            // catch falls back to the description on the line.
                            RowData.Add(dictCOAMap[(int)RowData[2]]);
                        }
                        catch
                        {
                            RowData.Add(strLine.Substring(18, 24).Trim());
                        }
                    }
                    else
                    {
                        RowData.Add(strLine.Substring(18, 24).Trim());
                    }
                    RowData.Add(strLine.Substring(43, 28).Trim());
                    RowData.Add(strLine.Substring(72, 5).Trim());
                    RowData.Add(strLine.Substring(78, 8).Trim());
                    RowData.Add(Double.Parse(strLine.Substring(87, 15)));
                    RowData.Add(Double.Parse(strLine.Substring(103, 15)));
                    RowData.Add(strLine.Substring(119, 4).Trim());
                    RowData.Add(strLine.Substring(124, 24).Trim());
                    // The pipe diameter and both weight fields are optional, so a blank or
                    // unparsable value becomes 0.0 instead of failing the line, unlike the costs
                    // and quantity, which use Parse.
                    if (Double.TryParse(strLine.Substring(149, 8), out result))
                    {
                        RowData.Add(result);
                    }
                    else
                    {
                        RowData.Add(0.0);
                    }
                    if (Double.TryParse(strLine.Substring(158, 12), out result))
                    {
                        RowData.Add(result);
                    }
                    else
                    {
                        RowData.Add(0.0);
                    }
                    if (Double.TryParse(strLine.Substring(171, 12), out result))
                    {
                        RowData.Add(result);
                    }
                    else
                    {
                        RowData.Add(0.0);
                    }
                    RowData.Add(Double.Parse(strLine.Substring(184, 15)));

                    if (RowData[11].ToString() == "PROJECT")
                    {
                        RowData[11] = "ALL";
                    }

                    // The one-digit code is parsed as the enum's numeric value, so 2 gives Piping
                    // and 8 gives Paint. A digit outside 2–8 still parses, but AddRow then returns
                    // false and the line is not loaded.
                    eAccountType = (UnitRateData.Account)Enum.Parse(typeof(UnitRateData.Account), RowData[1].ToString(), true);

                    LineItems.AddRow("IGNORE", (string)RowData[11], (int)RowData[0], eAccountType, (int)RowData[2], (string)RowData[3],
                        (string)RowData[4], (string)RowData[5], string.Empty, (string)RowData[6], string.Empty, (double)RowData[15],
                        (string)RowData[7], (double)RowData[8], string.Empty, (double)RowData[9], string.Empty, (string)RowData[10],
                        (double)RowData[12], (double)RowData[13], (double)RowData[14], string.Empty, "NO");
                }
            }
            return LineItems.GetDataSet();
        }

        public static bool HasAdjustedItems(string strFileName)
        {
            bool blnResult = false;
            if (!Exists(strFileName)) return blnResult;

            using (StreamReader stream = new StreamReader(strFileName))
            {
                string strLine;
                stream.ReadLine();
                // The loop stops at the first line whose columns 119–122 trim to YES.
                while ((strLine = stream.ReadLine()) != null && !blnResult)
                {
                    if (strLine.Substring(119, 4).Trim() == "YES")
                    {
                        blnResult = true;
                    }
                }
            }
            return blnResult;
        }
    }
}
