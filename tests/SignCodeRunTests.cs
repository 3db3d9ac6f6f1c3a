/*
 * Runs the built SignCodeRun program, which starts another program, with job info files written
 * into a temporary working directory. The tests check three things: that the job's number and
 * output path reach the started program as environment variables, that the started program's exit
 * code is passed on, and that /test reads a fixed info file. A missing output path must stop
 * everything before the program starts.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class SignCodeRunTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty directory.
        /// </summary>
        private readonly string WorkDir = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void PassesJobInfoToTheProgram()
        {
            string infoFile = Programs.WriteInfo(WorkDir, "sign.info.xml", "4711", "/out/job4711");

            var result = Programs.Run("SignCodeRun", WorkDir, infoFile, "env");

            Assert.Equal(0, result.ExitCode);
            // env prints NAME=value lines, so these match the variables that SignCodeRun is
            // expected to set from the info file.
            Assert.Contains("Sign.Job.Number=4711\n", result.Out);
            Assert.Contains("Sign.Job.OutputPath=/out/job4711\n", result.Out);
        }

        [Fact]
        public void PassesOnTheProgramsExitCode()
        {
            var result = Programs.Run("SignCodeRun", WorkDir, Programs.WriteInfo(WorkDir, "sign.info.xml", "4711", "/out"), "false");

            // false exits with 1, which SignCodeRun must return unchanged.
            Assert.Equal(1, result.ExitCode);
        }

        [Fact]
        public void TestSwitchReadsTheFixedInfoFile()
        {
            // On Unix the backslashes are not path separators, so this makes a single file in
            // WorkDir whose name holds the whole path.
            Programs.WriteInfo(WorkDir, @"\src\dorrovik\sd\trident\1\target\sign.info.xml", "4712", "/out");

            var result = Programs.Run("SignCodeRun", WorkDir, null, "/test", "printenv", "Sign.Job.Number");

            Assert.Equal(0, result.ExitCode);
            // The value must come last, on a line of its own, after any other output.
            Assert.EndsWith("\n4712\n", result.Out);
        }

        [Fact]
        public void MissingOutputPathStopsBeforeTheProgramStarts()
        {
            string infoFile = Programs.WriteInfo(WorkDir, "sign.info.xml", "4711", null);

            var result = Programs.Run("SignCodeRun", WorkDir, infoFile, "touch", "started");

            Assert.NotEqual(0, result.ExitCode);
            Assert.Contains("Invalid job output path", result.Error);
            // touch would create this file in the working directory, so its absence shows the
            // command never ran.
            Assert.False(File.Exists(Path.Combine(WorkDir, "started")));
        }
    }
}
