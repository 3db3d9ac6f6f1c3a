/*
 * Finds a code-signing job and waits on it, reporting its outcome through console output and the
 * process exit code. Main reads the job-information file path from the Sign.OutputInfo environment
 * variable, loads that XML and takes the job number from /SignInfo/Job/Number. Both fields must be
 * set before Run, which passes JobNumber to the job watcher. Run sets the exit code to 1 for a
 * failed, unfinished or exception-raising job; otherwise the default of 0 is left in place.
 */
using System;

namespace SignCodeWait
{
    class SignWait
    {
        private string JobInfoFile;
        private string JobNumber;

        static void Main(string[] args)
        {

            // check commandline args and override env setting
            if (args.Length == 1 && args[0] == "/test")
            {
                // This applies only when "/test" is the sole argument, and it replaces the
                // variable only for this process.
                Environment.SetEnvironmentVariable("Sign.OutputInfo", @"\src\msr\sd\trident\1\target\sign.info.xml");
            }

            SignWait signWait = new SignWait();
            // This reads back whatever value is now in effect, either the test path or an
            // inherited one.
            signWait.JobInfoFile = Environment.GetEnvironmentVariable("Sign.OutputInfo");

            // Load and parse errors from Main are not caught here, unlike failures inside Run,
            // which are printed and set a failing exit code.
            if (string.IsNullOrEmpty(signWait.JobInfoFile))
                throw new ArgumentException("Invalid job information (%Sign.OutputInfo%)");

            Console.Out.WriteLine("BuildSign: Job information = {0}", signWait.JobInfoFile);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(signWait.JobInfoFile);
            // A missing node leaves JobNumber null, so the emptiness check below rejects it, along
            // with an element whose text is empty.
            var node = doc.SelectSingleNode("/SignInfo/Job/Number");
            if (node != null)
                signWait.JobNumber = node.InnerText;

            if (string.IsNullOrEmpty(signWait.JobNumber))
                throw new ArgumentException("Invalid job number (SignInfo/Job/Number)");

            signWait.Run();
        }

        public void Run()
        {
            CODESIGN.Submitter.JobWatcher jobWatcher = null;

            try
            {
                jobWatcher = new CODESIGN.Submitter.JobWatcher();

                Console.Out.WriteLine("Waiting for job {0} to complete", JobNumber);

                // Watch is called once, with a fixed host and port. Everything reported below is
                // read from the watcher's properties after it returns.
                jobWatcher.Watch(JobNumber, "signing.example", 9556, true);
                // When IsDone is false, a still-processing message is printed and the exit code is
                // set to 1, with no error raised.
                if (jobWatcher.IsDone)
                {
                    Console.WriteLine("Job is finished, Success={0}  Signed={1}  BytesSigned={2}",
                   jobWatcher.IsSuccess, jobWatcher.TotalSigned, jobWatcher.TotalByteSize);

                    // The partial flag is printed only when set, and on its own it does not change
                    // the exit code.
                    if (jobWatcher.IsPartial)
                    {
                        Console.WriteLine("Partial Success: {0}", jobWatcher.IsPartial);
                    }

                    foreach (CODESIGN.Submitter.JobError jobError in jobWatcher.ErrorList.Values)
                    {
                        Console.WriteLine(jobError.Number + ":" + jobError.Description + " {" + jobError.Explanation + "}");
                    }

                    foreach (CODESIGN.Submitter.JobFile jobFile in jobWatcher.FailedFileList.Values)
                    {
                        Console.WriteLine("Failed -> " + jobFile.FileFullPath);
                    }

                    // For example, IsSuccess true with one failed file still gives exit code 1.
                    if (!jobWatcher.IsSuccess || jobWatcher.FailedFileList.Count > 0)
                        Environment.ExitCode = 1;
                }
                else
                {
                    Console.WriteLine("Job {0} is still being processed!", JobNumber);
                    Environment.ExitCode = 1;
                }
            }
            catch (Exception oops)
            {

                Console.WriteLine("Job submission failed: {0}", CODESIGN.EventLogProxy.GetMessage(oops));
                Environment.ExitCode = 1;

                // The watcher is null if its constructor threw. Otherwise any errors it recorded
                // before the exception are still printed.
                if (jobWatcher != null)
                {
                    foreach (CODESIGN.Submitter.JobError jobError in jobWatcher.ErrorList.Values)
                    {
                        Console.WriteLine(jobError.Number + ":" + jobError.Description + " {" + jobError.Explanation + "}");
                    }
                }
            }
        }
    }
}
