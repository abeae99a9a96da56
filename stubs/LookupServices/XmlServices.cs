// Stands in for the Last.fm web service 2.0 (album.getinfo, artist.getsimilar, artist.getinfo), the
// EchoNest API v4 (artist/profile, artist/images, XML) and the AllMusic pages.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace LookupServices
{
  public partial class LookupServer
  {
    private const string LastFmHost = "ws.audioscrobbler.com";
    private const string LastFmImages = "http://userserve-ak.last.fm/serve/";
    private static readonly string[] lastFmSizes = { "small:34", "medium:64", "large:174", "extralarge:300", "mega:_" };
    private readonly Queue<DateTime> echoNestCalls = new Queue<DateTime>();

    /// <summary>EchoNest calls allowed per minute; the answers' rate-limit headers count down from it.</summary>
    private const int EchoNestRateLimit = 120;

    private static string LastFmUrl(string artist) => "http://www.last.fm/music/" + HttpUtility.UrlEncode(artist);

    private static IEnumerable<XElement> LastFmImageSet(Picture picture) =>
      lastFmSizes.Select(s => new XElement("image", new XAttribute("size", s.Split(':')[0]), picture == null ? "" : LastFmImages + s.Split(':')[1] + "/" + picture.Name));

    private static string PlainText(string html) => HttpUtility.HtmlDecode(Regex.Replace(html, "<.*?>", ""));

    private Answer LastFm(NameValueCollection q)
    {
      // The api_key parameter is never read, so calls without one succeed here, whereas Last.fm
      // rejects a missing or invalid key with an error.
      var byMbid = !string.IsNullOrEmpty(q["mbid"]);
      var artist = byMbid ? Catalog.ArtistByMbid(q["mbid"]) : Catalog.ArtistByName(q["artist"] ?? "");
      switch (q["method"]?.ToLowerInvariant())
      {
        case "album.getinfo":
          var album = byMbid ? Catalog.AlbumByMbid(q["mbid"]) : Catalog.AlbumByName(q["artist"] ?? "", q["album"] ?? "");
          if (album == null) return LastFmError(6, "Album not found");
          return LastFmOk(new XElement("album",
            new XElement("name", album.Title),
            new XElement("artist", album.Artist.Name),
            new XElement("mbid", album.Mbid),
            new XElement("url", LastFmUrl(album.Artist.Name) + "/" + HttpUtility.UrlEncode(album.Title)),
            new XElement("releasedate", "    " + album.Released.ToString("d MMM yyyy, HH:mm", CultureInfo.InvariantCulture)),
            LastFmImageSet(album.Covers.FirstOrDefault()),
            new XElement("tracks", album.Tracks.Select((t, i) => new XElement("track", new XAttribute("rank", i + 1),
              new XElement("name", t.Title), new XElement("duration", t.Seconds),
              new XElement("artist", new XElement("name", album.Artist.Name), new XElement("mbid", album.Artist.Mbid))))),
            new XElement("tags", album.Tags.Select(t => new XElement("tag", new XElement("name", t), new XElement("url", "http://www.last.fm/tag/" + HttpUtility.UrlEncode(t))))),
            new XElement("wiki", new XElement("summary", album.Wiki), new XElement("content", album.Wiki))));

        case "artist.getsimilar":
          if (artist == null) return LastFmError(6, "The artist you supplied could not be found");
          int limit = int.TryParse(q["limit"], out var l) && l > 0 ? l : 100;
          return LastFmOk(new XElement("similarartists", new XAttribute("artist", artist.Name),
            artist.Similar.Take(limit).Select((name, i) => new XElement("artist",
              new XElement("name", name),
              new XElement("mbid", Catalog.ArtistByName(name)?.Mbid ?? ""),
              new XElement("match", (1 - i * 0.1).ToString("0.0##", CultureInfo.InvariantCulture)),
              new XElement("url", LastFmUrl(name))))));

        case "artist.getinfo":
          if (artist == null) return LastFmError(6, "The artist you supplied could not be found");
          return LastFmOk(new XElement("artist",
            new XElement("name", artist.Name),
            new XElement("mbid", artist.Mbid),
            new XElement("url", LastFmUrl(artist.Name)),
            LastFmImageSet(artist.Pictures.FirstOrDefault()),
            new XElement("similar", artist.Similar.Take(5).Select(name => new XElement("artist", new XElement("name", name), new XElement("url", LastFmUrl(name))))),
            new XElement("tags", artist.Genres.Select(g => new XElement("tag", new XElement("name", g)))),
            new XElement("bio", new XElement("summary", artist.Bio.Split('.')[0] + "."), new XElement("content", artist.Bio))));

        default:
          return LastFmError(3, "Invalid Method - No method with that name in this package");
      }
    }

    private static Answer LastFmOk(XElement content) => Xml(200, new XElement("lfm", new XAttribute("status", "ok"), content));

    private static Answer LastFmError(int code, string message) =>
      Xml(code == 11 || code == 16 ? 503 : code == 6 ? 404 : 400,
          new XElement("lfm", new XAttribute("status", "failed"), new XElement("error", new XAttribute("code", code), message)));

    private Answer EchoNest(string path, NameValueCollection q)
    {
      int remaining;
      // Calls are only counted: X-RateLimit-Remaining stops at zero but nothing is refused,
      // whereas EchoNest refused calls over the limit.
      lock (echoNestCalls)
      {
        while (echoNestCalls.Count > 0 && DateTime.UtcNow - echoNestCalls.Peek() > TimeSpan.FromMinutes(1)) echoNestCalls.Dequeue();
        echoNestCalls.Enqueue(DateTime.UtcNow);
        remaining = EchoNestRateLimit - echoNestCalls.Count;
      }
      var answer = EchoNestAnswer(path, q);
      answer.Headers["X-RateLimit-Limit"] = EchoNestRateLimit.ToString();
      answer.Headers["X-RateLimit-Remaining"] = Math.Max(0, remaining).ToString();
      return answer;
    }

    private Answer EchoNestAnswer(string path, NameValueCollection q)
    {
      // The api_key parameter is ignored here, while EchoNest required one on every call.
      var id = q["id"] ?? "";
      var artist = id.StartsWith("musicbrainz:artist:") ? Catalog.ArtistByMbid(id.Substring("musicbrainz:artist:".Length))
                 : Catalog.ArtistByName(q["name"] ?? "");
      if (artist == null) return EchoNestReply(400, 5, "The Identifier specified does not exist: " + (id != "" ? id : q["name"]));
      switch (path)
      {
        case "/api/v4/artist/profile":
          var buckets = q.GetValues("bucket") ?? new string[0];
          var profile = new XElement("artist", new XElement("name", artist.Name), new XElement("id", artist.EchoNestId));
          if (buckets.Contains("id:musicbrainz"))
            profile.Add(new XElement("foreign_ids", new XElement("foreign_id", new XElement("catalog", "musicbrainz"), new XElement("foreign_id", "musicbrainz:artist:" + artist.Mbid))));
          if (buckets.Contains("urls"))
            profile.Add(new XElement("urls", new XElement("urls",
              new XElement("official_url", artist.Homepage),
              new XElement("lastfm_url", LastFmUrl(artist.Name)),
              new XElement("myspace_url", "http://www.myspace.com/" + artist.Slug.Replace("-", "")),
              new XElement("wikipedia_url", "http://en.wikipedia.org/wiki/" + artist.Name.Replace(' ', '_')))));
          if (buckets.Contains("terms"))
            profile.Add(artist.Genres.Select((g, i) => new XElement("terms", new XElement("name", g), new XElement("frequency", 1 - i * 0.2), new XElement("weight", 1 - i * 0.25))));
          if (buckets.Contains("biographies"))
            profile.Add(new XElement("biographies", new XElement("biography", new XElement("text", PlainText(artist.Bio)), new XElement("site", "wikipedia"),
              new XElement("url", "http://en.wikipedia.org/wiki/" + artist.Name.Replace(' ', '_')))));
          if (buckets.Contains("artist_location"))
            profile.Add(new XElement("artist_location", new XElement("country", artist.Country)));
          if (buckets.Contains("years_active"))
            profile.Add(new XElement("years_active", new XElement("start", artist.Formed), artist.Disbanded == null ? null : new XElement("end", artist.Disbanded)));
          return EchoNestReply(200, 0, "Success", profile);

        case "/api/v4/artist/images":
          // The artist's own pictures, then the one Last.fm shows for it.
          var images = artist.Pictures.Select(p => new { Url = "http://upload.wikimedia.org/wikipedia/commons/" + p.Name, p })
            .Concat(artist.Pictures.Take(1).Select(p => new { Url = LastFmImages + "_/" + p.Name, p })).ToList();
          int start = int.TryParse(q["start"], out var s) ? s : 0;
          int results = Math.Min(100, int.TryParse(q["results"], out var r) ? r : 15);
          return EchoNestReply(200, 0, "Success", new XElement("start", start), new XElement("total", images.Count),
            new XElement("images", images.Skip(start).Take(results).Select(i => new XElement("image",
              new XElement("url", i.Url), new XElement("width", i.p.Width), new XElement("height", i.p.Height)))));

        default:
          return EchoNestReply(404, 4, "Unknown method: " + path);
      }
    }

    private static Answer EchoNestReply(int httpStatus, int code, string message, params object[] content) =>
      Xml(httpStatus, new XElement("response",
        new XElement("status", new XElement("version", "4.2"), new XElement("code", code), new XElement("message", message)), content));

    private Answer AllMusic(string path)
    {
      var parts = path.Trim('/').Split('/');
      if (parts.Length == 3 && parts[0] == "search" && parts[1] == "album")
        return AllMusicPage(200, "Search: " + HttpUtility.UrlDecode(parts[2]), "");
      var album = parts.Length == 2 && parts[0] == "album" ? Catalog.Albums.FirstOrDefault(a => parts[1] == a.AmgId) : null;
      if (album == null) return AllMusicPage(404, "Page Not Found", "<p>The page you requested does not exist.</p>");
      return AllMusicPage(200, album.Title + " - " + album.Artist.Name, "");
    }

    private static Answer AllMusicPage(int status, string title, string body) =>
      Text(status, $"<!DOCTYPE html>\n<html><head><title>{WebUtility.HtmlEncode(title)} | AllMusic</title></head><body>{body}</body></html>", "text/html");
  }
}
