// Stands in for the web services that the lookups of 001_LookupExtensions call: Last.fm, MusicBrainz,
// Cover Art Archive, Discogs, EchoNest (shut down), AllMusic and the hosts of the images their
// answers point to. It is an HTTP proxy on loopback: the lookups' own proxy setting
// (Init(host, port, ...)) sends their http:// requests here with absolute URIs; https:// hosts are
// sent here by the caller with WebRequest.RegisterPrefix. Each request is answered from the Catalog.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LookupServices
{
  public class Answer
  {
    public int Status;
    public string Type;
    public byte[] Body;
    public Dictionary<string, string> Headers = new Dictionary<string, string>();

    public Answer(int status, string type, byte[] body)
    {
      Status = status; Type = type; Body = body;
    }
  }

  public partial class LookupServer : IDisposable
  {
    private readonly TcpListener listener;
    private readonly ConcurrentDictionary<string, byte[]> drawnImages = new ConcurrentDictionary<string, byte[]>();

    public Catalog Catalog { get; }

    /// <summary>Hosts whose service answers as during an outage.</summary>
    public HashSet<string> OfflineHosts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Called with one line per request served.</summary>
    public Action<string> Trace { get; set; }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>Port 0 takes a free port; read it from Port after Start.</summary>
    public LookupServer(int port = 0)
    {
      Catalog = Catalog.CreateSample();
      listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
      listener.Start();
      new Thread(AcceptLoop) { IsBackground = true, Name = "LookupServer" }.Start();
    }

    public void Dispose()
    {
      listener.Stop();
    }

    private void AcceptLoop()
    {
      while (true)
      {
        TcpClient client;
        try { client = listener.AcceptTcpClient(); }
        catch (Exception) { return; } // stopped
        ThreadPool.QueueUserWorkItem(_ => Serve(client));
      }
    }

    private void Serve(TcpClient client)
    {
      client.NoDelay = true;
      using (client)
      using (var stream = client.GetStream())
      {
        // The connection stays open for further requests (HTTP/1.1 keep-alive) until the client
        // closes it: clients that leave responses unclosed still get each one complete.
        string head;
        try
        {
          while ((head = ReadHead(stream)) != null)
            Reply(stream, head);
        }
        catch (IOException) { } // closed by the client
      }
    }

    private void Reply(Stream stream, string head)
    {
      var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
      var parts = lines[0].Split(' ');
      Answer answer;
      Uri uri = null;
      try
      {
        // A proxy request names the whole URL; a direct one names the path, with the host in Host.
        var host = lines.Where(l => l.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(5).Trim()).FirstOrDefault();
        uri = parts[1].StartsWith("http://") ? new Uri(parts[1]) : new Uri("http://" + host + parts[1]);
        answer = parts[0] == "GET" ? Route(uri) : Text(405, "Only GET is served here.");
      }
      catch (Exception ex)
      {
        answer = Text(500, ex.Message);
      }
      Trace?.Invoke($"{parts[0]} {uri?.ToString() ?? parts.ElementAtOrDefault(1)} -> {answer.Status}");
      var sb = new StringBuilder();
      sb.Append($"HTTP/1.1 {answer.Status} {HttpWorkerRequest.GetStatusDescription(answer.Status)}\r\n");
      sb.Append($"Content-Type: {answer.Type}\r\nContent-Length: {answer.Body.Length}\r\n");
      foreach (var header in answer.Headers)
        sb.Append($"{header.Key}: {header.Value}\r\n");
      sb.Append("\r\n");
      var bytes = Encoding.ASCII.GetBytes(sb.ToString());
      stream.Write(bytes, 0, bytes.Length);
      stream.Write(answer.Body, 0, answer.Body.Length);
    }

    private static string ReadHead(Stream stream)
    {
      var head = new StringBuilder();
      while (head.Length < 65536)
      {
        int b = stream.ReadByte();
        if (b < 0) return null;
        head.Append((char)b);
        if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
          return head.ToString(0, head.Length - 4);
      }
      return null;
    }

    private Answer Route(Uri uri)
    {
      var query = HttpUtility.ParseQueryString(uri.Query);
      var path = uri.AbsolutePath;
      if (OfflineHosts.Contains(uri.Host))
        return uri.Host == LastFmHost ? LastFmError(11, "Service Offline - This service is temporarily offline, try again later.")
                                      : Text(503, "Service temporarily unavailable.");
      switch (uri.Host)
      {
        case LastFmHost: return LastFm(query);
        case "developer.echonest.com": return EchoNest(path, query);
        case "www.allmusic.com": return AllMusic(path);
        case "musicbrainz.org": return MusicBrainz(path, query);
        case "api.discogs.com": return path.StartsWith("/images/") ? Image(path) : Discogs(path, query);
        case "coverartarchive.org": return path.Count(ch => ch == '/') > 2 ? Image(path) : CoverArt(path);
        default: return Image(path);
      }
    }

    /// <summary>
    /// Draws the picture the file name names, as PNG or JPEG by its extension, scaled so its longer
    /// side is the size the URL asks for ("-500" suffix, or a Last.fm size folder such as "/300x300/").
    /// </summary>
    private Answer Image(string path)
    {
      var segments = path.Split('/');
      var file = segments.Last();
      var picture = Catalog.PictureByFile(file);
      if (picture == null) return Text(404, "No such image.");
      var size = Regex.Match(Path.GetFileNameWithoutExtension(file), @"-(\d+)$");
      if (!size.Success && segments.Length > 2) size = Regex.Match(segments[segments.Length - 2], @"^(\d+)(x\d+)?$");
      int longer = Math.Max(picture.Width, picture.Height);
      int asked = size.Success ? Math.Min(int.Parse(size.Groups[1].Value), longer) : longer;
      bool png = Path.GetExtension(file).ToLowerInvariant() == ".png";
      var body = drawnImages.GetOrAdd(path, _ =>
      {
        int width = Math.Max(1, picture.Width * asked / longer), height = Math.Max(1, picture.Height * asked / longer);
        using (var bitmap = new Bitmap(width, height))
        using (var graphics = Graphics.FromImage(bitmap))
        using (var ms = new MemoryStream())
        {
          graphics.Clear(picture.Color);
          graphics.FillEllipse(Brushes.White, width / 4, height / 4, width / 2, height / 2);
          bitmap.Save(ms, png ? ImageFormat.Png : ImageFormat.Jpeg);
          return ms.ToArray();
        }
      });
      return new Answer(200, png ? "image/png" : "image/jpeg", body);
    }

    private static Answer Text(int status, string text, string type = "text/plain")
    {
      return new Answer(status, type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
    }

    private static Answer Xml(int status, XElement root)
    {
      return Text(status, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + root, "text/xml");
    }

    private static Answer Json(int status, JToken json)
    {
      return Text(status, json.ToString(Formatting.None), "application/json");
    }
  }
}
