/*
 * Checks the numeric, formula and date helpers of PubTools on ordinary values and on blank,
 * malformed or database-null input, which read as zero, MinValue or an empty string.
 */
using System;
using Xunit;

namespace Cylalor.Tests
{
    public class PubToolsTests
    {
        [Fact]
        public void ARoundTakesHalvesAwayFromZeroAsWritten()
        {
            // 2.5 going to 3 and -2.5 to -3 is rounding away from zero, where Math.Round's default
            // would give 2.
            Assert.Equal(3, PubTools.ARound(2.5, 0));
            Assert.Equal(-3, PubTools.ARound(-2.5, 0));
            // The double nearest 2.675 lies just under it, so expecting 2.68 means the digits as
            // written decide the rounding.
            Assert.Equal(2.68, PubTools.ARound(2.675, 2));
            Assert.Equal(1.24, PubTools.ARound("1.235", "2"));
            Assert.Equal(0, PubTools.ARound(DBNull.Value, 2));
        }

        [Fact]
        public void BlankOrBadTextReadsAsZero()
        {
            Assert.Equal(0, PubTools.Str2Double(""));
            // A number followed by other text is rejected whole rather than read as 12.
            Assert.Equal(0, PubTools.Str2Double("12a"));
            Assert.Equal(0, PubTools.Str2Int(DBNull.Value));
            Assert.Equal(0, PubTools.Str2Int(null));
            Assert.Equal(0m, PubTools.Str2Decimal("x"));
            Assert.Equal(7, PubTools.Str2Int("7"));
            Assert.Equal(12.5m, PubTools.Str2Decimal("12.5"));
        }

        [Fact]
        public void FormulaTakesTheAmountForItsBracketedPart()
        {
            // The bracketed part is replaced by the amount: 1000 * 1.1 = 1100, compared to six
            // decimal places.
            Assert.Equal(1100, PubTools.CalcFormula("[A35+A34]*1.1", 1000), 6);
            Assert.Equal(950, PubTools.CalcFormula3("[A35]-50", 1000), 6);
            Assert.Equal(0, PubTools.CalcFormula("[A35]*", 1000));
            Assert.Equal(0, PubTools.CalcFormula("", 1000));
        }

        [Fact]
        public void DatesFromTextOrCells()
        {
            DateTime day = new DateTime(2024, 3, 5);
            Assert.Equal(day, PubTools.Str2DateTime("2024/03/05"));
            Assert.Equal(day, PubTools.Str2DateTime(day));
            Assert.Equal(DateTime.MinValue, PubTools.Str2DateTime("soon"));
            Assert.Equal(DateTime.MinValue, PubTools.Str2DateTime(DBNull.Value));
            Assert.Equal("2024/03/05", PubTools.ChgDateStr("2024-03-05T00:00:00+08:00"));
            Assert.Equal("", PubTools.ChgDateStr("n/a"));
        }
    }
}
