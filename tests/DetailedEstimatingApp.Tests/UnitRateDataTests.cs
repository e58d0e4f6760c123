/*
 * Tests of UnitRateData, which sorts each 24-value row into a table named for its account and also
 * into Summary, and of UnitRateError, which counts errors and warnings by account name and builds
 * report tables. UnitRateData rejects rows of the wrong width or with an account it does not take.
 * A null text becomes an empty string, and an omitted row number becomes -1.
 */
using System.Data;
using Xunit;

namespace DetailedEstimatingApp.Tests
{
    public class UnitRateDataTests
    {
        /// <summary>
        /// The values follow the order of the AddRow parameters, with the account fourth and the
        /// row number, 7, last.
        /// </summary>
        private static object[] Row(UnitRateData.Account account)
        {
            return new object[] { "IGNORE", "ALL", 0, account, 311, "", "PIPE", "ITEM", "", "CS", "", 1.0, "EA", 2.0, "", 3.0, "", "NO", 4.0, 5.0, 6.0, "", "NO", 7 };
        }

        [Fact]
        public void ARowGoesToItsAccountTableAndToSummary()
        {
            UnitRateData data = new UnitRateData();

            Assert.True(data.AddRow(Row(UnitRateData.Account.Insulation)));

            DataSet set = data.GetDataSet();
            Assert.Equal("INSULATION", set.Tables["Insulation"].Rows[0]["Account Type"]);
            Assert.Equal("INSULATION", set.Tables["Summary"].Rows[0]["Account Type"]);
            // The row reaches no account table other than its own.
            Assert.Equal(0, set.Tables["Piping"].Rows.Count + set.Tables["Paint"].Rows.Count);
        }

        [Fact]
        public void RowsOfTheWrongWidthOrAnUnknownAccountAreRejected()
        {
            UnitRateData data = new UnitRateData();

            Assert.False(data.AddRow(new object[] { "IGNORE" }));
            // Cast to Account, 9 still fails, so the row is refused.
            Assert.False(data.AddRow(Row((UnitRateData.Account)9)));

            Assert.Equal(0, data.GetDataSet().Tables["Summary"].Rows.Count);
        }

        [Fact]
        public void NullTextsBecomeEmpty()
        {
            UnitRateData data = new UnitRateData();

            // These 23 arguments leave out the row number, and many texts are null.
            data.AddRow("CHANGE", null, 0, UnitRateData.Account.Paint, 911, null, null, null, null, null, null, 1, null, 1, null, 1, null, null, 0, 0, 0, null, null);

            DataRow row = data.GetDataSet().Tables["Paint"].Rows[0];
            Assert.Equal("", row["New Unit Material Cost"]);
            // The row number defaults to -1 when it is not given.
            Assert.Equal(-1, row["Row Number"]);
        }
    }

    public class UnitRateErrorTests
    {
        [Fact]
        public void CountsPerAccountAddErrorsAndWarningsWithoutCase()
        {
            UnitRateError err = new UnitRateError();
            err.AddError("PIPING", 8, "e");
            err.AddWarning("Piping", 9, "w");
            err.AddWarning("paint", 7, "w");
            err.AddWarning("SUMMARY", 7, "w");

            // The error and the warning for piping fall in one slot despite their different case,
            // giving 2.
            Assert.Equal(new[] { "2", "0", "0", "0", "0", "0", "1" }, err.GetErrors());
            Assert.False(err.IsEmpty());

            err.Clear();

            Assert.True(err.IsEmpty());
            // Clear empties the Errors table but keeps its three columns.
            Assert.Equal(3, err.GetReportData().Tables["Errors"].Columns.Count);
        }
    }
}
