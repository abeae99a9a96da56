// Stands in for the MusicBrainz web service 2 (release search, release by id, JSON), the Cover Art
// Archive (release listing) and the Discogs API (database search, masters, artists).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace LookupServices
{
  public partial class LookupServer
  {
    private const string DiscogsApi = "https://api.discogs.com/";

    private static int Number(string text, int otherwise) => int.TryParse(text, out var n) && n >= 0 ? n : otherwise;

    private Answer MusicBrainz(string path, NameValueCollection q)
    {
      // This stub always answers in JSON, whereas the MusicBrainz web service answers in XML
      // unless fmt=json or a JSON Accept header asks otherwise; it also enforces neither the
      // per-second rate limit nor the User-Agent requirement that MusicBrainz applies.
      if (path.TrimEnd('/') == "/ws/2/release")
      {
        // Lucene query such as "Title" AND artist:Name: every clause must match its field.
        var clauses = (q["query"] ?? "").Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries)
          .Select(c => Regex.Match(c.Trim(), "^(?:(\\w+):)?\"?(.*?)\"?$")).ToList();
        var found = Catalog.Albums.Where(a => clauses.Count > 0 && clauses.All(c =>
          Catalog.Matches(c.Groups[1].Value == "artist" ? a.Artist.Name : a.Title, c.Groups[2].Value))).ToList();
        // The limit is used as given, not capped at 100 as MusicBrainz caps it, and the releases
        // carry no score field as MusicBrainz search results do.
        int offset = Number(q["offset"], 0);
        return Json(200, new JObject
        {
          ["created"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
          ["count"] = found.Count,
          ["offset"] = offset,
          ["releases"] = new JArray(found.Skip(offset).Take(Number(q["limit"], 25)).Select(a => MusicBrainzRelease(a, "artist-credits", "labels")))
        });
      }
      var byId = Regex.Match(path, "^/ws/2/release/([0-9a-fA-F-]{36})$");
      if (!byId.Success) return Json(400, new JObject { ["error"] = "Invalid resource or mbid: " + path });
      var album = Catalog.AlbumByMbid(byId.Groups[1].Value);
      if (album == null) return Json(404, new JObject { ["error"] = "Not Found" });
      return Json(200, MusicBrainzRelease(album, (q["inc"] ?? "").Split('+', ' ')));
    }

    private static JObject MusicBrainzRelease(Album album, params string[] inc)
    {
      var date = album.Released.ToString("yyyy-MM-dd");
      var release = new JObject
      {
        ["id"] = album.Mbid,
        ["title"] = album.Title,
        ["status"] = "Official",
        ["date"] = date,
        ["release-events"] = new JArray(new JObject { ["date"] = date })
      };
      if (inc.Contains("artist-credits"))
        release["artist-credit"] = new JArray(new JObject
        {
          ["name"] = album.Artist.Name,
          ["joinphrase"] = "",
          ["artist"] = new JObject { ["id"] = album.Artist.Mbid, ["name"] = album.Artist.Name, ["sort-name"] = album.Artist.SortName }
        });
      if (inc.Contains("labels"))
        release["label-info"] = new JArray(new JObject { ["catalog-number"] = album.DiscogsId.ToString(), ["label"] = new JObject { ["name"] = album.Label } });
      var medium = new JObject { ["position"] = 1, ["format"] = "CD", ["track-count"] = album.Tracks.Length };
      if (inc.Contains("recordings"))
        medium["tracks"] = new JArray(album.Tracks.Select((t, i) => new JObject
        {
          ["position"] = i + 1,
          ["number"] = (i + 1).ToString(),
          ["title"] = t.Title,
          ["length"] = t.Seconds * 1000,
          ["recording"] = new JObject { ["title"] = t.Title, ["length"] = t.Seconds * 1000 }
        }));
      release["media"] = new JArray(medium);
      return release;
    }

    private Answer CoverArt(string path)
    {
      // Any path whose third segment is a known release id gets the JSON listing, so a path such
      // as /release/{mbid}/front also returns JSON here, while the Cover Art Archive redirects
      // such paths to the image file.
      var mbid = path.Split('/').ElementAtOrDefault(2) ?? "";
      var album = Catalog.AlbumByMbid(mbid);
      if (album == null || album.Covers.Length == 0)
        return Text(404, $"<!DOCTYPE html>\n<html><head><title>404 Not Found</title></head><body><p>No cover art found for release {mbid}</p></body></html>", "text/html");
      var url = $"http://coverartarchive.org/release/{album.Mbid}/";
      return Json(200, new JObject
      {
        ["images"] = new JArray(album.Covers.Select((p, i) =>
        {
          var ext = Path.GetExtension(p.Name);
          return new JObject
          {
            ["id"] = p.Id.ToString(),
            ["types"] = new JArray(i == 0 ? "Front" : "Back"),
            ["front"] = i == 0,
            ["back"] = i == 1,
            ["approved"] = true,
            ["comment"] = "",
            ["image"] = url + p.Id + ext,
            ["thumbnails"] = new JObject { ["250"] = url + p.Id + "-250" + ext, ["500"] = url + p.Id + "-500" + ext, ["1200"] = url + p.Id + "-1200" + ext }
          };
        })),
        ["release"] = "https://musicbrainz.org/release/" + album.Mbid
      });
    }

    private Answer Discogs(string path, NameValueCollection q)
    {
      // Searches run without any token or key, whereas the Discogs API requires authentication for
      // database search.
      if (path == "/database/search")
      {
        var type = q["type"];
        var text = q["q"] ?? "";
        var hits = new List<JObject>();
        if (type == null || type == "artist")
          hits.AddRange(Catalog.Artists.Where(a => Catalog.Matches(a.Name, text)).Select(a => new JObject
          {
            ["id"] = a.DiscogsId, ["type"] = "artist", ["title"] = a.Name,
            ["resource_url"] = DiscogsApi + "artists/" + a.DiscogsId, ["uri"] = $"/artist/{a.DiscogsId}-{a.Slug}"
          }));
        if (type == null || type == "master")
          hits.AddRange(Catalog.Albums.Where(a => Catalog.Matches(a.Artist.Name + " " + a.Title, text)).Select(a => new JObject
          {
            ["id"] = a.DiscogsId, ["master_id"] = a.DiscogsId, ["type"] = "master", ["title"] = a.Artist.Name + " - " + a.Title, ["year"] = a.Released.Year.ToString(),
            ["genre"] = new JArray(Genres(a.Artist)), ["resource_url"] = DiscogsApi + "masters/" + a.DiscogsId, ["uri"] = $"/master/{a.DiscogsId}"
          }));
        // per_page is not capped at 100 as Discogs caps it.
        int perPage = Math.Max(1, Number(q["per_page"], 50)), page = Math.Max(1, Number(q["page"], 1));
        return Json(200, new JObject
        {
          ["pagination"] = new JObject { ["page"] = page, ["pages"] = (hits.Count + perPage - 1) / perPage, ["per_page"] = perPage, ["items"] = hits.Count },
          ["results"] = new JArray(hits.Skip((page - 1) * perPage).Take(perPage))
        });
      }
      var match = Regex.Match(path, @"^/(masters|artists)/(\d+)$");
      if (!match.Success) return Json(404, new JObject { ["message"] = "The requested resource was not found." });
      int id = int.Parse(match.Groups[2].Value);
      if (match.Groups[1].Value == "masters")
      {
        var album = Catalog.Albums.FirstOrDefault(a => a.DiscogsId == id);
        if (album == null) return Json(404, new JObject { ["message"] = "Master Release not found." });
        return Json(200, new JObject
        {
          ["id"] = album.DiscogsId,
          ["title"] = album.Title,
          ["year"] = album.Released.Year,
          ["artists"] = new JArray(new JObject { ["name"] = album.Artist.Name, ["id"] = album.Artist.DiscogsId, ["resource_url"] = DiscogsApi + "artists/" + album.Artist.DiscogsId }),
          ["genres"] = new JArray(Genres(album.Artist)),
          ["images"] = DiscogsImages(album.Covers),
          ["tracklist"] = new JArray(album.Tracks.Select((t, i) => new JObject { ["position"] = (i + 1).ToString(), ["type_"] = "track", ["title"] = t.Title, ["duration"] = t.Duration })),
          ["resource_url"] = DiscogsApi + "masters/" + album.DiscogsId
        });
      }
      var artist = Catalog.Artists.FirstOrDefault(a => a.DiscogsId == id);
      if (artist == null) return Json(404, new JObject { ["message"] = "Artist not found." });
      var artistJson = new JObject
      {
        ["id"] = artist.DiscogsId,
        ["name"] = artist.Name,
        ["profile"] = PlainText(artist.Bio),
        ["urls"] = new JArray(artist.Homepage, "http://en.wikipedia.org/wiki/" + artist.Name.Replace(' ', '_')),
        ["images"] = DiscogsImages(artist.Pictures),
        ["resource_url"] = DiscogsApi + "artists/" + artist.DiscogsId,
        ["data_quality"] = "Correct"
      };
      if (artist.Person) artistJson["realname"] = artist.Name;
      else artistJson["members"] = new JArray(artist.Members.Select(m => new JObject { ["name"] = m, ["active"] = true }));
      return Json(200, artistJson);
    }

    private static IEnumerable<string> Genres(Artist artist) => artist.Genres.Select(g => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(g));

    private static JArray DiscogsImages(IEnumerable<Picture> pictures) =>
      new JArray(pictures.Select((p, i) => new JObject
      {
        ["type"] = i == 0 ? "primary" : "secondary",
        ["uri"] = DiscogsApi + "images/" + p.Name,
        ["resource_url"] = DiscogsApi + "images/" + p.Name,
        ["uri150"] = DiscogsApi + "images/" + Path.GetFileNameWithoutExtension(p.Name) + "-150" + Path.GetExtension(p.Name),
        ["width"] = p.Width,
        ["height"] = p.Height
      }));
  }
}
