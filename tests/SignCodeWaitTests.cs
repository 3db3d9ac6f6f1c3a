/*
 * Runs the built SignCodeWait program against a local HTTP server that serves job status files
 * from a temporary folder. The tests check what it prints and returns for a finished job, a job
 * that finishes while it waits, a job that never finishes and a job with no status file. One
 * SigningService, shared by all tests of the class through IClassFixture, starts before them and
 * is killed on Dispose. Each test uses its own job number, so the files in the shared folder do
 * not clash.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // Starts the stand-in signing service on a folder of job files that the tests write.
    public sealed class SigningService : IDisposable
    {
        public readonly string JobFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly Process Server;

        public SigningService()
        {
            // python3's http.server serves JobFolder on port 9556 of the loopback address. The
            // loop below tries up to 50 connections 100 ms apart, about five seconds, and returns
            // at the first that succeeds.
            Server = Process.Start("python3", "-m http.server 9556 --bind 127.0.0.1 --directory " + JobFolder);
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 9556))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("The stand-in signing service did not start");
        }

        public void WriteJob(string number, string job)
        {
            // Writing to a .tmp file and then moving it over the .xml replaces the status file in
            // one step. The overwrite flag lets a test change a job's status while the program is
            // still reading it.
            string temp = Path.Combine(JobFolder, number + ".tmp");
            File.WriteAllText(temp, job);
            File.Move(temp, Path.Combine(JobFolder, number + ".xml"), true);
        }

        public void Dispose()
        {
            Server.Kill();
            Server.WaitForExit();
        }
    }

    public class SignCodeWaitTests : IClassFixture<SigningService>
    {
        /// <summary>
        /// A finished job with Success false, so the program should exit with 1 and list one error
        /// and one failed file.
        /// </summary>
        private const string DoneJob = "<Job Done=\"true\" Success=\"false\" Partial=\"true\" Signed=\"2\" Bytes=\"81920\"><Error Number=\"1203\" Description=\"Signing failed\" Explanation=\"not a signable file\" /><Failed Path=\"/out/readme.txt\" /></Job>";
        private readonly SigningService Service;
        private readonly string WorkDir = Directory.CreateTempSubdirectory().FullName;

        public SignCodeWaitTests(SigningService service)
        {
            Service = service;
        }

        [Fact]
        public void PrintsHowAFinishedJobEnded()
        {
            Service.WriteJob("5001", DoneJob);
            Programs.WriteInfo(WorkDir, @"\src\msr\sd\trident\1\target\sign.info.xml", "5001", "/out");

            var result = Programs.Run("SignCodeWait", WorkDir, null, "/test");

            Assert.Equal(1, result.ExitCode);
            // The True/False spellings in the expected lines are how C# prints a bool.
            Assert.Contains("Job is finished, Success=False  Signed=2  BytesSigned=81920\n", result.Out);
            Assert.Contains("Partial Success: True\n", result.Out);
            // An error is expected as Number:Description {Explanation}.
            Assert.Contains("1203:Signing failed {not a signable file}\n", result.Out);
            Assert.Contains("Failed -> /out/readme.txt\n", result.Out);
        }

        [Fact]
        public async Task WaitsUntilTheJobIsDone()
        {
            Service.WriteJob("5002", "<Job Done=\"false\" />");
            string infoFile = Programs.WriteInfo(WorkDir, "sign.info.xml", "5002", "/out");

            // Runs the program in the background so the job can be marked done about two seconds
            // later. The stub's Watch, when told to wait, rereads once a second up to ten times,
            // so the change falls inside that window.
            Task<(int ExitCode, string Out, string Error)> run = Task.Run(() => Programs.Run("SignCodeWait", WorkDir, infoFile));
            await Task.Delay(2000);
            Service.WriteJob("5002", "<Job Done=\"true\" Success=\"true\" Signed=\"3\" Bytes=\"4096\" />");

            var result = await run;
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Job is finished, Success=True", result.Out);
        }

        [Fact]
        public void GivesUpOnAJobThatIsNeverDone()
        {
            // The status is never replaced, so the job is still not done after the last reread.
            Service.WriteJob("5003", "<Job Done=\"false\" />");

            var result = Programs.Run("SignCodeWait", WorkDir, Programs.WriteInfo(WorkDir, "sign.info.xml", "5003", "/out"));

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Job 5003 is still being processed!", result.Out);
        }

        [Fact]
        public void ReportsAnUnknownJob()
        {
            // No 5999.xml exists, so the server answers 404. Loading the status fails with that
            // status code, and the program is expected to print the message.
            var result = Programs.Run("SignCodeWait", WorkDir, Programs.WriteInfo(WorkDir, "sign.info.xml", "5999", "/out"));

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Job submission failed: Response status code does not indicate success: 404", result.Out);
        }
    }
}
