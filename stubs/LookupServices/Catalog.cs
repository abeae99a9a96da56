// Stands in for the music data behind Last.fm, MusicBrainz, Cover Art Archive, Discogs, EchoNest
// and AllMusic: a few made-up artists with albums, tracks and pictures that every replaced service
// answers from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace LookupServices
{
  public class Picture
  {
    public int Id;
    public string Name;
    public int Width;
    public int Height;
    public Color Color;

    public Picture(int id, string name, int width, int height, Color color)
    {
      Id = id; Name = name; Width = width; Height = height; Color = color;
    }
  }

  public class Track
  {
    public string Title;
    public int Seconds;
    public Track(string title, int seconds) { Title = title; Seconds = seconds; }
    public string Duration => $"{Seconds / 60}:{Seconds % 60:D2}";
  }

  public class Album
  {
    public Artist Artist;
    public string Title, Mbid, AmgId, Label, Wiki;
    public int DiscogsId;
    public DateTime Released;
    public string[] Tags;
    public Track[] Tracks;
    public Picture[] Covers; // the first is the front cover
  }

  public class Artist
  {
    public string Name, SortName, Mbid, Country, Formed, Disbanded, Homepage, Bio;
    public int DiscogsId;
    public bool Person;
    public string[] Genres, Similar, Members = new string[0];
    public Picture[] Pictures;
    public List<Album> Albums = new List<Album>();
    public string EchoNestId => "AR" + Mbid.Replace("-", "").Substring(0, 16).ToUpperInvariant();
    public string Slug => Catalog.Normalize(Name).Replace(' ', '-');
  }

  public class Catalog
  {
    public List<Artist> Artists = new List<Artist>();

    public IEnumerable<Album> Albums => Artists.SelectMany(a => a.Albums);
    public IEnumerable<Picture> Pictures => Artists.SelectMany(a => a.Pictures.Concat(a.Albums.SelectMany(b => b.Covers)));

    /// <summary>Lower case, every run of non-letters/digits one space: "Static/Motion" ~ "static motion".</summary>
    public static string Normalize(string s) => Regex.Replace((s ?? "").ToLowerInvariant(), @"[^\p{L}\p{N}]+", " ").Trim();

    /// <summary>True when every word of the query occurs in the text (the services search loosely).</summary>
    public static bool Matches(string text, string query)
    {
      // Search here is all-or-nothing: a query matches only when each of its words appears as a
      // whole word in the normalized text, with no ranking, stemming or spelling tolerance, unlike
      // MusicBrainz and Discogs search, which return scored partial matches.
      var words = Normalize(text).Split(' ');
      var asked = Normalize(query).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      return asked.Length > 0 && asked.All(words.Contains);
    }

    public Artist ArtistByName(string name) => Artists.FirstOrDefault(a => Normalize(a.Name) == Normalize(name));
    public Artist ArtistByMbid(string mbid) => Artists.FirstOrDefault(a => string.Equals(a.Mbid, mbid, StringComparison.OrdinalIgnoreCase));
    public Album AlbumByMbid(string mbid) => Albums.FirstOrDefault(a => string.Equals(a.Mbid, mbid, StringComparison.OrdinalIgnoreCase));
    public Album AlbumByName(string artist, string title) => Albums.FirstOrDefault(a => Normalize(a.Artist.Name) == Normalize(artist) && Normalize(a.Title) == Normalize(title));

    /// <summary>A picture by its file name or number, with or without a size suffix ("12-500").</summary>
    public Picture PictureByFile(string fileName)
    {
      var stem = Regex.Replace(System.IO.Path.GetFileNameWithoutExtension(fileName), @"-\d+$", "");
      return Pictures.FirstOrDefault(p => System.IO.Path.GetFileNameWithoutExtension(p.Name) == stem || p.Id.ToString() == stem);
    }

    Artist Add(Artist artist)
    {
      Artists.Add(artist);
      return artist;
    }

    void Add(Artist artist, Album album)
    {
      album.Artist = artist;
      artist.Albums.Add(album);
    }

    public static Catalog CreateSample()
    {
      var c = new Catalog();
      var harbour = c.Add(new Artist
      {
        Name = "Marble Harbour", SortName = "Marble Harbour", Mbid = "6b2f1c3a-4d5e-4f60-8a71-92b3c4d5e6f1", DiscogsId = 214501,
        Country = "Netherlands", Formed = "1994", Disbanded = "2009", Homepage = "http://www.marbleharbour.example",
        Bio = "<p>Marble Harbour was a dream pop band from Vlissingen.</p> Their records were made in a harbour shed &amp; a church.",
        Members = new[] { "Joost Verhage", "Lieke de Wit", "Bram Kosters" },
        Genres = new[] { "dream pop", "shoegaze" }, Similar = new[] { "Ada Quill", "Glass Orchard", "The Velvet Static", "Harbour Lights" },
        Pictures = new[]
        {
          new Picture(101, "marble-harbour-stage.jpg", 640, 480, Color.SteelBlue),
          new Picture(102, "marble-harbour-pier.png", 500, 500, Color.SeaGreen),
          new Picture(103, "marble-harbour-small.jpg", 200, 150, Color.Goldenrod),
          new Picture(104, "marble-harbour-shed.jpg", 800, 600, Color.IndianRed),
        }
      });
      c.Add(harbour, new Album
      {
        Title = "Low Tide Letters", Mbid = "0f6e1d2c-3b4a-4958-8677-a6b5c4d3e2f1", DiscogsId = 88001, AmgId = "mw0000311201",
        Released = new DateTime(1999, 4, 6), Label = "Quayside Records",
        Tags = new[] { "dream pop", "melancholic", "90s", "1999", "marble harbour", "shoegaze" },
        Wiki = "<b>Low Tide Letters</b> is the second album by Marble Harbour. <a href=\"http://www.last.fm/music/Marble+Harbour\">Read more</a>",
        Tracks = new[] { new Track("Breakwater", 245), new Track("Salt in the Lamps", 312), new Track("Low Tide Letters", 274), new Track("Pier 9", 198) },
        Covers = new[] { new Picture(201, "low-tide-letters-front.jpg", 600, 600, Color.MidnightBlue), new Picture(202, "low-tide-letters-back.jpg", 600, 600, Color.DarkSlateGray) }
      });
      c.Add(harbour, new Album
      {
        Title = "Signal Fires", Mbid = "1a7f2e3d-4c5b-4a69-9788-b7c6d5e4f302", DiscogsId = 88002, AmgId = "mw0000411302",
        Released = new DateTime(2003, 10, 13), Label = "Quayside Records",
        Tags = new[] { "shoegaze", "2003", "dark" },
        Wiki = "Signal Fires is the last album by Marble Harbour.",
        Tracks = new[] { new Track("Flare", 201), new Track("Signal Fires", 356), new Track("Foghorn", 288) },
        Covers = new[] { new Picture(203, "signal-fires-front.png", 500, 500, Color.OrangeRed) }
      });

      var quill = c.Add(new Artist
      {
        Name = "Ada Quill", SortName = "Quill, Ada", Mbid = "7c3d2e4b-5f6a-4071-9b82-a3c4d5e6f702", DiscogsId = 330712, Person = true,
        Country = "United Kingdom", Formed = "2005", Homepage = "http://www.adaquill.example",
        Bio = "Ada Quill is a folk singer-songwriter from Norwich.",
        Genres = new[] { "folk", "singer-songwriter" }, Similar = new[] { "Marble Harbour", "Glass Orchard", "Tom Rowan" },
        Pictures = new[]
        {
          new Picture(111, "ada-quill-portrait.jpg", 480, 640, Color.Plum),
          new Picture(112, "ada-quill-live.jpg", 1024, 768, Color.Teal),
        }
      });
      c.Add(quill, new Album
      {
        Title = "Copper & Salt", Mbid = "2b8a3f4e-5d6c-4b7a-a899-c8d7e6f5a413", DiscogsId = 91207, AmgId = "mw0002112233",
        Released = new DateTime(2011, 2, 21), Label = "Fennel Music",
        Tags = new[] { "folk", "2011", "calm", "female vocalists" },
        Wiki = "Copper &amp; Salt is the debut album of Ada Quill.",
        Tracks = new[] { new Track("Copper", 187), new Track("Salt", 203), new Track("The Ferryman's Daughter", 301) },
        Covers = new[] { new Picture(211, "copper-and-salt-front.jpg", 700, 700, Color.Chocolate) }
      });

      var velvet = c.Add(new Artist
      {
        Name = "The Velvet Static", SortName = "Velvet Static, The", Mbid = "8d4e3f5c-6a7b-4182-ac93-b4d5e6f7a813", DiscogsId = 450033,
        Country = "United States", Formed = "1987", Disbanded = "1996", Homepage = "http://www.velvetstatic.example",
        Bio = "The Velvet Static were a noise rock band from Cleveland.",
        Members = new[] { "Ray Kowalski", "Dee Morrow" },
        Genres = new[] { "noise rock", "alternative" }, Similar = new[] { "Marble Harbour", "Sonic Drift" },
        Pictures = new[] { new Picture(121, "velvet-static-club.jpg", 640, 400, Color.DarkRed) }
      });
      c.Add(velvet, new Album
      {
        Title = "Static/Motion", Mbid = "3c9b4a5f-6e7d-4c8b-b9aa-d9e8f7a6b524", DiscogsId = 60410, AmgId = "mw0000098765",
        Released = new DateTime(1989, 9, 1), Label = "Rust Belt Records",
        Tags = new[] { "noise rock", "80s", "loud" },
        Wiki = "Static/Motion was recorded in four days.",
        Tracks = new[] { new Track("Static", 222), new Track("Motion", 264), new Track("Cleveland Hum", 315) },
        Covers = new[] { new Picture(221, "static-motion-front.jpg", 500, 500, Color.Black) }
      });
      return c;
    }
  }
}
