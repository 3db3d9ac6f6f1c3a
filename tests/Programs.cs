using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Tests
{
    // Runs a built program as its users do: with dotnet, in a working directory, with
    // Sign.OutputInfo set when an info file is given.
    static class Programs
    {
        public static (int ExitCode, string Out, string Error) Run(string program, string workDir, string infoFile, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet");
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            psi.WorkingDirectory = workDir ?? Directory.CreateTempSubdirectory().FullName;
            psi.Environment["Sign.OutputInfo"] = infoFile;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process process = Process.Start(psi))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                process.WaitForExit();
                return (process.ExitCode, output.Result, error.Result);
            }
        }

        // Writes a job's info file into the working directory and returns its path.
        public static string WriteInfo(string workDir, string fileName, string number, string outputPath)
        {
            string infoFile = Path.Combine(workDir, fileName);
            string output = outputPath == null ? "" : "<OutputPath>" + outputPath + "</OutputPath>";
            File.WriteAllText(infoFile, "<SignInfo><Job><Number>" + number + "</Number>" + output + "</Job></SignInfo>");
            return infoFile;
        }
    }
}
