// Part of the stand-in for the spreadsheet and report library that src/UnitRateUtility.cs uses
// (namespaces FlexCel.Core, FlexCel.Report, FlexCel.XlsAdapter). That library is not served by
// any registry here; this replacement holds only the members the program calls and hands the
// file work on to ClosedXML. This file: the report that fills a workbook template.
//
// The template convention of this replacement:
// - {{Name}} in a cell stands for the value set with SetValue("Name", value). A cell that holds
//   only the tag takes the value with its type (a number stays a number, an empty string leaves
//   the cell empty); a tag inside longer text is replaced by the value as text. A tag with no
//   value set is replaced by nothing.
// - {{Table.Column}} stands for a column of a table added with AddTable. A row that holds such a
//   tag is a band: it is repeated once per row of that table, in the order and with the filter of
//   its DataView, each copy keeping the band row's formats and constant cells. A band row whose
//   table has no rows is deleted, and the rows below move up.
// - Every sheet of the workbook is filled.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using FlexCel.XlsAdapter;

namespace FlexCel.Report
{
    public class FlexCelReport : IDisposable
    {
        private static readonly Regex Tag = new Regex(@"\{\{([^{}]+)\}\}");

        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private readonly Dictionary<string, DataView> m_Tables = new Dictionary<string, DataView>();

        public FlexCelReport(bool allowOverwritingFiles)
        {
        }

        public void AddTable(string tableName, DataTable table)
        {
            m_Tables[tableName] = new DataView(table);
        }

        public void AddTable(string tableName, DataView view)
        {
            m_Tables[tableName] = view;
        }

        /// <summary>Adds each table of the data set under its own name.</summary>
        public void AddTable(DataSet data)
        {
            foreach (DataTable table in data.Tables)
            {
                AddTable(table.TableName, table);
            }
        }

        public void SetValue(string name, object value)
        {
            m_Values[name] = value;
        }

        /// <summary>Fills a copy of the template and writes it to the output stream.</summary>
        public void Run(Stream template, Stream output)
        {
            XlsFile workbook = new XlsFile(true);
            workbook.Open(template);
            Run(workbook);
            workbook.Save(output);
        }

        /// <summary>Fills an open workbook in place.</summary>
        public void Run(XlsFile workbook)
        {
            foreach (IXLWorksheet sheet in workbook.Workbook.Worksheets)
            {
                // Bottom up, so that rows added or deleted for a band do not move rows still to fill.
                for (int row = workbook.GetRowCount(sheet.Position); row >= 1; row--)
                {
                    FillRow(sheet, row);
                }
            }
        }

        public void Dispose()
        {
        }

        private void FillRow(IXLWorksheet sheet, int row)
        {
            List<IXLCell> cells = sheet.Row(row).CellsUsed(XLCellsUsedOptions.Contents)
                .Where(cell => cell.DataType == XLDataType.Text && Tag.IsMatch(cell.GetString())).ToList();
            string table = cells.SelectMany(cell => Tag.Matches(cell.GetString()).Cast<Match>())
                .Select(match => TableOf(match.Groups[1].Value)).FirstOrDefault(name => name != null);
            if (table == null)
            {
                cells.ForEach(cell => Fill(cell, null, null));
                return;
            }

            DataView view = m_Tables[table];
            if (view.Count == 0)
            {
                sheet.Row(row).Delete();
                return;
            }
            if (view.Count > 1)
            {
                sheet.Row(row).InsertRowsBelow(view.Count - 1);
                foreach (IXLCell source in sheet.Row(row).CellsUsed(XLCellsUsedOptions.All))
                {
                    for (int i = 1; i < view.Count; i++)
                    {
                        sheet.Cell(row + i, source.Address.ColumnNumber).CopyFrom(source);
                    }
                }
            }
            for (int i = 0; i < view.Count; i++)
            {
                foreach (IXLCell cell in cells)
                {
                    Fill(sheet.Cell(row + i, cell.Address.ColumnNumber), table, view[i]);
                }
            }
        }

        /// <summary>The table a tag names, or null for a value tag.</summary>
        private string TableOf(string tag)
        {
            int dot = tag.IndexOf('.');
            return dot > 0 && m_Tables.ContainsKey(tag.Substring(0, dot)) ? tag.Substring(0, dot) : null;
        }

        private void Fill(IXLCell cell, string table, DataRowView row)
        {
            string text = cell.GetString();
            Match whole = Tag.Match(text);
            if (whole.Success && whole.Length == text.Length)
            {
                XlsFile.WriteCell(cell, Resolve(whole.Groups[1].Value, table, row));
                return;
            }
            XlsFile.WriteCell(cell, Tag.Replace(text, match => Convert.ToString(Resolve(match.Groups[1].Value, table, row))));
        }

        private object Resolve(string tag, string table, DataRowView row)
        {
            if (row != null && tag.StartsWith(table + ".", StringComparison.Ordinal))
            {
                return row[tag.Substring(table.Length + 1)];
            }
            object value;
            return m_Values.TryGetValue(tag, out value) ? value : null;
        }
    }
}
