// Part of the stand-in for the spreadsheet and report library that src/UnitRateUtility.cs uses
// (namespaces FlexCel.Core, FlexCel.Report, FlexCel.XlsAdapter). That library is not served by
// any registry here; this replacement holds only the members the program calls and hands the
// file work on to ClosedXML. This file: the workbook, with sheets, rows and columns 1-based.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FlexCel.Core;

namespace FlexCel.XlsAdapter
{
    public class XlsFile
    {
        private static readonly byte[] OldBinarySignature = { 0xD0, 0xCF, 0x11, 0xE0 };

        private readonly bool m_AllowOverwritingFiles;
        private readonly List<TFlxFormat> m_Formats = new List<TFlxFormat>();
        private int m_ActiveSheet = 1;

        public XlsFile(bool allowOverwritingFiles)
        {
            m_AllowOverwritingFiles = allowOverwritingFiles;
            Workbook = new XLWorkbook();
            Workbook.AddWorksheet("Sheet1");
            m_Formats.Add(new TFlxFormat());
        }

        public XlsFile(string fileName, bool allowOverwritingFiles) : this(allowOverwritingFiles)
        {
            Open(fileName);
        }

        internal XLWorkbook Workbook { get; private set; }

        public TExcelFileFormat ExcelFileFormat { get; private set; } = TExcelFileFormat.v2007;

        public XlsProtection Protection
        {
            get { return new XlsProtection(this); }
        }

        public void Open(string fileName)
        {
            using (Stream file = File.OpenRead(fileName))
            {
                Open(file);
            }
        }

        /// <summary>
        /// Reads the whole stream. An old binary .xls file is recognised by its signature and
        /// opens with no sheets, so the caller can refuse it by its ExcelFileFormat.
        /// </summary>
        public void Open(Stream stream)
        {
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            byte[] start = new byte[OldBinarySignature.Length];
            data.Read(start, 0, start.Length);
            data.Position = 0;

            m_ActiveSheet = 1;
            if (start.SequenceEqual(OldBinarySignature))
            {
                ExcelFileFormat = TExcelFileFormat.v2003;
                Workbook = new XLWorkbook();
                return;
            }
            ExcelFileFormat = TExcelFileFormat.v2007;
            Workbook = new XLWorkbook(data);
            IXLWorksheet active = Workbook.Worksheets.FirstOrDefault(ws => ws.TabActive);
            if (active != null) m_ActiveSheet = active.Position;
        }

        public void Save(string fileName)
        {
            if (!m_AllowOverwritingFiles && File.Exists(fileName))
            {
                throw new IOException("The file '" + fileName + "' already exists.");
            }
            Workbook.SaveAs(fileName);
        }

        internal void Save(Stream stream)
        {
            Workbook.SaveAs(stream);
        }

        /// <summary>Setting it also makes that sheet the one a saved file opens on.</summary>
        public int ActiveSheet
        {
            get { return m_ActiveSheet; }
            set
            {
                IXLWorksheet sheet = Workbook.Worksheet(value);
                foreach (IXLWorksheet ws in Workbook.Worksheets) ws.TabSelected = false;
                sheet.TabSelected = true;
                sheet.SetTabActive();
                m_ActiveSheet = value;
            }
        }

        private IXLWorksheet Sheet
        {
            get { return Workbook.Worksheet(m_ActiveSheet); }
        }

        public string SheetName
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        public int SheetCount
        {
            get { return Workbook.Worksheets.Count; }
        }

        /// <summary>The last row of the active sheet that holds a value or formula.</summary>
        public int RowCount
        {
            get { return GetRowCount(m_ActiveSheet); }
        }

        public int GetRowCount(int sheet)
        {
            IXLRow last = Workbook.Worksheet(sheet).LastRowUsed(XLCellsUsedOptions.Contents);
            return last == null ? 0 : last.RowNumber();
        }

        /// <summary>The 1-based index of the named sheet, or -1 when there is none.</summary>
        public int GetSheetIndex(string sheetName, bool throwIfNotFound)
        {
            IXLWorksheet sheet;
            if (Workbook.TryGetWorksheet(sheetName, out sheet)) return sheet.Position;
            if (throwIfNotFound) throw new ArgumentException("There is no sheet named '" + sheetName + "'.");
            return -1;
        }

        public object GetCellValue(int row, int col)
        {
            return ReadCell(Sheet.Cell(row, col));
        }

        /// <summary>Reads a cell of any sheet. This replacement keeps no format index per cell, so xf is set to 0.</summary>
        public object GetCellValue(int sheet, int row, int col, ref int xf)
        {
            xf = 0;
            return ReadCell(Workbook.Worksheet(sheet).Cell(row, col));
        }

        /// <summary>Empty gives null, text a string, a number a double, a bool a bool, a formula a TFormula.</summary>
        private static object ReadCell(IXLCell cell)
        {
            if (cell.HasFormula) return new TFormula("=" + cell.FormulaA1);
            XLCellValue value = cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.DateTime: return value.GetDateTime().ToOADate();
                case XLDataType.TimeSpan: return value.GetTimeSpan().TotalDays;
                default: return value.ToString();
            }
        }

        /// <summary>
        /// Writes strings as text and numbers as numbers; a TFormula as a formula; an empty
        /// string or null leaves the cell empty.
        /// </summary>
        public void SetCellValue(int row, int col, object value)
        {
            WriteCell(Sheet.Cell(row, col), value);
        }

        internal static void WriteCell(IXLCell cell, object value)
        {
            if (value is TFormula formula)
            {
                cell.FormulaA1 = formula.Text.TrimStart('=');
                return;
            }
            switch (value)
            {
                case null:
                case DBNull _:
                    cell.Value = Blank.Value;
                    break;
                case string text:
                    cell.Value = text.Length == 0 ? (XLCellValue)Blank.Value : text;
                    break;
                case bool flag:
                    cell.Value = flag;
                    break;
                case DateTime date:
                    cell.Value = date;
                    break;
                case IConvertible number when !(value is char):
                    cell.Value = number.ToDouble(null);
                    break;
                default:
                    cell.Value = value.ToString();
                    break;
            }
        }

        public TFlxFormat GetDefaultFormat
        {
            get { return new TFlxFormat(); }
        }

        /// <summary>Keeps a copy of the format and returns its index for SetCellFormat.</summary>
        public int AddFormat(TFlxFormat format)
        {
            m_Formats.Add(new TFlxFormat
            {
                FillPattern = new TFlxFillPattern { Pattern = format.FillPattern.Pattern, FgColor = format.FillPattern.FgColor },
                Format = format.Format,
                HAlignment = format.HAlignment
            });
            return m_Formats.Count - 1;
        }

        /// <summary>Applies the fill, number format and horizontal alignment of a kept format to the range.</summary>
        public void SetCellFormat(int row1, int col1, int row2, int col2, int xf)
        {
            TFlxFormat format = m_Formats[xf];
            IXLStyle style = Sheet.Range(row1, col1, row2, col2).Style;
            style.Fill.BackgroundColor = format.FillPattern.Pattern == TFlxPatternStyle.Solid
                ? XLColor.FromArgb(format.FillPattern.FgColor.R, format.FillPattern.FgColor.G, format.FillPattern.FgColor.B)
                : XLColor.NoColor;
            style.NumberFormat.Format = format.Format;
            style.Alignment.Horizontal = format.HAlignment == THFlxAlignment.left ? XLAlignmentHorizontalValues.Left
                : format.HAlignment == THFlxAlignment.right ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.General;
        }

        public void AddDataValidation(TXlsCellRange range, TDataValidationInfo info)
        {
            IXLDataValidation validation = Sheet.Range(range.Top, range.Left, range.Bottom, range.Right).CreateDataValidation();
            string formula = info.FirstFormula.TrimStart('=');
            switch (info.ValidationType)
            {
                case TDataValidationDataType.List:
                    if (info.ExplicitList)
                    {
                        validation.List(string.Join(",", formula.Trim('"').Split('\0')), info.InCellDropDown);
                    }
                    else
                    {
                        validation.List(formula, info.InCellDropDown);
                    }
                    break;
                case TDataValidationDataType.TextLenght:
                    validation.TextLength.EqualOrLessThan(formula);
                    break;
                case TDataValidationDataType.Custom:
                    validation.Custom(formula);
                    break;
            }
            validation.IgnoreBlanks = info.IgnoreEmptyCells;
            validation.InCellDropdown = info.InCellDropDown;
            validation.ShowErrorMessage = info.ShowErrorBox;
            validation.ErrorTitle = info.ErrorBoxCaption;
            validation.ErrorMessage = info.ErrorBoxText;
        }

        /// <summary>
        /// Searches the range row by row, from the start cell on, for a cell whose text is the
        /// value (or holds it, when wholeCellContents is false). Returns null when none is found.
        /// </summary>
        public TCellAddress Find(object value, TXlsCellRange range, TCellAddress start, bool byRows, bool matchCase,
            bool searchInFormulas, bool wholeCellContents)
        {
            string wanted = Convert.ToString(value);
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int row = Math.Max(range.Top, start.Row); row <= range.Bottom; row++)
            {
                for (int col = row == start.Row ? Math.Max(range.Left, start.Col) : range.Left; col <= range.Right; col++)
                {
                    string text = Sheet.Cell(row, col).GetFormattedString();
                    if (wholeCellContents ? string.Equals(text, wanted, comparison) : text.IndexOf(wanted, comparison) >= 0)
                    {
                        return new TCellAddress(row, col);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts count rows at (row, col), as wide as the source range, shifting the cells below
        /// down, and gives the new rows the formats of the source range's first row.
        /// </summary>
        public void InsertAndCopyRange(TXlsCellRange sourceRange, int row, int col, int count, TFlxInsertMode insertMode)
        {
            if (count <= 0) return;
            int width = sourceRange.Right - sourceRange.Left + 1;
            int sourceRow = sourceRange.Top >= row ? sourceRange.Top + count : sourceRange.Top;
            Sheet.Range(row, col, row, col + width - 1).InsertRowsAbove(count);
            for (int r = row; r < row + count; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    Sheet.Cell(r, col + c).Style = Sheet.Cell(sourceRow, sourceRange.Left + c).Style;
                }
            }
        }

        /// <summary>Deletes count sheets, starting at the active one.</summary>
        public void DeleteSheet(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Workbook.Worksheet(m_ActiveSheet).Delete();
            }
            m_ActiveSheet = Math.Max(1, Math.Min(m_ActiveSheet, SheetCount));
        }

        /// <summary>Copies count sheets of another workbook, from sourceSheet on, into this one at destSheet.</summary>
        public void InsertAndCopySheets(int sourceSheet, int destSheet, int count, XlsFile sourceWorkbook)
        {
            for (int i = 0; i < count; i++)
            {
                IXLWorksheet source = sourceWorkbook.Workbook.Worksheet(sourceSheet + i);
                string name = source.Name;
                for (int n = 2; Workbook.Worksheets.Contains(name); n++) name = source.Name + " (" + n + ")";
                source.CopyTo(Workbook, name).Position = destSheet + i;
            }
        }
    }

    /// <summary>Protection of the active sheet of an XlsFile.</summary>
    public class XlsProtection
    {
        private readonly XlsFile m_File;

        internal XlsProtection(XlsFile file)
        {
            m_File = file;
        }

        public void SetSheetProtection(string password, TSheetProtectionOptions options)
        {
            IXLWorksheet sheet = m_File.Workbook.Worksheet(m_File.ActiveSheet);
            if (!options.Contents)
            {
                sheet.Unprotect(password);
                return;
            }
            IXLSheetProtection protection = sheet.Protect(password);
            if (!options.Objects) protection.AllowElement(XLSheetProtectionElements.EditObjects);
            if (!options.Scenarios) protection.AllowElement(XLSheetProtectionElements.EditScenarios);
        }
    }
}
