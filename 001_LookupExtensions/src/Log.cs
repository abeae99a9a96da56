using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace LookupExtensions
{
    [ComVisible(true)]
    [Guid("E8734A71-14AA-4860-9B0B-3C33421623C6")]
    [ClassInterface(ClassInterfaceType.None)]

    public class Log : ILogger
    {
        /// <summary>
        /// Lazily created. SetupLogging must still run before any entry is written, since the file
        /// name is built from logDirectory.
        /// </summary>
        private static Log instance = null;

        public static string logDirectory;
        public static string baseName;
        public static string logFileName;
        public static System.DateTime currentLogFileDate;
        private const string cFileListenerName = "FileListener";

        public static Log Instance
        {
            get
            {
                if (instance == null) instance = new Log();
                return instance;
            }
        }

        public void LogError(string logText)
        {
            Error(logText);
        }

        public void LogInfo(string logText)
        {
            Info(logText);
        }

        /// <summary>
        /// Writes an Error log entry.
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message)
        {
            WriteErrorEntry(message, "error");
        }

        public static void Error(Exception ex)
        {
            WriteErrorEntry(ex.Message + "\n" + ex.StackTrace, "error");
        }


        /// <summary>
        /// Writes  a warning log entry
        /// </summary>
        /// <param name="message"></param>
        public static void Warning(string message)
        {
            WriteEntry(message, "warning");
        }

        /// <summary>
        /// Writes a Info log entry.
        /// </summary>
        /// <param name="message"></param>
        public static void Info(string message)
        {
            WriteEntry(message, "info");
        }

        /// <summary>
        /// Writes a log entry to the trail.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        private static void WriteEntry(string message, string type)
        {
            // The type is padded to seven columns, so "info" becomes "info   " and lines up with
            // "warning".
            WriteToTrace(string.Format("{0} [{1,-7}] {2}", DateTime.Now.ToString("ddd dd-MM-yyyy HH:mm:ss"),type, message));
        }

        /// <summary>
        /// Writes a error log entry to the trail.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        private static void WriteErrorEntry(string message, string type)
        {
            WriteToTrace(string.Format("{0} [{1,-7}] {2} ({3})", DateTime.Now.ToString("ddd dd-MM-yyyy HH:mm:ss"), type, message, GetCallerInformation()));
        }

        /// <summary>
        /// Write the line to the trace log
        /// </summary>
        /// <param name="text"></param>
        private static void WriteToTrace(string text)
        {
            //somehow need to trigger for new day ;)
            if (Log.currentLogFileDate != DateTime.Today)
            {
                // Switches to a new dated file on the first entry written after midnight.
                SetFileListener();
            }
            Trace.WriteLine(text);
        }

        private static string GetCallerInformation()
        {
            // Frames 0 to 2 are this method, WriteErrorEntry and Error, so frame 3 is whoever
            // called Error, which is LogError itself when it is used. File and line are empty
            // without symbol files.
            const int cFrameOffset = 3;
            string callerInformation = "-";

            StackTrace trace = new StackTrace(true);
            if (trace.FrameCount >= cFrameOffset)
            {
                StackFrame frame = trace.GetFrame(cFrameOffset);
                callerInformation = string.Format("Filename {0} LineNumber {1} ", frame.GetFileName(), frame.GetFileLineNumber());
            }
            return callerInformation;
        }

        public void SetupLogging(string _logDirectory, string _baseName)
        {
            logDirectory = _logDirectory;
            baseName = _baseName;
            if (!System.IO.Directory.Exists(logDirectory))
            {
                System.IO.Directory.CreateDirectory(logDirectory);
            }
            // Each entry reaches the file at once, so DumpLog copies up-to-date content.
            Trace.AutoFlush = true;
            Trace.IndentSize = 4;

            Trace.Listeners.Add(new ConsoleTraceListener());
            SetFileListener();
            // The log4net log (Logger.Log) then writes through Trace into the same file.
            Logger.Instance.Init(string.Empty);
        }
        private static void SetFileListener()
        {
            Log.currentLogFileDate = System.DateTime.Today;
            // Named baseName_yyyy-MM-dd.log inside logDirectory.
            logFileName = Path.Combine(logDirectory, String.Format("{0}_{1}.log", baseName, DateTime.Now.ToString("yyyy-MM-dd")));
            // Closing and removing by name first keeps a single open file listener across day changes.
            Trace.Listeners[Log.cFileListenerName]?.Close();
            Trace.Listeners.Remove(Log.cFileListenerName);
            Trace.Listeners.Add(new TextWriterTraceListener(logFileName, Log.cFileListenerName));
        }

        /// <summary>
        /// Create a snapshot
        /// </summary>
        public static void DumpLog()
        {
            try
            {
                string snapshotFileName = Path.Combine(logDirectory, String.Format("{0}_{1}.log", baseName, "Snapshot"));
                // Overwrites the previous snapshot. A copy failure is logged, not thrown.
                File.Copy(logFileName, snapshotFileName, true);
            }
            catch (Exception e)
            {
                Log.Error(String.Format("Cannot duplicate log, Exception: {0}", e));
            }
        }
    }
}
