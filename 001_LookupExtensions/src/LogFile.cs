using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
    [ComVisible(true)]
    [Guid("850F9395-CC09-4925-937E-0D112CFDA13E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LogFile : ILogFile
    {
        private string path;

        public void Init(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Appends one line per call to path + yyyy-MM-dd + ".txt". Init must run first, and path
        /// must end with its own separator if it names a folder.
        /// </summary>
        public void WriteLog(string text)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            TextWriter logfile = new StreamWriter(path + date + ".txt", true);
            string time = DateTime.Now.ToLongTimeString() + ": ";
            logfile.WriteLine(time + text);
            logfile.Close();
        }
    }
}
