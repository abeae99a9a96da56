/*
 * Fetches web pages and images for lookups against several music services, through an optional
 * proxy and with a fixed user agent. Each Get...Page method builds a full URL from the caller's
 * sub URL. The Last.fm, Discogs and MusicBrainz methods first wait on a static per-service
 * throttler, so their requests are spaced at least 1.1 s apart across all instances. Every page
 * request then goes through the private GetPage, which reads the whole body into memory and
 * returns a UTF-8 reader over it. The image methods download into an Image, a file or a
 * MemoryStream, each with its own timeout and error handling.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Text;
using System.Threading;

namespace LookupExtensions
{
  public class HttpRequestHelper
  {
    /// <summary>
    /// The throttlers are static, so the spacing holds per service for every HttpRequestHelper in
    /// the process, not per instance.
    /// </summary>
    private static HttpRequestThrottler _lastFmThrottler = new HttpRequestThrottler(TimeSpan.FromMilliseconds(1100));
    private static HttpRequestThrottler _discogsThrottler = new HttpRequestThrottler(TimeSpan.FromMilliseconds(1100));
    private static HttpRequestThrottler _musicBrainzThrottler = new HttpRequestThrottler(TimeSpan.FromMilliseconds(1100));
    private WebProxy _proxy;
    private const string cUserAgent = "ValneVel/6 +http://www.media-player.example";

    public HttpRequestHelper(string host, int port, string username, string password)
    {
      // This assignment is process-wide and runs on every construction, so it affects all
      // ServicePointManager connections, not only this class.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

      // Nulls become empty so one test decides the proxy. With no host, _proxy stays null, and a
      // request whose Proxy is null goes out with no proxy at all.
      if (host == null) host = string.Empty;
      if (username == null) username = string.Empty;
      if (password == null) password = string.Empty;

      if (host != string.Empty)
      {
        _proxy = new WebProxy(host, port);
        // Credentials are attached only when a user name is given; a password without a user name
        // is dropped.
        if (username != string.Empty)
          _proxy.Credentials = new NetworkCredential(username, password);
      }
    }

    public StreamReader GetLastFmPage(string subUrl)
    {
      // The lock is held while WaitForAccess sleeps, so concurrent callers queue and each gets its
      // own slot after the previous one, rather than all waking at the same moment.
      lock (_lastFmThrottler)
      {
        _lastFmThrottler.WaitForAccess();
      }

      var url = $"http://ws.audioscrobbler.com/2.0/{subUrl}";
      Log.Info("HttpRequestHelper.GetLastFmPage(). Url: " + url);

      // subUrl must end in "?" or "&", because the key is appended directly; "?method=x&" gives
      // ".../2.0/?method=x&api_key=...".
      return GetPage(url + "api_key=YOUR_LASTFM_API_KEY");
    }

    public StreamReader GetDiscogsPage(string subUrl)
    {
      lock (_discogsThrottler)
      {
        _discogsThrottler.WaitForAccess();
      }

      var url = $"https://api.discogs.com/{subUrl}";
      Log.Info("HttpRequestHelper.GetDiscogsPage(). Url: " + url);

      return GetPage(url + "key=YOUR_DISCOGS_KEY&secret=YOUR_DISCOGS_SECRET");
    }

    public StreamReader GetMusicBrainzPage(string subUrl)
    {
      lock (_musicBrainzThrottler)
      {
        _musicBrainzThrottler.WaitForAccess();
      }

      // "fmt=json" is appended directly, so subUrl must end in "?" or "&". MusicBrainzLookup
      // passes sub URLs such as "release?query=...&limit=5&offset=0&".
      var url = $"https://musicbrainz.org/ws/2/{subUrl}fmt=json";
      Log.Info("HttpRequestHelper.GetMusicBrainzPage(). Url: " + url);

      return GetPage(url);
    }

    /// <summary>
    /// No throttle applies here; subUrl is the release id, so the result is
    /// ".../release/&lt;id&gt;".
    /// </summary>
    public StreamReader GetCoverArtArchivePage(string subUrl)
    {
      var url = $"https://coverartarchive.org/release/{subUrl}";
      Log.Info("HttpRequestHelper.GetCoverArtArchivePage(). Url: " + url);

      return GetPage(url);
    }

    /// <summary>
    /// The query must start with "?"; the key and format=xml are added after it. The two limits
    /// come from the response's rate-limit headers and are 0 when a header is missing.
    /// </summary>
    public StreamReader GetEchoNestPage(string apiKey, string category, string method, string query, out int requestLimit, out int requestLimitRemaining)
    {
      // Query "?name=x" gives ".../{category}/{method}?name=x&format=xml". The key is appended
      // only after logging, so the logged URL lacks it.
      var url = $"http://developer.echonest.com/api/v4/{category}/{method}{query}&format=xml";
      Log.Info("HttpRequestHelper.GetEchoNestPage(). Url: " + url);

      var reader = GetPage(url + "&api_key=" + apiKey, out WebHeaderCollection headers);
      // A missing or non-numeric header makes TryParse fail and leaves the out value at 0.
      int.TryParse(headers["X-RateLimit-Limit"], out requestLimit);
      int.TryParse(headers["X-RateLimit-Remaining"], out requestLimitRemaining);
      return reader;
    }

    public StreamReader GetGooglePage(string artist)
    {
      //Specify The URL From Which You Need The HTML
      string mod = WebUtility.UrlEncode(artist);
      string url = "http://www.google.nl/search?q=" + mod + "&tbm=isch&tbo=u" + "&source=univ&sa=X";
      Log.Info("HttpRequestHelper.GetGooglePage(). Url: " + url);

      return GetPage(url);
    }

    public StreamReader GetPage(String url)
    {
      // Used by callers that need only the body; the headers are discarded.
      return GetPage(url, out _);
    }

    private StreamReader GetPage(String url, out WebHeaderCollection headers)
    {
      Stream responseStream = null;
      try
      {
        var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        httpWebRequest.Proxy = _proxy;
        httpWebRequest.UserAgent = cUserAgent;
        // The 20 s timeout bounds the wait for GetResponse; when it expires, a WebException with
        // no response is rethrown.
        httpWebRequest.Timeout = 20 * 1000;
        var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
        headers = httpWebResponse.Headers;
        responseStream = httpWebResponse.GetResponseStream();
      }
      catch (WebException ex)
      {
        // Error responses such as 404 are still read and returned as text; a WebException with no
        // response, like a timeout, is passed on to the caller.
        if (ex.Response == null)
          throw;
        responseStream = ex.Response.GetResponseStream();
        headers = ex.Response.Headers;
      }
      catch (Exception)
      {
        throw;
      }
      // Any response with no stream ends in the generic exception below instead of a reader over
      // nothing.
      if (responseStream != null)
      {
        // The body is always decoded as UTF-8 whatever the server declares. It is read whole and
        // the response closed, since callers never close the reader and Mono keeps the connection
        // (two per host) until then.
        var body = new MemoryStream();
        try
        {
          // The body is copied in full before the close in finally, so the returned reader never
          // touches the network.
          responseStream.CopyTo(body);
        }
        finally
        {
          responseStream.Close();
        }
        // Rewinds after the copy; otherwise the reader would start at the end and return an empty
        // string.
        body.Position = 0;
        Encoding enc = Encoding.GetEncoding("utf-8");
        return new StreamReader(body, enc);
      }
      else
      {
        throw new Exception("HttpRequestHelper::GetPage there is no stream");
      }
    }

    public Image DownloadImage(string _URL)
    {
      Image _tmpImage = null;
      WebResponse _WebResponse = null;

      try
      {
        // Open a connection
        var _HttpWebRequest = (HttpWebRequest)WebRequest.Create(_URL);

        _HttpWebRequest.Proxy = _proxy;
        _HttpWebRequest.UserAgent = cUserAgent;
        _HttpWebRequest.AllowWriteStreamBuffering = true;

        _HttpWebRequest.Timeout = 20000;

        // Request response:
        _WebResponse = _HttpWebRequest.GetResponse();

        // Open data stream:
        var _WebStream = _WebResponse.GetResponseStream();

        // convert webstream to image; the image reads from its stream for as long as it lives, so
        // it is decoded from a copy that stays open
        var _MemoryStream = new MemoryStream();
        _WebStream.CopyTo(_MemoryStream);
        _tmpImage = Image.FromStream(_MemoryStream);

        // Cleanup
        _WebResponse.Close();
      }
      catch (Exception)
      {
        // Error
        _WebResponse?.Close();
        // Any failure, network or decoding, yields null instead of an exception; a partly filled
        // memory stream is left to the garbage collector.
        return null;
      }

      return _tmpImage;
    }

    public void SaveWebImage(string url, string fileName)
    {
      var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
      httpWebRequest.Proxy = _proxy;
      httpWebRequest.UserAgent = cUserAgent;
      httpWebRequest.AllowWriteStreamBuffering = true;
      // The timeout is shorter here (5 s), and unlike DownloadImage no exception is caught, so
      // failures reach the caller.
      httpWebRequest.Timeout = 5000;

      // The response is obtained outside the try, so if GetResponse throws there is nothing to
      // close.
      WebResponse webResponse = httpWebRequest.GetResponse();
      Stream responseStream = webResponse.GetResponseStream();

      try
      {
        SaveStreamToFile(responseStream, fileName);
      }
      finally
      {
        webResponse.Close();
      }
    }

    public void SaveStreamToFile(Stream stream, string fileName)
    {
      // FileMode.Create overwrites any existing file with the same name.
      FileStream fs = new FileStream(fileName, FileMode.Create);
      try
      {
        byte[] buffer = new byte[8096];
        int bytesRead = -1;
        // bytesRead starts at -1 so the loop runs at least once. It ends after a Read returns 0,
        // and that final Write of zero bytes changes nothing.
        while (bytesRead != 0)
        {
          bytesRead = stream.Read(buffer, 0, buffer.Length);
          fs.Write(buffer, 0, bytesRead);
        }
      }
      finally
      {
        if (fs != null)
          fs.Close();
      }
    }

    /// <summary>
    /// On success, the returned stream's Position is at its end, so a reader must set Position to 0
    /// before reading.
    /// </summary>
    public MemoryStream SaveWebImage(string url)
    {
      var ms = new MemoryStream();
      WebResponse webResponse = null;
      try
      {
        var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        httpWebRequest.Proxy = _proxy;
        httpWebRequest.AllowWriteStreamBuffering = true;
        // This overload has the shortest timeout, 2 s; a timeout is logged and gives null like any
        // other error.
        httpWebRequest.Timeout = 2000;
        httpWebRequest.UserAgent = cUserAgent;

        webResponse = httpWebRequest.GetResponse();
        Stream stream = webResponse.GetResponseStream();
        byte[] buffer = new byte[8096];
        int bytesRead = -1;
        while (bytesRead != 0)
        {
          bytesRead = stream.Read(buffer, 0, buffer.Length);
          ms.Write(buffer, 0, bytesRead);
        }
        webResponse.Close();

        return ms;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception in HttpRequestHelper.SaveWebImage (to MemoryStream). Url: {0}, Exception: {1}", url, ex));
        webResponse?.Close();
      }

      return null;
    }
  }

  /// <summary>
  /// The throttler does no locking itself; callers serialize access by locking on the instance.
  /// </summary>
  class HttpRequestThrottler
  {
    private TimeSpan _interval;
    /// <summary>
    /// MinValue makes the first call pass without waiting.
    /// </summary>
    private DateTime _lastRequest = DateTime.MinValue;
    public HttpRequestThrottler(TimeSpan interval)
    {
      _interval = interval;
    }

    public void WaitForAccess()
    {
      // With a 1100 ms interval and a last request 300 ms ago, the wait is 1100 - 300 = 800 ms.
      if (DateTime.UtcNow - _lastRequest < _interval)
      {
        var waitTime = _interval - (DateTime.UtcNow - _lastRequest);
        Thread.Sleep(waitTime);
      }
      // The time is taken after any sleep, so the next interval is measured from when this request
      // was let through.
      _lastRequest = DateTime.UtcNow;
    }
  }
}
