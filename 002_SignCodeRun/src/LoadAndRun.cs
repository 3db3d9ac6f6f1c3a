/*
 * Starts a given program as a child process after reading a job number and output path from an XML
 * file named by the Sign.OutputInfo environment variable. Main checks the arguments and skips a
 * leading /test flag. It then loads the XML, stores both values in fields and calls Run. Run
 * exports them as environment variables so the child inherits them, starts the program with the
 * remaining arguments and passes on its exit code.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace SignCodeRun
{
    class LoadAndRun
    {
        string[] Arguments;
        /// <summary>
        /// Index in Arguments of the program to start: 1 when /test came first, otherwise 0.
        /// </summary>
        int StartIndex;
        string JobInfoFile;
        string JobNumber;
        string JobOutputPath;


        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Usage();
                return;
            }

            int i = 0;
            if (args[0] == "/test")
            {
                // This is passed in as a test
                Environment.SetEnvironmentVariable("Sign.OutputInfo", @"\src\dorrovik\sd\trident\1\target\sign.info.xml");
                i++;
            }

            LoadAndRun lar = new LoadAndRun();
            lar.Arguments = args;
            lar.StartIndex = i;

            // Now, we have validated the arguments, 
            if (args.Length <= i)
            {
                // Reached when only /test was passed, e.g. args = {"/test"} gives i = 1 with one
                // element, so no program remains.
                Usage();
                return;
            }

            lar.JobInfoFile = Environment.GetEnvironmentVariable("Sign.OutputInfo");
            // Missing job data throws instead of printing usage, so the process ends with an
            // unhandled exception.
            if (string.IsNullOrEmpty(lar.JobInfoFile)) throw new ArgumentException("Invalid job information (%Sign.OutputInfo%)");

            Console.Out.WriteLine("BuildSign: Load job information = {0}", lar.JobInfoFile);

            XmlDocument doc = new XmlDocument();
            doc.Load(lar.JobInfoFile);
            XmlNode nodeTemp = doc.SelectSingleNode("/SignInfo/Job/Number");
            // A missing node leaves the field null, which the next check rejects.
            if (nodeTemp != null) lar.JobNumber = nodeTemp.InnerText;
            if (string.IsNullOrEmpty(lar.JobNumber)) throw new ArgumentException("Invalid job number (SignInfo/Job/Number)");

            nodeTemp = doc.SelectSingleNode("/SignInfo/Job/OutputPath");
            if (nodeTemp != null) lar.JobOutputPath = nodeTemp.InnerText;
            if (string.IsNullOrEmpty(lar.JobOutputPath)) throw new ArgumentException("Invalid job output path (SignInfo/Job/OutputPath)");

            lar.Run();
        }

        private static void Usage()
        {
            Console.Error.WriteLine("Usage: SignCodeRun <program> <arg1> <arg2> <arg3> ...");
        }

        public void Run()
        {
            // These must be set before Process.Start, since the child gets this process's
            // environment when it starts.
            Environment.SetEnvironmentVariable("Sign.Job.Number", this.JobNumber);
            Environment.SetEnvironmentVariable("Sign.Job.OutputPath", this.JobOutputPath);

            string program = Arguments[this.StartIndex];

            ProcessStartInfo psi = new ProcessStartInfo(program);
            // Each argument is handed on as it came, so one containing spaces stays whole.
            for (int i = this.StartIndex + 1; i < Arguments.Length; i++) psi.ArgumentList.Add(Arguments[i]);
            // ArgumentList takes effect only with UseShellExecute false.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = false;

            Process process = Process.Start(psi);
            // Waits without a timeout, then passes on the child's exit code.
            process.WaitForExit();
            Environment.ExitCode = process.ExitCode;
        }

    }
}
