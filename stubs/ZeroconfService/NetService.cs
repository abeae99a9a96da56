// Stand-in for ZeroconfService (the .NET wrapper over Apple's Bonjour, dnssd.dll). There is no
// multicast DNS here: a published service is seen only by browsers in the same process, and it
// resolves to the loopback address. TXT records keep the DNS-SD format (length-prefixed key=value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ZeroconfService
{
    /// <summary>
    /// Published services and active browsers sit in two process-wide lists guarded by the
    /// Published lock. Publish and Stop tell every browser at once, on the calling thread. A
    /// browser hands out unresolved copies with port 0, and ResolveWithTimeout fills them from the
    /// published entry with the same type and name.
    /// </summary>
    public delegate void NetServiceEventHandler(NetService service);

    public delegate void NetServiceBrowserServiceEventHandler(NetServiceBrowser browser, NetService service, bool moreComing);

    public class DNSServiceException : Exception
    {
        public DNSServiceException(string message) : base(message) { }
    }

    public class NetService
    {
        internal static readonly List<NetService> Published = new List<NetService>();

        public NetService(string domain, string type, string name, int port)
        {
            Domain = domain;
            Type = type;
            Name = name;
            Port = port;
            Addresses = new List<IPEndPoint>();
        }

        public string Domain { get; private set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public int Port { get; private set; }
        public IList Addresses { get; private set; }
        public byte[] TXTRecordData { get; set; }
        public event NetServiceEventHandler DidResolveService;

        /// <summary>Bonjour daemon version; the stand-in is always present.</summary>
        public static string DaemonVersion { get { return "stand-in"; } }

        public void Publish()
        {
            NetServiceBrowser[] browsers;
            lock (Published)
            {
                Published.Add(this);
                browsers = NetServiceBrowser.Browsers.ToArray();
            }
            foreach (NetServiceBrowser browser in browsers)
                browser.Found(this);
        }

        public void Stop()
        {
            NetServiceBrowser[] browsers;
            lock (Published)
            {
                if (!Published.Remove(this)) return;
                browsers = NetServiceBrowser.Browsers.ToArray();
            }
            foreach (NetServiceBrowser browser in browsers)
                browser.Removed(this);
        }

        /// <summary>Resolves a service seen by a browser to this machine's loopback address.</summary>
        public void ResolveWithTimeout(int seconds)
        {
            // The timeout is ignored: DidResolveService fires before this call returns, and a name
            // that is no longer published gets no callback at all.
            NetService published;
            lock (Published)
                published = Published.Find(s => s.Type == Type && s.Name == Name);
            if (published == null) return;
            Addresses = new List<IPEndPoint> { new IPEndPoint(IPAddress.Loopback, published.Port) };
            Port = published.Port;
            TXTRecordData = published.TXTRecordData;
            DidResolveService?.Invoke(this);
        }

        public static IDictionary DictionaryFromTXTRecordData(byte[] txtRecordData)
        {
            Hashtable dictionary = new Hashtable();
            for (int i = 0; txtRecordData != null && i < txtRecordData.Length; i += 1 + txtRecordData[i])
            {
                string entry = Encoding.UTF8.GetString(txtRecordData, i + 1, txtRecordData[i]);
                int equals = entry.IndexOf('=');
                if (equals < 0)
                {
                    dictionary[entry] = null;
                    continue;
                }
                int keyLength = Encoding.UTF8.GetByteCount(entry.Substring(0, equals));
                byte[] value = new byte[txtRecordData[i] - keyLength - 1];
                Array.Copy(txtRecordData, i + 2 + keyLength, value, 0, value.Length);
                dictionary[entry.Substring(0, equals)] = value;
            }
            return dictionary;
        }

        public static byte[] DataFromTXTRecordDictionary(IDictionary dictionary)
        {
            MemoryStream data = new MemoryStream();
            foreach (DictionaryEntry entry in dictionary)
            {
                byte[] value = entry.Value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(entry.Value));
                byte[] key = Encoding.UTF8.GetBytes(entry.Key + "=");
                data.WriteByte((byte)(key.Length + value.Length));
                data.Write(key, 0, key.Length);
                data.Write(value, 0, value.Length);
            }
            return data.ToArray();
        }
    }

    public class NetServiceBrowser
    {
        internal static readonly List<NetServiceBrowser> Browsers = new List<NetServiceBrowser>();
        private string type;

        public event NetServiceBrowserServiceEventHandler DidFindService;
        public event NetServiceBrowserServiceEventHandler DidRemoveService;

        /// <summary>Reports every service of the type already published, then those published later.</summary>
        public void SearchForService(string type, string domain)
        {
            // The domain argument is ignored, and services match on type alone.
            NetService[] found;
            lock (NetService.Published)
            {
                this.type = type;
                Browsers.Add(this);
                found = NetService.Published.FindAll(s => s.Type == type).ToArray();
            }
            for (int i = 0; i < found.Length; i++)
                DidFindService?.Invoke(this, Copy(found[i]), i < found.Length - 1);
        }

        public void Stop()
        {
            lock (NetService.Published)
                Browsers.Remove(this);
        }

        internal void Found(NetService service)
        {
            if (service.Type == type) DidFindService?.Invoke(this, Copy(service), false);
        }

        internal void Removed(NetService service)
        {
            if (service.Type == type) DidRemoveService?.Invoke(this, Copy(service), false);
        }

        // A browser sees a new, unresolved record of the service, as Bonjour hands it over.
        private static NetService Copy(NetService service)
        {
            return new NetService(service.Domain, service.Type, service.Name, 0);
        }
    }
}
