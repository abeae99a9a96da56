using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LookupExtensions;

namespace Tests.Lookups {
    static class LookupTestSupport {
        static readonly object gate = new object();

        public static string NewTempDir() {
            return Path.Combine(Path.GetTempPath(), "lookups-" + Guid.NewGuid().ToString("N"));
        }

        // Log.Info throws until SetupLogging has named a folder, and the lookups log as they go.
        public static void EnsureLogging() {
            lock (gate) {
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

    // Serves the given bodies by path on a free loopback port; any other path is a 404.
    sealed class LoopbackServer : IDisposable {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> bodies;
        public string BaseUrl { get; }

        public LoopbackServer(Dictionary<string, byte[]> bodies) {
            this.bodies = bodies;
            BaseUrl = $"http://127.0.0.1:{RemoteHost.RemoteDevice.FreePort()}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public static byte[] Body(string name) {
            // Odd lengths, so that a buffer returned whole would show its trailing zeros.
            return Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(name, 37)));
        }

        async Task Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                if (bodies.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body)) {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                } else {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() {
            listener.Close();
        }
    }
}
