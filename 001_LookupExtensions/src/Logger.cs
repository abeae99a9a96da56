/*
 * Provides a COM-visible singleton that sends info and error text to a log4net logger named
 * "VisualizerLogger". Init builds a log4net XML configuration in memory and applies it. With a
 * file path it uses a rolling file appender; with an empty string it uses a trace appender.
 * LogInfo and LogError then write through the static ILog. SetupLogging hands its arguments to
 * LookupExtensions.Log.Instance.
 */
using System;
using LookupExtensions;
using System.Runtime.InteropServices;
using log4net.Config;
using log4net;
using System.Xml;

namespace LookupExtensions
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("62B2F093-0D8C-4105-A493-8490003F00BD")]
    [ComVisible(true)]
    public class Logger : ILogger
    {
        #region Singleton
        /// <summary>
        /// Creates the instance on first access and returns that same object on later calls.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                if (instance == null)
                    instance = new Logger();
                return instance;
            }
        }

        private static Logger instance;
        #endregion

        /// <summary>
        /// The logger is fetched by name when the type initializes, so Init's later configuration
        /// changes the appenders this same named logger writes to.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger("VisualizerLogger");

        public Logger Init(string logFile)
        {
            try
            {
                // An empty string selects the trace configuration; any other value is treated as a
                // log file path.
                if (logFile != string.Empty)
                {
                    // The file appender rolls by both date and size, at 10MB per file with up to
                    // 14 backups. additivity='false' keeps these events out of the root logger.
                    string cfg = @"<?xml version='1.0' encoding='utf-8' ?>
                                                    <log4net>
                                                      <appender name='VisualizerLogger' type='log4net.Appender.RollingFileAppender'>
                                                        <file value='' />
                                                        <appendToFile value='true' />
                                                        <rollingStyle value='Composite' />
                                                        <maxSizeRollBackups value='14' />
                                                        <maximumFileSize value='10MB' />
                                                        <datePattern value='yyyy-MM-dd' />
                                                        <layout type='log4net.Layout.PatternLayout'>
                                                          <conversionPattern value='%date{dd MMM yyyy HH:mm:ss,fff}  [%-5level] - (%-2thread) - %message%newline' />
                                                        </layout>
                                                      </appender>

                                                        <logger name='VisualizerLogger' additivity='false'>
                                                          <level value='ALL' />
                                                          <appender-ref ref='VisualizerLogger' />
                                                        </logger>


                                                    </log4net>";

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(cfg);
                    // The path is set through the DOM rather than spliced into the string, so
                    // quotes or ampersands in it are escaped as valid XML.
                    XmlNodeList fileNodes = doc.GetElementsByTagName("file");
                    if (fileNodes.Count > 0)
                    {
                        fileNodes[0].Attributes["value"].InnerText = logFile;
                    }

                    // Set up new logger
                    XmlConfigurator.Configure(doc.DocumentElement);
                }
                else
                { //log to VisualStudio
                    // TraceAppender writes to System.Diagnostics.Trace, which appears in the
                    // Visual Studio output window while debugging.
                    string cfg = @"<?xml version='1.0' encoding='utf-8' ?>
                                                    <log4net>
	                                                    <appender name='VisualizerLogger' type='log4net.Appender.TraceAppender'>
                                                        <layout type='log4net.Layout.PatternLayout'>
                                                             <conversionPattern value='%date{dd MMM yyyy HH:mm:ss,fff}  [%-5level] - (%-2thread) - %message%newline' />
                                                        </layout>
	                                                    </appender>
 
                                                        <logger name='VisualizerLogger' additivity='false'>
                                                          <level value='ALL' />
                                                          <appender-ref ref='VisualizerLogger' />
                                                        </logger>
                                                    </log4net>";


                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(cfg);
                    // Set up new logger
                    XmlConfigurator.Configure(doc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed and reported through Log, which may have no working
                // appender if configuration itself failed.
                Log.Error("APTunesServer Server Error: " + ex.Message, ex);
            }

            // Returning the instance allows chained use such as Logger.Instance.Init(path).
            return this;
        }

        /// <summary>
        /// Sets up the dated log of LookupExtensions.Log, which this log4net log writes into.
        /// </summary>
        public void SetupLogging(string _logDirectory, string _baseName)
        {
            // The namespace is written out because Log inside this class means the static ILog
            // field, not the Log type.
            LookupExtensions.Log.Instance.SetupLogging(_logDirectory, _baseName);
        }

        public void LogInfo(string logText)
        {
            // The configured level is ALL, so both Info and Error events reach the appender.
            Log.Info(logText);
        }

        public void LogError(string logText)
        {
            Log.Error(logText);
        }
    }
}
