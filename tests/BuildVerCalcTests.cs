/*
 * Runs the built BuildVerCalc program and checks the number it prints and the exit codes it gives
 * for good and bad arguments.
 */
using System;
using Xunit;

namespace Tests
{
    public class BuildVerCalcTests
    {
        [Fact]
        public void PrintsInitialPlusDaysSinceBasePadded()
        {
            DateTime baseDate = DateTime.Now.Date.AddDays(-3);
            var result = Programs.Run("BuildVerCalc", null, null, "100", "5", baseDate.Year.ToString(), baseDate.Month.ToString(), baseDate.Day.ToString());

            Assert.Equal(0, result.ExitCode);
            // With the base date three days back, the first argument 100 grows by those 3 days to
            // 103, and the expected text is padded with zeros to five characters.
            Assert.Equal("00103", result.Out);
        }

        [Fact]
        public void RejectsBadArguments()
        {
            // Two arguments instead of five should give exit code 1 with the usage text; five
            // arguments with a non-numeric one should give exit code 2.
            var wrongCount = Programs.Run("BuildVerCalc", null, null, "100", "5");
            Assert.Equal(1, wrongCount.ExitCode);
            Assert.Contains("Usage: BuildVerCalc", wrongCount.Error);

            var notNumeric = Programs.Run("BuildVerCalc", null, null, "100", "five", "2026", "12", "1");
            Assert.Equal(2, notNumeric.ExitCode);
            Assert.Contains("Bad parameter", notNumeric.Error);
        }
    }
}
