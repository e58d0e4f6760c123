// Part of the stand-in for the spreadsheet and report library that src/UnitRateUtility.cs uses
// (namespaces FlexCel.Core, FlexCel.Report, FlexCel.XlsAdapter). That library is not served by
// any registry here; this replacement holds only the members the program calls and hands the
// file work on to ClosedXML. This file: the plain value types.
namespace FlexCel.Core
{
    /// <summary>A cell position, 1-based.</summary>
    public class TCellAddress
    {
        public TCellAddress(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; set; }
        public int Col { get; set; }
    }

    /// <summary>A block of cells from (Top, Left) to (Bottom, Right), 1-based and inclusive.</summary>
    public class TXlsCellRange
    {
        public TXlsCellRange(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
    }

    /// <summary>A formula given to SetCellValue, written with its leading "=".</summary>
    public class TFormula
    {
        public TFormula(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public struct TExcelColor
    {
        public byte R, G, B;

        public static TExcelColor FromArgb(int r, int g, int b)
        {
            return new TExcelColor { R = (byte)r, G = (byte)g, B = (byte)b };
        }
    }

    public enum TFlxPatternStyle { None, Solid }

    public enum THFlxAlignment { general, left, right }

    public class TFlxFillPattern
    {
        public TFlxPatternStyle Pattern;
        public TExcelColor FgColor;
    }

    /// <summary>A cell format: fill, number format and horizontal alignment.</summary>
    public class TFlxFormat
    {
        public TFlxFillPattern FillPattern = new TFlxFillPattern();
        public string Format = "General";
        public THFlxAlignment HAlignment = THFlxAlignment.general;
    }

    public enum TDataValidationDataType { List, TextLenght, Custom }

    public enum TDataValidationConditionType { LessOrEqualTo }

    public class TDataValidationInfo
    {
        public TDataValidationDataType ValidationType;
        public TDataValidationConditionType Condition;
        /// <summary>A formula starting with "="; an explicit list is ="A\0B\0C".</summary>
        public string FirstFormula;
        public bool IgnoreEmptyCells;
        public bool InCellDropDown;
        public bool ExplicitList;
        public bool ShowErrorBox;
        public string ErrorBoxCaption;
        public string ErrorBoxText;
    }

    public class TSheetProtectionOptions
    {
        /// <summary>Sets Contents, Objects and Scenarios all to the given value.</summary>
        public TSheetProtectionOptions(bool allProtected)
        {
            Contents = allProtected;
            Objects = allProtected;
            Scenarios = allProtected;
        }

        public bool Contents;
        public bool Objects;
        public bool Scenarios;
    }

    /// <summary>v2003 is the old binary .xls format; v2007 is .xlsx and later.</summary>
    public enum TExcelFileFormat { v2003, v2007 }

    public enum TFlxInsertMode { ShiftRangeDown }
}
