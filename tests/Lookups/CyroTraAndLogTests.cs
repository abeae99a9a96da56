using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LookupExtensions;
using Xunit;

namespace Tests.Lookups {
    [Collection("Lookups")]
    public class CyroTraAndLogTests {
        [Fact]
        public void MakeFullPathEndsAFolderWithOneSeparator() {
            var folder = Path.Combine(Path.GetTempPath(), "Promotions");
            var full = folder + Path.DirectorySeparatorChar;
            Assert.Equal(full, CyroTra.MakeFullPath(folder));
            Assert.Equal(full, CyroTra.MakeFullPath(full));
        }

        [Fact]
        public void ReplaceInvalidCharsGivesAUsableFolderName() {
            var name = CyroTra.ReplaceInvalidChars("AC/DC");
            Assert.Equal("AC_DC", name);
            var dir = Path.Combine(LookupTestSupport.NewTempDir(), name);
            Directory.CreateDirectory(dir);
            Assert.Equal(name, Path.GetFileName(dir));
        }

        [Fact]
        public void ShuffleReordersTheListInPlace() {
            var list = Enumerable.Range(0, 100).ToList();
            CyroTra.Shuffle(list);
            Assert.Equal(Enumerable.Range(0, 100), list.OrderBy(i => i));
            Assert.NotEqual(Enumerable.Range(0, 100), list);
        }

        [Fact]
        public void LogFileWritesToADatedFileInAnyCulture() {
            var dir = LookupTestSupport.NewTempDir();
            Directory.CreateDirectory(dir);
            var culture = Thread.CurrentThread.CurrentCulture;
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

            var text = Encoding.UTF8.GetString(LookupTestSupport.ReadShared(Path.Combine(dir, "host_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
            Assert.Contains("[info   ] from the host", text);
            Assert.Contains("[error  ] from a lookup", text);
            Assert.Contains("[INFO ] - ", text);
            Assert.Contains("from log4net", text);
        }
    }
}
