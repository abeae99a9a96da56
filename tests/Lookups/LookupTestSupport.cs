/*
 * Helpers shared by the lookup and licence tests: unique temp folder paths, a one-time logging
 * setup guarded by a lock, and reading a file that another stream may still hold open.
 */
using System;
using System.IO;
using LookupExtensions;

namespace Tests.Lookups {
    static class LookupTestSupport {
        static readonly object gate = new object();

        public static string NewTempDir() {
            // Only a path is returned and nothing is created here, which is why the LogFile test
            // creates its folder itself.
            return Path.Combine(Path.GetTempPath(), "lookups-" + Guid.NewGuid().ToString("N"));
        }

        // Log.Info throws until SetupLogging has named a folder, and the lookups log as they go.
        public static void EnsureLogging() {
            lock (gate) {
                // Without the lock, two test classes running in parallel could both see a null
                // folder and set up logging twice.
                if (Log.logDirectory == null) new Log().SetupLogging(NewTempDir(), "tests");
            }
        }

        public static byte[] ReadShared(string path) {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var ms = new MemoryStream()) {
                fs.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
