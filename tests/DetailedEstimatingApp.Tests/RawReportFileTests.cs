/*
 * Tests for RawReportFile, which reads the host's raw report: a header line followed by
 * fixed-column item lines. Each test builds a report in its own temporary cache folder, or copies
 * a sample from the ProjectCache folder beside the test assembly, and then checks the static
 * readers. GetData builds the account tables and Summary; GetCOAType, GetEvaluationModeBasis and
 * UserIndexingStatus read the header; HasAdjustedItems and Exists cover the rest. Descriptions may
 * also come from an EPROJID file placed in the report's folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace DetailedEstimatingApp.Tests
{
    /// <summary>
    /// Reading the host's raw report.
    /// </summary>
    public class RawReportFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh, uniquely named
        /// folder and no files are shared between tests.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "rawreport-" + Guid.NewGuid().ToString("N"));
        private readonly string m_Cache;

        public RawReportFileTests()
        {
            m_Cache = Path.Combine(m_Root, "cache");
            Directory.CreateDirectory(m_Cache);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the cache folder and every report or
            // EPROJID file a test wrote.
            Directory.Delete(m_Root, true);
        }

        /// <summary>One item line in the report's fixed columns.</summary>
        internal static string Item(int contractorNumber, int account, int coa, string coaDescription, string contractor,
            string adjusted = "NO", string diameter = "", string weight = "", string weightCost = "", string subcode = "")
        {
            // Alignment only pads, so fields that fit give a line of 184 characters of field plus
            // 15 separating spaces, 199 in all. Longer values widen the line and shift every later
            // column. The Adjusted field starts at index 119: 109 characters from the ten fields
            // before it plus 10 spaces.
            return string.Format("{0,2} {1,1} {2,8} {3,-3} {4,-24} {5,-28} {6,-5} {7,-8} {8,15} {9,15} {10,-4} {11,-24} {12,8} {13,12} {14,12} {15,15}",
                contractorNumber, account, coa, subcode, coaDescription, "ITEM " + coa, "CS", "EA", "12.50", "0.7500", adjusted, contractor,
                diameter, weight, weightCost, "40.00");
        }

        private string WriteReport(string header, params string[] items)
        {
            // The name is always UCEREP.U000, so a second call in the same test overwrites the
            // first report.
            string file = Path.Combine(m_Cache, "UCEREP.U000");
            File.WriteAllLines(file, new[] { header }.Concat(items));
            return file;
        }

        [Fact]
        public void SampleReportGivesEveryItemInItsAccountTableAndInSummary()
        {
            string sample = Path.Combine(AppContext.BaseDirectory, "ProjectCache");
            string file = Path.Combine(m_Cache, "UCEREP.U000");
            File.Copy(Path.Combine(sample, "UCEREP.U000"), file);
            // The code looks for EPROJID at the report's folder + "\EPROJID".
            File.Copy(Path.Combine(sample, "EPROJID"), m_Cache + "\\EPROJID");

            DataSet data = RawReportFile.GetData(file);

            // The per-account counts below add up to 3+3+1+1+2+1+1 = 12, so every item appears
            // once in its account table and once in Summary.
            Assert.Equal(12, data.Tables["Summary"].Rows.Count);
            Assert.Equal(new[] { 3, 3, 1, 1, 2, 1, 1 },
                new[] { "Piping", "Civil", "Steel", "Instrumentation", "Electrical", "Insulation", "Paint" }.Select(t => data.Tables[t].Rows.Count));
            DataRow pipe = data.Tables["Piping"].Rows[0];
            Assert.Equal("IGNORE", pipe["Action"]);
            Assert.Equal("ALL", pipe["Contractor Name"]);
            Assert.Equal(0, pipe["Contractor Number"]);
            Assert.Equal("PIPING", pipe["Account Type"]);
            Assert.Equal(311, pipe["COA"]);
            Assert.Equal("CARBON STEEL PIPE", pipe["COA Description"]);
            Assert.Equal("PIPE A106 4 IN SCH 40", pipe["System Item Description"]);
            Assert.Equal("A106", pipe["System Material Symbol"]);
            Assert.Equal("LF", pipe["UOM"]);
            Assert.Equal(25.5, pipe["System Unit Material Cost"]);
            Assert.Equal(0.45, pipe["System Unit Man Hours"]);
            Assert.Equal(120.0, pipe["Quantity"]);
            Assert.Equal(new object[] { 4.0, 10.79, 2.36 }, new[] { pipe["Pipe Diameter"], pipe["Unit Weight"], pipe["System Unit Weight Cost"] });
            Assert.Equal("NO", pipe["Updated"]);
            Assert.Equal(-1, pipe["Row Number"]);
            Assert.Equal("1", data.Tables["Piping"].Rows[1]["COA Subcode"]);
            Assert.Equal("PIPING CONTRACTOR", data.Tables["Piping"].Rows[2]["Contractor Name"]);
            Assert.Equal("YES", data.Tables["Civil"].Rows[1]["Adjusted"]);
        }

        [Fact]
        public void BlankWeightsReadAsZeroAndAMissingCoaKeepsTheReportDescription()
        {
            string file = WriteReport("HEADER",
                Item(0, 3, 211, "REPORT EXCAVATION", "PROJECT"),
                Item(0, 8, 911, "REPORT PAINTING", "PROJECT"));
            // Each EPROJID line is an eight-digit code and a description, padded to 33 characters.
            // Code 211 is listed and takes the EPROJID description; 911 is not listed and keeps
            // the report's description.
            File.WriteAllLines(m_Cache + "\\EPROJID", new[] { "00000211 SITE EXCAVATION".PadRight(33), "00000411 STEEL COLUMNS".PadRight(33) });

            DataTable summary = RawReportFile.GetData(file).Tables["Summary"];

            Assert.Equal("SITE EXCAVATION", summary.Rows[0]["COA Description"]);
            Assert.Equal("REPORT PAINTING", summary.Rows[1]["COA Description"]);
            // Item leaves the diameter, weight and weight-cost columns as spaces by default, and
            // these read back as 0.0.
            Assert.Equal(new object[] { 0.0, 0.0, 0.0 }, new[] { summary.Rows[0]["Pipe Diameter"], summary.Rows[0]["Unit Weight"], summary.Rows[0]["System Unit Weight Cost"] });
        }

        [Fact]
        public void DescriptionsComeFromTheReportWithoutAnEprojidOfAtLeastTwoEntries()
        {
            // With no EPROJID present at all, the report's own description is used.
            string file = WriteReport("HEADER", Item(0, 3, 211, "REPORT EXCAVATION", "PROJECT"));
            Assert.Equal("REPORT EXCAVATION", RawReportFile.GetData(file).Tables["Civil"].Rows[0]["COA Description"]);

            // A single entry is not enough either; the two-entry file in the test above is what
            // switches descriptions over.
            File.WriteAllLines(m_Cache + "\\EPROJID", new[] { "00000211 SITE EXCAVATION".PadRight(33) });
            Assert.Equal("REPORT EXCAVATION", RawReportFile.GetData(file).Tables["Civil"].Rows[0]["COA Description"]);
        }

        [Fact]
        public void AShortItemLineAbortsTheRead()
        {
            // Cutting the line to 150 of its 199 characters drops the later columns, and the test
            // expects the read to throw rather than skip the line.
            string file = WriteReport("HEADER", Item(0, 3, 211, "EXCAVATION", "PROJECT").Substring(0, 150));
            Assert.ThrowsAny<ArgumentOutOfRangeException>(() => RawReportFile.GetData(file));
        }

        /// <summary>
        /// The rows show that INDEXING=NONE turns user indexing off. The mode letter is matched
        /// regardless of case (p gives P), and an unknown letter such as X falls back to N.
        /// </summary>
        [Theory]
        [InlineData("REPORT INDCOA EVAL_MODE=N INDEXING=NONE", RawReportFile.COA_Type.Indexing, RawReportFile.Evaluation_Mode_Basis.N, false)]
        [InlineData("REPORT REPCOA INDCOA EVAL_MODE=S", RawReportFile.COA_Type.Indexing, RawReportFile.Evaluation_Mode_Basis.S, true)]
        [InlineData("REPORT REPCOA EVAL_MODE=p", RawReportFile.COA_Type.Reporting, RawReportFile.Evaluation_Mode_Basis.P, true)]
        [InlineData("REPORT   EVAL_MODE=X", RawReportFile.COA_Type.Default, RawReportFile.Evaluation_Mode_Basis.N, true)]
        // Without EVAL_MODE= the basis is N, whatever stands at index 9.
        [InlineData("REPORT ..C", RawReportFile.COA_Type.Default, RawReportFile.Evaluation_Mode_Basis.N, true)]
        public void HeaderFlagsDecideWhatTheWindowOffers(string header, object coa, object mode, bool userIndexing)
        {
            string file = WriteReport(header);

            // Both sides are boxed as object so the enum values from InlineData compare with the
            // returned enums.
            Assert.Equal(coa, (object)RawReportFile.GetCOAType(file));
            Assert.Equal(mode, (object)RawReportFile.GetEvaluationModeBasis(file));
            Assert.Equal(userIndexing, RawReportFile.UserIndexingStatus(file));
        }

        [Fact]
        public void EachFileIsReadWithItsOwnHeader()
        {
            string first = WriteReport("REPORT REPCOA EVAL_MODE=P");
            Assert.Equal(RawReportFile.COA_Type.Reporting, RawReportFile.GetCOAType(first));

            // A second file with a different header checks that no header is kept from the earlier
            // read of the first file.
            string other = Path.Combine(m_Cache, "OTHER.U000");
            File.WriteAllLines(other, new[] { "REPORT INDCOA EVAL_MODE=C INDEXING=NONE" });
            Assert.Equal(RawReportFile.COA_Type.Indexing, RawReportFile.GetCOAType(other));
            Assert.Equal(RawReportFile.Evaluation_Mode_Basis.C, RawReportFile.GetEvaluationModeBasis(other));
            Assert.False(RawReportFile.UserIndexingStatus(other));
        }

        [Fact]
        public void AMissingReportGivesTheDefaultsAndNoAdjustedItems()
        {
            // Nothing is written here, so every reader faces a file that does not exist.
            string missing = Path.Combine(m_Cache, "UCEREP.U000");

            Assert.False(RawReportFile.Exists(missing));
            Assert.Equal(RawReportFile.COA_Type.Default, RawReportFile.GetCOAType(missing));
            Assert.Equal(RawReportFile.Evaluation_Mode_Basis.N, RawReportFile.GetEvaluationModeBasis(missing));
            Assert.False(RawReportFile.UserIndexingStatus(missing));
            Assert.False(RawReportFile.HasAdjustedItems(missing));
        }

        [Fact]
        public void AdjustedItemsAreFoundOnlyInTheAdjustedColumn()
        {
            // YES stands in the header, description and contractor fields, but the Adjusted column
            // holds NO, so no item counts as adjusted.
            string file = WriteReport("HEADER YES", Item(0, 3, 211, "YES", "YES"), Item(0, 4, 411, "STEEL", "PROJECT"));
            Assert.False(RawReportFile.HasAdjustedItems(file));

            // This overwrites the same file, now with YES only in the second item's Adjusted
            // column.
            file = WriteReport("HEADER", Item(0, 3, 211, "EXCAVATION", "PROJECT"), Item(0, 4, 411, "STEEL", "PROJECT", "YES"));
            Assert.True(RawReportFile.HasAdjustedItems(file));
        }
    }
}
