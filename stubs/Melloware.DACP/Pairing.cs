// Replacement for the pairing part of the Melloware DACP library: the store of paired remotes and
// their sessions, the pairing with a remote by the pass code it shows, and the pass code dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZeroconfService;

namespace Melloware.DACP
{
    /// <summary>The paired remotes (pairing guid → session id, 0 while logged out), kept in a file between runs.</summary>
    public class DACPPairingDatabase
    {
        public bool RespectClearCueCommand = true;
        public readonly Dictionary<string, int> DACPClients = new Dictionary<string, int>();
        private readonly Random random = new Random();
        private string path;

        /// <summary>The name this library is announced and pairs under (a 64-bit id in hex).</summary>
        public string ServiceName { get; private set; }

        public static DACPPairingDatabase Initialize(DACPServer server)
        {
            DACPPairingDatabase database = new DACPPairingDatabase();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), server.GetApplicationName());
            database.path = Path.Combine(folder, server.GetApplicationName() + ".pairings");
            if (File.Exists(database.path))
            {
                foreach (string line in File.ReadAllLines(database.path))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    if (pair[0] == "ServiceName") database.ServiceName = pair[1];
                    else if (pair[0] == "RespectClearCueCommand") database.RespectClearCueCommand = bool.Parse(pair[1]);
                    else if (pair[0] == "Guid") database.DACPClients[pair[1]] = 0;
                }
            }
            if (database.ServiceName == null)
            {
                byte[] id = new byte[8];
                database.random.NextBytes(id);
                database.ServiceName = BitConverter.ToString(id).Replace("-", "");
                database.Store();
            }
            return database;
        }

        public void Store()
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, new[] { "ServiceName=" + ServiceName, "RespectClearCueCommand=" + RespectClearCueCommand }
                    .Concat(DACPClients.Keys.Select(guid => "Guid=" + guid)));
            }
        }

        public void AddPairing(string guid)
        {
            lock (this) DACPClients[NormalizeGuid(guid)] = 0;
            Store();
        }

        /// <summary>Wakes the logins waiting for a pairing.</summary>
        public void Pulse()
        {
            lock (this) Monitor.PulseAll(this);
        }

        /// <summary>/login?pairing-guid=0x…: a new session for a paired guid; an unknown guid waits up to 5 s for its pairing.</summary>
        public DACPResponse Login(HttpListenerRequest request)
        {
            string guid = NormalizeGuid(request.QueryString["pairing-guid"]);
            DateTime until = DateTime.UtcNow.AddSeconds(5);
            lock (this)
            {
                while (!DACPClients.ContainsKey(guid) && DateTime.UtcNow < until)
                    Monitor.Wait(this, until - DateTime.UtcNow);
                if (!DACPClients.ContainsKey(guid))
                    throw new DACPSecurityException("Not paired: " + guid);
                LoginResponse response = new LoginResponse(request);
                response.SessionId = random.Next(1, int.MaxValue);
                DACPClients[guid] = response.SessionId;
                return response;
            }
        }

        public void CheckSession(HttpListenerRequest request)
        {
            int session;
            lock (this)
                if (!int.TryParse(request.QueryString["session-id"], out session) || session == 0 || !DACPClients.ContainsValue(session))
                    throw new DACPSecurityException("Unknown session");
        }

        public void Logout(HttpListenerRequest request)
        {
            lock (this)
                foreach (string guid in DACPClients.Keys.ToList())
                    if (DACPClients[guid].ToString() == request.QueryString["session-id"]) DACPClients[guid] = 0;
        }

        private static string NormalizeGuid(string guid)
        {
            ulong value;
            if (guid == null) return "";
            guid = guid.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? guid.Substring(2) : guid;
            return ulong.TryParse(guid, System.Globalization.NumberStyles.HexNumber, null, out value) ? value.ToString("X16") : guid;
        }
    }

    /// <summary>Follows the remotes that offer pairing (_touch-remote._tcp) and pairs with one by its pass code.</summary>
    public class DACPPairingServer
    {
        public readonly Dictionary<string, NetService> Services = new Dictionary<string, NetService>();
        private readonly DACPServer server;
        private readonly NetServiceBrowser browser = new NetServiceBrowser();

        public DACPPairingServer(DACPServer server)
        {
            this.server = server;
            browser.DidFindService += (b, service, moreComing) =>
            {
                service.DidResolveService += Resolved;
                service.ResolveWithTimeout(5);
            };
            browser.DidRemoveService += (b, service, moreComing) =>
            {
                lock (Services) Services.Remove(service.Name);
                server.OnClientListChanged();
            };
            // Remotes already offering pairing are reported at once, and the server reads them here.
            DACPServer.PairingServer = this;
            browser.SearchForService("_touch-remote._tcp", "local.");
        }

        private void Resolved(NetService service)
        {
            lock (Services) Services[service.Name] = service;
            server.OnClientListChanged();
        }

        public void Stop()
        {
            browser.Stop();
        }

        /// <summary>
        /// Sends the remote MD5(Pair + each pass code digit followed by a zero byte) at /pair, and
        /// stores the pairing guid (cmpg) of its cmpa reply.
        /// </summary>
        public void PairService(NetService service, string passCode)
        {
            byte[] pair = (byte[])NetService.DictionaryFromTXTRecordData(service.TXTRecordData)["Pair"];
            StringBuilder code = new StringBuilder(Encoding.UTF8.GetString(pair));
            foreach (char digit in passCode) code.Append(digit).Append('\0');
            byte[] hash;
            using (MD5 md5 = MD5.Create()) hash = md5.ComputeHash(Encoding.UTF8.GetBytes(code.ToString()));
            string url = string.Format("http://{0}/pair?pairingcode={1}&servicename={2}",
                service.Addresses[0], BitConverter.ToString(hash).Replace("-", ""), DACPServer.PairingDatabase.ServiceName);
            byte[] reply;
            using (WebClient client = new WebClient()) reply = client.DownloadData(url);
            byte[] guid = FindItem(reply, "cmpa", "cmpg");
            if (guid == null || guid.Length != 8) throw new InvalidDataException("No pairing guid from " + service.Name);
            DACPServer.PairingDatabase.AddPairing(BitConverter.ToString(guid).Replace("-", ""));
            DACPServer.ReleaseAllLatches();
        }

        private static byte[] FindItem(byte[] dmap, string container, string tag)
        {
            for (int i = 8; i + 8 <= dmap.Length && Encoding.ASCII.GetString(dmap, 0, 4) == container; )
            {
                int length = (dmap[i + 4] << 24) | (dmap[i + 5] << 16) | (dmap[i + 6] << 8) | dmap[i + 7];
                if (Encoding.ASCII.GetString(dmap, i, 4) == tag) return dmap.Skip(i + 8).Take(length).ToArray();
                i += 8 + length;
            }
            return null;
        }
    }

    /// <summary>Asks the user for the 4-digit pass code that the remote shows.</summary>
    public class DACPPairingForm : Form
    {
        private readonly TextBox passCode = new TextBox { MaxLength = 4, Left = 12, Top = 36, Width = 80 };

        public DACPPairingForm()
        {
            Text = "Pair a remote";
            ClientSize = new System.Drawing.Size(260, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 100, Top = 66 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 180, Top = 66, Width = 70 };
            Controls.Add(new Label { Text = "Pass code shown on the remote:", Left = 12, Top = 12, Width = 240 });
            Controls.AddRange(new Control[] { passCode, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string GetPassCode()
        {
            return passCode.Text;
        }
    }
}
