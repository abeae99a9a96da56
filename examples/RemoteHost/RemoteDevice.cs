// Stand-in for a phone running a DACP remote app, the device the server pairs with: it offers
// pairing (_touch-remote._tcp with its Pair id) and answers /pair on loopback with its pairing guid
// when the pairing code matches the pass code it shows.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Melloware.DACP;
using ZeroconfService;

namespace RemoteHost
{
    /// <summary>
    /// Acts as a pairing remote for the server to discover: it publishes a Zeroconf service
    /// carrying its Pair id and serves HTTP on a free loopback port from a background thread. A
    /// /pair request with the right pairingcode gets a DMAP cmpa container holding the guid,
    /// service name and device type; anything else gets 404. Dispose withdraws the service and
    /// closes the listener, which ends the serving thread.
    /// </summary>
    public class RemoteDevice : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string pair;

        public RemoteDevice(string name, ulong guid, string passCode)
        {
            Guid = guid;
            PassCode = passCode;
            // The low eight hex digits of the guid followed by a fixed eight-character suffix, 16
            // characters in all; it is both the service name and the TXT Pair value.
            pair = guid.ToString("X16").Substring(8) + "C0FFEE00";
            int port = FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Service = new NetService("local.", "_touch-remote._tcp", pair, port);
            Service.TXTRecordData = NetService.DataFromTXTRecordDictionary(new Hashtable
            {
                { "DvNm", name }, { "Pair", pair }, { "RemV", "10000" }, { "DvTy", "iPhone" }, { "txtvers", "1" }
            });
            Service.Publish();
        }

        public NetService Service { get; private set; }
        public ulong Guid { get; private set; }
        public string PassCode { get; private set; }

        /// <summary>A TCP port free on loopback at the moment.</summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The probe releases it before returning,
            // so another process could take it before the listener binds.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends this thread.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string expected;
                using (MD5 md5 = MD5.Create())
                    expected = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(
                        pair + string.Concat(PassCode.Select(digit => digit + "\0"))))).Replace("-", "");
                if (context.Request.Url.AbsolutePath == "/pair" && context.Request.QueryString["pairingcode"] == expected)
                {
                    byte[] body = new DmapWriter().Container("cmpa", w => w.Long("cmpg", Guid)
                        .String("cmnm", Service.Name).String("cmty", "iPhone")).ToArray();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Service.Stop();
            listener.Close();
        }
    }
}
