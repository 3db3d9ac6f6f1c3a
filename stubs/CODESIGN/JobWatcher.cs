// Stand-in for the signing service's client library: watches a job through the status
// document that the service serves at http://{server}:{port}/{jobNumber}.xml.
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace CODESIGN.Submitter
{
    public class JobWatcher
    {
        public bool IsDone { get; private set; }
        public bool IsSuccess { get; private set; }
        public bool IsPartial { get; private set; }
        public int TotalSigned { get; private set; }
        public long TotalByteSize { get; private set; }
        public Dictionary<int, JobError> ErrorList { get; private set; } = new Dictionary<int, JobError>();
        public Dictionary<string, JobFile> FailedFileList { get; private set; } = new Dictionary<string, JobFile>();

        public void Watch(string jobNumber, string server, int port, bool wait)
        {
            string url = string.Format("http://{0}:{1}/{2}.xml", server, port, jobNumber);
            Load(url);
            // Asks again once a second, at most 10 times, while the job is not done.
            for (int i = 0; wait && !IsDone && i < 10; i++)
            {
                Thread.Sleep(1000);
                Load(url);
            }
        }

        private void Load(string url)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(url);
            XmlElement job = doc.DocumentElement;
            IsDone = job.GetAttribute("Done") == "true";
            IsSuccess = job.GetAttribute("Success") == "true";
            IsPartial = job.GetAttribute("Partial") == "true";
            int.TryParse(job.GetAttribute("Signed"), out int signed);
            TotalSigned = signed;
            long.TryParse(job.GetAttribute("Bytes"), out long bytes);
            TotalByteSize = bytes;

            ErrorList = new Dictionary<int, JobError>();
            foreach (XmlElement error in job.SelectNodes("Error"))
            {
                JobError jobError = new JobError(int.Parse(error.GetAttribute("Number")), error.GetAttribute("Description"), error.GetAttribute("Explanation"));
                ErrorList[jobError.Number] = jobError;
            }
            FailedFileList = new Dictionary<string, JobFile>();
            foreach (XmlElement failed in job.SelectNodes("Failed"))
            {
                JobFile jobFile = new JobFile(failed.GetAttribute("Path"));
                FailedFileList[jobFile.FileFullPath] = jobFile;
            }
        }
    }

    public class JobError
    {
        public int Number { get; }
        public string Description { get; }
        public string Explanation { get; }

        public JobError(int number, string description, string explanation)
        {
            Number = number;
            Description = description;
            Explanation = explanation;
        }
    }

    public class JobFile
    {
        public string FileFullPath { get; }

        public JobFile(string fileFullPath)
        {
            FileFullPath = fileFullPath;
        }
    }
}
