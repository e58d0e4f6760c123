/*
 * Tests of the binary file that UnitRateBinaryFile.Create writes from UnitRateData rows: an 8-byte
 * header, then one 153-byte record for each qualifying row in the order the rows were added. Each
 * test fills m_Items through Add, calls Create to write to a private temporary path and read the
 * bytes back, then checks fields at fixed offsets through Text, Cost and ManHours. Row errors and
 * warnings collect in m_Err, which is passed by ref. xUnit builds a new instance for every test,
 * so each test starts with empty data and its own file, which Dispose removes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DetailedEstimatingApp.Tests
{
    /// <summary>UCE.DAT, written when a unit rate file is added to the project.</summary>
    public class UnitRateBinaryFileTests : IDisposable
    {
        /// <summary>
        /// The header holds the currency symbol and the unit system, each padded to three
        /// characters and ended by a null, as checked in
        /// ChangeAndDeleteRowsBecomeRecordsAfterTheHeader.
        /// </summary>
        private const int HeaderLength = 8;
        /// <summary>
        /// The record ends with two 4-byte floats at offsets 145 and 149, so 149 + 4 = 153.
        /// </summary>
        private const int RecordLength = 153;
        private readonly string m_File = Path.Combine(Path.GetTempPath(), "UCE-" + Guid.NewGuid().ToString("N") + ".DAT");
        private readonly UnitRateData m_Items = new UnitRateData();
        /// <summary>
        /// Not readonly because Create takes it by ref.
        /// </summary>
        private UnitRateError m_Err = new UnitRateError();

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so tests that write no file
            // still clean up.
            File.Delete(m_File);
        }

        /// <summary>
        /// Every field that a test does not pass gets a fixed value; row is the row number that
        /// errors and warnings report.
        /// </summary>
        private void Add(string action, UnitRateData.Account account, int row, string newCost = "", string newManHours = "",
            string newWeightCost = "", double unitWeight = 0, string contractor = "ALL", string newDescription = "")
        {
            m_Items.AddRow(action, contractor, 3, account, 221, "A", "CONCRETE", "FOUNDATION CONCRETE", newDescription, "3000P", "NEW",
                45, "CY", 180, newCost, 6.5, newManHours, "NO", 0, unitWeight, 0, newWeightCost, "NO", row);
        }

        private byte[] Create()
        {
            UnitRateBinaryFile.Create(m_File, "$", "I-P", m_Items, ref m_Err);
            return File.ReadAllBytes(m_File);
        }

        /// <summary>
        /// Text fields are space-padded to their width less one byte and end with a null, so a
        /// 25-byte slot holds at most 24 characters.
        /// </summary>
        private static string Text(byte[] data, int record, int offset, int length)
        {
            return Encoding.ASCII.GetString(data, HeaderLength + record * RecordLength + offset, length);
        }

        /// <summary>
        /// -999 is what the writer stores for a missing cost or man-hours value.
        /// </summary>
        private static float Cost(byte[] data, int record) => BitConverter.ToSingle(data, HeaderLength + record * RecordLength + 145);
        private static float ManHours(byte[] data, int record) => BitConverter.ToSingle(data, HeaderLength + record * RecordLength + 149);

        [Fact]
        public void ChangeAndDeleteRowsBecomeRecordsAfterTheHeader()
        {
            Add("CHANGE", UnitRateData.Account.Civil, 7, "190.5", "7", newDescription: "NEW CONCRETE");
            // IGNORE rows are not written, so the file holds only two records.
            Add("IGNORE", UnitRateData.Account.Civil, 8, "200");
            Add("DELETE", UnitRateData.Account.Steel, 9, "200", "9");

            byte[] data = Create();

            // 8 + 2 × 153 = 314 bytes.
            Assert.Equal(HeaderLength + 2 * RecordLength, data.Length);
            Assert.Equal("$  \0I-P\0", Encoding.ASCII.GetString(data, 0, HeaderLength));
            // The third AddRow argument, 3 in Add, is the first int of the record.
            Assert.Equal(3, BitConverter.ToInt32(data, HeaderLength));
            // "ALL" plus 21 spaces fills 24 characters, and the null makes 25.
            Assert.Equal("ALL" + new string(' ', 21) + "\0", Text(data, 0, 4, 25));
            Assert.Equal((int)UnitRateData.Account.Civil, BitConverter.ToInt32(data, HeaderLength + 29));
            Assert.Equal(221, BitConverter.ToInt32(data, HeaderLength + 33));
            Assert.Equal("A  \0", Text(data, 0, 37, 4));
            Assert.Equal("CONCRETE".PadRight(24) + "\0", Text(data, 0, 41, 25));
            Assert.Equal("FOUNDATION CONCRETE".PadRight(28) + "\0", Text(data, 0, 66, 29));
            Assert.Equal("3000P\0", Text(data, 0, 95, 6));
            Assert.Equal("CY".PadRight(8) + "\0", Text(data, 0, 101, 9));
            // The new description occupies 110 to 138, after the original description at 66.
            Assert.Equal("NEW CONCRETE".PadRight(28) + "\0", Text(data, 0, 110, 29));
            Assert.Equal("NEW  \0", Text(data, 0, 139, 6));
            Assert.Equal(190.5f, Cost(data, 0));
            Assert.Equal(7f, ManHours(data, 0));

            // A deleted row keeps its system fields, says DELETE and has no values.
            Assert.Equal((int)UnitRateData.Account.Steel, BitConverter.ToInt32(data, HeaderLength + RecordLength + 29));
            Assert.Equal("DELETE".PadRight(28) + "\0", Text(data, 1, 110, 29));
            Assert.Equal("     \0", Text(data, 1, 139, 6));
            Assert.Equal(-999f, Cost(data, 1));
            Assert.Equal(-999f, ManHours(data, 1));
            Assert.True(m_Err.IsEmpty());
        }

        [Fact]
        public void BlankOrNegativeValuesAreWrittenAsNoValue()
        {
            // A blank string and a negative string each count as no value.
            Add("CHANGE", UnitRateData.Account.Civil, 7, " ", "-2", newDescription: "X");
            Add("CHANGE", UnitRateData.Account.Civil, 8, "-2", "", newDescription: "X");

            byte[] data = Create();

            Assert.Equal(new[] { -999f, -999f, -999f, -999f }, new[] { Cost(data, 0), ManHours(data, 0), Cost(data, 1), ManHours(data, 1) });
        }

        [Fact]
        public void PipingCostComesFromWeightCostTimesUnitWeight()
        {
            // 2.5 × 4 = 10 replaces the cost of 100; a zero unit weight, a negative weight cost or
            // a non-Piping account keeps 100.
            Add("CHANGE", UnitRateData.Account.Piping, 8, "100", newWeightCost: "2.5", unitWeight: 4);
            Add("CHANGE", UnitRateData.Account.Piping, 9, "100", newWeightCost: "2.5", unitWeight: 0);
            Add("CHANGE", UnitRateData.Account.Piping, 10, "100", newWeightCost: "-1", unitWeight: 4);
            Add("CHANGE", UnitRateData.Account.Civil, 7, "100", newWeightCost: "2.5", unitWeight: 4);

            byte[] data = Create();

            Assert.Equal(new[] { 10f, 100f, 100f, 100f }, Enumerable.Range(0, 4).Select(i => Cost(data, i)));
        }

        [Fact]
        public void LongTextAndNumbersAreCutWithAWarning()
        {
            // The 25-character contractor and the 28-character description both exceed their
            // fields.
            Add("CHANGE", UnitRateData.Account.Piping, 8, "1234567890.123456", "1", "123456789.1234", 2,
                contractor: new string('C', 25), newDescription: new string('D', 28));

            byte[] data = Create();

            // The contractor field keeps 24 of the 25 characters.
            Assert.Equal(new string('C', 24) + "\0", Text(data, 0, 4, 25));
            // The description keeps 27 characters and is padded back to 28 before the null.
            Assert.Equal(new string('D', 27).PadRight(28) + "\0", Text(data, 0, 110, 29));
            // The Piping weight rule still applies to an overlong weight cost, times a unit weight
            // of 2.
            Assert.Equal(123456789.1f * 2, Cost(data, 0));
            DataTable warnings = m_Err.GetReportData().Tables["Warnings"];
            // All four warnings come from the single row, so each carries row number 8.
            Assert.Equal(4, warnings.Rows.Count);
            Assert.All(warnings.Rows.Cast<DataRow>(), r => Assert.Equal(8, r["Row Number"]));
            Assert.Contains(warnings.Rows.Cast<DataRow>(), r => (string)r["Warning Message"] == "1234567890.123456 exceeds the maximum allowed value of 14 significant digits.");
            Assert.Contains(warnings.Rows.Cast<DataRow>(), r => (string)r["Warning Message"] == new string('D', 28) + " has been truncated to 27 characters.");
        }

        [Fact]
        public void NoFileIsWrittenWhenNoRowQualifies()
        {
            Add("IGNORE", UnitRateData.Account.Civil, 7, "100");
            // Action matching is case-sensitive, so "change" does not qualify and no record is
            // left to write.
            Add("change", UnitRateData.Account.Civil, 8, "100");

            UnitRateBinaryFile.Create(m_File, "$", "I-P", m_Items, ref m_Err);

            Assert.False(UnitRateBinaryFile.Exists(m_File));
        }

        [Fact]
        public void ABadRowIsLoggedAsAnErrorAndLeftOut()
        {
            // "abc" is not a number, so this row fails while the next one is still written.
            Add("CHANGE", UnitRateData.Account.Civil, 7, "abc");
            Add("CHANGE", UnitRateData.Account.Civil, 8, "5");

            byte[] data = Create();

            // Only row 8 remains, giving one record after the header.
            Assert.Equal(HeaderLength + RecordLength, data.Length);
            Assert.Equal(5f, Cost(data, 0));
            DataRow error = Assert.Single(m_Err.GetReportData().Tables["Errors"].Rows.Cast<DataRow>());
            Assert.Equal("CIVIL", error["Account Type"]);
            Assert.Equal(7, error["Row Number"]);
            Assert.StartsWith("Exception: ", (string)error["Error Message"]);
        }
    }
}
