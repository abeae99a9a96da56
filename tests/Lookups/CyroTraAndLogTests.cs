/*
 * Checks how category strings are tidied, and checks that both the plain dated log file and the
 * shared logger write their lines into a file named after today's date. The logging tests find
 * that file by building its name from the prefix and DateTime.Now in yyyy-MM-dd form. They
 * therefore depend on the date not changing between writing and reading.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using LookupExtensions;
using Xunit;

namespace Tests.Lookups {
    [Collection("Lookups")]
    public class CyroTraAndLogTests {
        [Theory]
        [InlineData(true, "Rock,Pop,Artist's")]
        [InlineData(false, "Rock")]
        public void CategoryStringsAreTidied(bool allowMultiple, string expected) {
            // The input mixes semicolons and commas, repeats rock with a different case, and pads
            // with spaces. The expected values show that case duplicates collapse into one, each
            // name is capitalised and input order is kept. Without allowMultiple only the first
            // category remains.
            Assert.Equal(expected, new CyroTra().SanitizeCategoryString(" rock; Rock ,pop, artist's", allowMultiple));
        }

        [Fact]
        public void LogFileWritesToADatedFileInAnyCulture() {
            var dir = LookupTestSupport.NewTempDir();
            Directory.CreateDirectory(dir);
            var culture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is pinned to en-US and put back in finally, so no other test on
            // this thread sees a changed culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try {
                ILogFile logFile = new LogFile();
                logFile.Init(dir + Path.DirectorySeparatorChar + "played_");
                logFile.WriteLog("first");
                logFile.WriteLog("second");
            } finally {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            var lines = File.ReadAllLines(Path.Combine(dir, "played_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": first", lines[0]);
            Assert.EndsWith(": second", lines[1]);
        }

        [Fact]
        public void SetupLoggingAlsoSendsTheLog4netLogToTheDatedFile() {
            var dir = LookupTestSupport.NewTempDir();
            // The host sets up logging through the COM class; EchoNestArtistLookup writes to Logger.Log.
            ILogger logger = new Log();
            logger.SetupLogging(dir, "host");
            logger.LogInfo("from the host");
            Log.Error("from a lookup");
            Logger.Log.Info("from log4net");

            // ReadShared opens the log with ReadWrite and Delete sharing, so the read does not
            // fail if the logger still has the file open for writing.
            var text = Encoding.UTF8.GetString(LookupTestSupport.ReadShared(Path.Combine(dir, "host_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
            Assert.Contains("[info   ] from the host", text);
            Assert.Contains("[error  ] from a lookup", text);
            Assert.Contains("[INFO ] - ", text);
            Assert.Contains("from log4net", text);
        }
    }
}
