// Stand-in for the player (the closed host program) on the web remote's channel: it reads each
// new command from IWebInfoProvider.CurrentRemoteCommand, answers it from a small collection of its
// own through HandleRemoteNotification, and notifies like the player when the now-playing list,
// the song or the position changes. A command it cannot carry out (e.g. a stale index) gets an
// error reply. Some albums have a cover (FrontCover) in the images folder, Images\Albums\<id>\.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using VisualizationExtensions.WebController;

namespace WebRemoteExample
{
  /// <summary>
  /// Plays the host player's part for the web remote: a background thread polls
  /// provider.CurrentRemoteCommand and answers each new command object. Through
  /// HandleRemoteNotification it sends the reply, then notifications for what changed. A track is
  /// an int pair {albumId, number} with number from 1, kept in playlists where key 0 is the
  /// now-playing list, indexed by nowIndex (-1 when nothing is current). Once a second while
  /// playing, position grows by one and a Position notification goes out. Dispose stops and joins
  /// the thread.
  /// </summary>
  public class PlayerStandIn : IDisposable
  {
    private class Album
    {
      public int Id;
      public string Title, Artist, Genre, FrontCover;
      public string[] Tracks;
    }

    /// <summary>
    /// Album 3 has no FrontCover, so AlbumNode omits the element and CoverNode returns null for it.
    /// </summary>
    private readonly Album[] albums =
    {
      new Album { Id = 1, Title = "Abbey Road", Artist = "The Beatles", Genre = "Rock", FrontCover = "Front.png", Tracks = new[] { "Come Together", "Something", "Here Comes the Sun" } },
      new Album { Id = 2, Title = "Kind of Blue", Artist = "Miles Davis", Genre = "Jazz", FrontCover = "Front Cover.png", Tracks = new[] { "So What", "Freddie Freeloader", "Blue in Green" } },
      new Album { Id = 3, Title = "Revolver", Artist = "The Beatles", Genre = "Rock", Tracks = new[] { "Taxman", "Eleanor Rigby" } },
      new Album { Id = 4, Title = "Waltz for Debby", Artist = "Bill Evans", Genre = "Jazz", FrontCover = "Front.png", Tracks = new[] { "My Foolish Heart", "Waltz for Debby" } },
    };

    /// <summary>
    /// Playlists by id; 0 is the now-playing list.
    /// </summary>
    private readonly Dictionary<int, KeyValuePair<string, List<int[]>>> playlists = new Dictionary<int, KeyValuePair<string, List<int[]>>>
    {
      { 0, new KeyValuePair<string, List<int[]>>("Now Playing", new List<int[]>()) },
      { 1, new KeyValuePair<string, List<int[]>>("Party", new List<int[]> { new[] { 2, 1 }, new[] { 1, 3 } }) },
    };

    private readonly IWebInfoProvider provider;
    private readonly Thread thread;
    private volatile bool stopped;
    /// <summary>
    /// At -1, Insert places tracks at index 0 and Play's increment then makes the first of them
    /// current.
    /// </summary>
    private int nowIndex = -1;
    /// <summary>
    /// started records that the command being answered began playback, so restarting the same song
    /// still sends GetNowPlayingInfo; Answer clears it for each command.
    /// </summary>
    private bool playing, started;
    private double position;

    /// <summary>
    /// The ids of the commands answered, in order.
    /// </summary>
    public readonly List<string> Commands = new List<string>();

    public PlayerStandIn(IWebInfoProvider provider)
    {
      this.provider = provider;
      thread = new Thread(Run) { IsBackground = true, Name = "PlayerStandIn" };
      thread.Start();
    }

    public void Dispose()
    {
      stopped = true;
      thread.Join();
    }

    private void Run()
    {
      // Starting from the command already present means one left over from before this thread
      // began is never answered.
      string tLast = provider.CurrentRemoteCommand;
      DateTime tNextSecond = DateTime.UtcNow.AddSeconds(1);
      while (!stopped)
      {
        string tCommand = provider.CurrentRemoteCommand;
        // New means a different string object by reference; the same object is answered only once.
        if (tCommand != null && !ReferenceEquals(tCommand, tLast))
        {
          tLast = tCommand;
          // The reply first: the provider waits for it. Then what changed.
          List<XElement> tMessages;
          try
          {
            tMessages = Answer(XElement.Parse(tCommand));
          }
          catch (Exception e)
          {
            Console.Error.WriteLine("Player: cannot answer " + tCommand + ": " + e.Message);
            tMessages = new List<XElement> { new XElement("ValneVelReply", new XAttribute("id", "Error")) };
          }
          foreach (XElement tMessage in tMessages)
            provider.HandleRemoteNotification(tMessage.ToString());
        }
        // The ticker runs on this same thread between commands. tNextSecond advances exactly one
        // second per tick, so after a long pause the missed ticks fire on successive passes.
        if (DateTime.UtcNow >= tNextSecond)
        {
          tNextSecond = tNextSecond.AddSeconds(1);
          if (playing)
          {
            position += 1;
            provider.HandleRemoteNotification(Notification(new XElement("Position", position.ToString(CultureInfo.GetCultureInfo("en-US")))).ToString());
          }
        }
        Thread.Sleep(5);
      }
    }

    /// <summary>
    /// The reply to a command, then the notifications of what it changed.
    /// </summary>
    private List<XElement> Answer(XElement command)
    {
      string tId = (string)command.Attribute("id");
      // Locked so that any reader taking the same lock sees a consistent list.
      lock (Commands)
        Commands.Add(tId);
      XElement tReply = new XElement("ValneVelReply", new XAttribute("id", tId));
      // Snapshots of list length, current index, current song and play flag; comparing them after
      // the switch decides which notifications follow the reply.
      int tNowCount = playlists[0].Value.Count, tNowIndex = nowIndex;
      int[] tSong = Playing();
      bool tPlaying = playing;
      started = false;
      // Read once for the browse commands; null when absent, which PageOf turns into the single
      // "All" page.
      string tType = (string)command.Element("CollectionType");
      switch (tId)
      {
        case "GetPageList":
          // Pages are sorted by key and carry album and track counts. By Artist, the two albums of
          // one artist form one page with albumCount 2 and trackCount 5.
          foreach (var tPage in albums.GroupBy(a => PageOf(a, tType)).OrderBy(g => g.Key))
            tReply.Add(new XElement("Page", new XAttribute("albumCount", tPage.Count()),
              new XAttribute("trackCount", tPage.Sum(a => a.Tracks.Length)), tPage.Key));
          break;
        case "GetAlbumList":
          tReply.Add(albums.Where(a => PageOf(a, tType) == (string)command.Element("Page")).OrderBy(a => a.Title).Select(AlbumNode));
          break;
        case "GetAlbumTrackList":
          foreach (var tAlbumId in command.Elements("Album").Select(e => (int)e.Attribute("albumId")))
            tReply.Add(new XElement("Album", new XAttribute("albumId", tAlbumId),
              Tracks(tAlbumId).Select(t => TrackNode(t[0], t[1], false))));
          break;
        case "QueryDatabase":
          XElement tFilter = command.Element("Filter");
          // A missing MaxItems means no limit.
          int tMax = (int?)command.Element("MaxItems") ?? int.MaxValue;
          // Albums match on title, artist or genre, and tracks on name or artist, by
          // case-insensitive substring of the whole filter text.
          if ((string)tFilter.Attribute("resultType") == "Album")
            tReply.Add(albums.Where(a => Matches(tFilter.Value, a.Title, a.Artist, a.Genre)).Take(tMax).Select(AlbumNode));
          else
            tReply.Add(albums.SelectMany(a => Tracks(a.Id)).Where(t => Matches(tFilter.Value, TrackName(t), AlbumOf(t).Artist))
              .Take(tMax).Select(t => TrackNode(t[0], t[1], true)));
          break;
        case "GetPlaylistNameList":
          // The now-playing list (key 0) is left out.
          tReply.Add(playlists.Where(p => p.Key != 0).Select(p => new XElement("Playlist",
            new XAttribute("playlistId", p.Key), new XAttribute("trackCount", p.Value.Value.Count), p.Value.Key)));
          break;
        case "GetPlaylist":
          tReply.Add(PlaylistOf(command).Select(t => TrackNode(t[0], t[1], true)));
          break;
        case "AddPlaylist":
          // One past the highest id, so 2 when playlists 0 and 1 exist; names may repeat.
          int tNewId = playlists.Keys.Max() + 1;
          playlists[tNewId] = new KeyValuePair<string, List<int[]>>((string)command.Element("Playlist"), new List<int[]>());
          tReply.Add(new XElement("Playlist", new XAttribute("playlistId", tNewId), (string)command.Element("Playlist")));
          break;
        case "AddToPlaylist":
          PlaylistOf(command).AddRange(TracksOf(command));
          break;
        case "Play":
          // Tracks go in right after the current one, and the increment makes the first inserted
          // track current: with nowIndex 1 they start at 2 and nowIndex becomes 2.
          Insert(TracksOf(command));
          nowIndex++;
          Start();
          break;
        case "PlayNext":
          // Queues the tracks after the current song without changing what plays.
          Insert(TracksOf(command));
          break;
        case "PlayPlaylist":
          // Copies the entries into the now-playing list, so later edits to that list leave the
          // source playlist's list unchanged.
          List<int[]> tTracks = playlists[(int)command.Element("Playlist").Attribute("playlistId")].Value;
          playlists[0].Value.Clear();
          playlists[0].Value.AddRange(tTracks);
          nowIndex = 0;
          Start();
          break;
        case "NowPlayingPlay":
          int tPlay = (int)command.Element("Index");
          if (tPlay >= playlists[0].Value.Count)
            throw new ArgumentOutOfRangeException("Index");
          nowIndex = tPlay;
          Start();
          break;
        case "NowPlayingPlayNext":
          int tFrom = (int)command.Element("Index");
          // Removing the track first shifts later positions, so nowIndex drops by one when the
          // track stood before it. With nowIndex 3, moving index 1 makes nowIndex 2 and puts the
          // track at 3.
          int[] tTrack = playlists[0].Value[tFrom];
          playlists[0].Value.RemoveAt(tFrom);
          if (tFrom < nowIndex)
            nowIndex--;
          playlists[0].Value.Insert(nowIndex + 1, tTrack);
          break;
        case "RemoveFromPlaylist":
          int tIndex = (int)command.Element("Index");
          // Only removal from the now-playing list (no Playlist element) shifts nowIndex for
          // earlier tracks. The clamp keeps nowIndex inside the list, or -1 once it is empty;
          // removing the current track leaves nowIndex on the song that followed it.
          if (command.Element("Playlist") == null && tIndex < nowIndex)
            nowIndex--;
          PlaylistOf(command).RemoveAt(tIndex);
          nowIndex = Math.Min(nowIndex, playlists[0].Value.Count - 1);
          break;
      }
      List<XElement> tMessages = new List<XElement> { tReply };
      // Compared by reference, so only a different int[] entry counts as a new song; started
      // forces the info even when the same song restarts.
      if ((started || tSong != Playing()) && nowIndex >= 0)
        tMessages.Add(NowPlayingInfo());
      // NowPlayingPlayNext can reorder while count and index stay the same, so it always notifies.
      if (tNowCount != playlists[0].Value.Count || tNowIndex != nowIndex || tId == "NowPlayingPlayNext")
        tMessages.Add(Notification(new XElement("Playlist")));
      if (tPlaying != playing)
        tMessages.Add(Notification(new XElement("PlayState", "Playing")));
      return tMessages;
    }

    private int[] Playing()
    {
      return nowIndex >= 0 ? playlists[0].Value[nowIndex] : null;
    }

    private void Start()
    {
      playing = true;
      started = true;
      position = 0;
    }

    private void Insert(IEnumerable<int[]> tracks)
    {
      // Inserts at nowIndex + 1, which is 0 when nothing is current.
      playlists[0].Value.InsertRange(nowIndex + 1, tracks);
    }

    private static XElement Notification(params object[] content)
    {
      return new XElement("ValneVelReply", new XAttribute("id", "Notification"), content);
    }

    private XElement NowPlayingInfo()
    {
      // Only called with nowIndex inside the list, as the check in Answer ensures.
      int[] tTrack = playlists[0].Value[nowIndex];
      return new XElement("ValneVelReply", new XAttribute("id", "GetNowPlayingInfo"),
        new XElement("PlayListIndex", nowIndex), CoverNode(AlbumOf(tTrack)), TrackNode(tTrack[0], tTrack[1], true));
    }

    private List<int[]> PlaylistOf(XElement command)
    {
      XElement tPlaylist = command.Element("Playlist");
      // An unknown playlistId throws KeyNotFoundException, which becomes the Error reply.
      return playlists[tPlaylist == null ? 0 : (int)tPlaylist.Attribute("playlistId")].Value;
    }

    /// <summary>
    /// The tracks a command names: TrackList/Track@albumId@number, or a whole Album@albumId.
    /// </summary>
    private IEnumerable<int[]> TracksOf(XElement command)
    {
      // An Album element takes precedence; with neither Album nor TrackList present, the last line
      // throws.
      XElement tAlbum = command.Element("Album");
      if (tAlbum != null)
        return Tracks((int)tAlbum.Attribute("albumId")).ToList();
      return command.Element("TrackList").Elements("Track").Select(t => new[] { (int)t.Attribute("albumId"), (int)t.Attribute("number") }).ToList();
    }

    private IEnumerable<int[]> Tracks(int albumId)
    {
      // Numbers run from 1 in album order, so album 3 gives {3,1} and {3,2}; an unknown id gives
      // nothing.
      return albums.Where(a => a.Id == albumId).SelectMany(a => a.Tracks.Select((t, i) => new[] { a.Id, i + 1 }));
    }

    private Album AlbumOf(int[] track)
    {
      return albums.First(a => a.Id == track[0]);
    }

    private string TrackName(int[] track)
    {
      // track[1] is 1-based, hence the - 1.
      return AlbumOf(track).Tracks[track[1] - 1];
    }

    private static string PageOf(Album album, string collectionType)
    {
      switch (collectionType)
      {
        case "Artist": return album.Artist;
        case "Genre": return album.Genre;
        // Alphabet pages use the title's first character.
        case "Alphabet": return album.Title.Substring(0, 1);
        default: return "All";
      }
    }

    private static bool Matches(string text, params string[] fields)
    {
      // True when any field contains the text, ignoring case; an empty text matches everything.
      return fields.Any(f => f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private static XElement AlbumNode(Album album)
    {
      return new XElement("Album", new XAttribute("albumId", album.Id), new XElement("Title", album.Title),
        new XElement("ArtistDisplay", album.Artist), new XElement("NumberOfTracks", album.Tracks.Length),
        album.FrontCover == null ? null : new XElement("FrontCover", album.FrontCover));
    }

    /// <summary>
    /// The now-playing song's album with its cover, as the player tells it; null without a cover.
    /// </summary>
    private static XElement CoverNode(Album album)
    {
      return album.FrontCover == null ? null : new XElement("Album", new XAttribute("albumId", album.Id), new XElement("FrontCover", album.FrontCover));
    }

    /// <summary>
    /// A Track node; inside an Album node the album id is on the album.
    /// </summary>
    private XElement TrackNode(int albumId, int number, bool withAlbumId)
    {
      Album tAlbum = albums.First(a => a.Id == albumId);
      // Length is derived from the track number alone as 180000 + 1000 × number, so track 2 is
      // 182000 ms.
      return new XElement("Track", withAlbumId ? new XAttribute("albumId", albumId) : null, new XAttribute("number", number),
        new XElement("Name", tAlbum.Tracks[number - 1]), new XElement("Title", tAlbum.Title),
        new XElement("ArtistDisplay", tAlbum.Artist), new XElement("Length", 180000 + 1000 * number));
    }
  }
}
