// Does the host player's part for APTunesInterface: answers the XML commands the remote server
// sends (read through CurrentCommand, answered through HandleNotification) from a small music
// collection of its own, and tells the server when the play state, volume or playlists change.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using RemoteExtensions;

namespace RemoteHost
{
    /// <summary>
    /// Simulates the host player's side of the remote interface: a background loop polls
    /// remote.CurrentCommand, Answer parses each new XML command, and the reply goes back through
    /// remote.HandleNotification. All state lives in public fields that Answer reads and changes:
    /// Albums, Playlists (key 0 is the play queue), Index, PlayState, Volume and the rest. The loop
    /// snapshots them before each command and compares them afterwards to choose which
    /// notifications to send. The constructor builds twelve three-track albums and writes a
    /// solid-colour PNG cover for each, so it runs before Start. Replies are built on a document
    /// from Reply with the Add, TrackXml and AlbumXml helpers.
    /// </summary>
    public class MusicHost
    {
        /// <summary>
        /// AlbumId and the 1-based Number together address a track in commands (see TrackOf).
        /// Length is in milliseconds, since GetPlayState divides it by 1000 to report seconds.
        /// </summary>
        public class Track { public int AlbumId, Number, Length, Rating; public string Name; }

        public class Album
        {
            public int Id;
            /// <summary>
            /// Field maps a CollectionType name onto these strings, and anything it does not
            /// recognise falls back to Collection. FrontCover holds the full path of the PNG the
            /// constructor writes.
            /// </summary>
            public string Title, Artist, Genre, Composer, Type, Collection, FrontCover;
            public List<Track> Tracks = new List<Track>();
        }

        public class Playlist { public string Name; public List<Track> Tracks = new List<Track>(); }

        /// <summary>
        /// Fixed culture, so numbers written to and parsed from the XML use '.' as the decimal
        /// separator whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo EnUs = new CultureInfo("en-US", false);
        private readonly IAPTunesInterface remote;
        private Thread thread;
        /// <summary>
        /// Volatile because Stop clears it on the caller's thread while the polling thread reads it
        /// on every pass.
        /// </summary>
        private volatile bool running;

        public readonly List<Album> Albums = new List<Album>();
        /// <summary>Playlist 0 is the play queue ("Now Playing").</summary>
        public readonly SortedDictionary<int, Playlist> Playlists = new SortedDictionary<int, Playlist>();
        /// <summary>
        /// Index can fall outside Queue, for example 0 after ClearPlaylist empties it, or whatever
        /// PlayTrack's Index says. State, NowPlaying and GetPlayState therefore check Index &lt;
        /// Queue.Count before reading a track.
        /// </summary>
        public int Volume = 80, Index;
        /// <summary>
        /// Moves in steps of 10 on FastForward and Rewind and is reset to 0 on Stop, Next and Prev;
        /// nothing here advances it over time.
        /// </summary>
        public double Position;
        public string PlayState = "Stopped", VideoState = "Normal", SlideShowState = "NotActive";
        public bool Shuffle, Repeat;

        public MusicHost(IAPTunesInterface remote, string coverFolder)
        {
            this.remote = remote;
            // Each row is Title, Artist, Genre, Composer, Type, Collection, then three track
            // names; the loop below reads them by these positions.
            string[][] albums =
            {
                new[] { "Blue Harbour", "The Lanterns", "Rock", "Ana Reyes", "Album", "Favourites", "Tide", "Pier Lights", "Harbour Wall" },
                new[] { "Northern Wires", "Kite Assembly", "Electronic", "Ola Berg", "Album", "Road", "Pulse", "Static Snow", "Wires" },
                new[] { "Copper Fields", "Mara Quill", "Folk", "Mara Quill", "Album", "Favourites", "Harvest", "Copper Fields", "Old Mill" },
                new[] { "Night Shift", "Low Satellites", "Rock", "Dan Okoro", "Album", "Road", "Neon", "Last Bus", "Night Shift" },
                new[] { "Paper Boats", "June Avenue", "Pop", "Lia Stone", "Album", "Favourites", "Paper Boats", "Rainy Sunday", "Fold" },
                new[] { "Iron Garden", "Stonecrop", "Metal", "Rik Vale", "Album", "Road", "Forge", "Iron Garden", "Rust" },
                new[] { "Live at the Dock", "The Lanterns", "Rock", "Ana Reyes", "Bootleg", "Live", "Intro", "Pier Lights (live)", "Encore" },
                new[] { "Slow Orbit", "Cassini Club", "Jazz", "Tom Reed", "Album", "Favourites", "Perihelion", "Slow Orbit", "Drift" },
                new[] { "Morning Radio", "Various Hosts", "Talk", "Various", "Radio", "Radio", "News", "Weather", "Traffic" },
                new[] { "Glass Canyon", "Desert Echo", "Rock", "Sam Hale", "Album", "Road", "Canyon", "Mirage", "Glass" },
                new[] { "Soft Machines", "Unit Seven", "Electronic", "Ola Berg", "Album", "Favourites", "Servo", "Soft Machines", "Loop" },
                new[] { "River Songs", "Hollow Pines", "Folk", "Ida Marsh", "Album", "Road", "Ford", "River Song", "Delta" },
            };
            // Makes sure the folder exists before the covers are saved into it.
            Directory.CreateDirectory(coverFolder);
            for (int i = 0; i < albums.Length; i++)
            {
                string[] a = albums[i];
                // Ids start at 1, so row 0 becomes album 1; AlbumOf and the codes in Lists rely on
                // ids being unique.
                Album album = new Album { Id = i + 1, Title = a[0], Artist = a[1], Genre = a[2], Composer = a[3], Type = a[4], Collection = a[5] };
                for (int n = 0; n < 3; n++)
                    album.Tracks.Add(new Track { AlbumId = album.Id, Number = n + 1, Name = a[6 + n], Length = 180000 + 15000 * n });
                album.FrontCover = Path.Combine(coverFolder, "album" + album.Id + ".png");
                using (Bitmap cover = new Bitmap(200, 200))
                {
                    // The colour varies with the row: album 1 (i = 0) gets (40, 90, 200) and album
                    // 12 (i = 11) gets (227, 90, 57), all within 0 to 255.
                    using (Graphics g = Graphics.FromImage(cover)) g.Clear(Color.FromArgb(40 + 17 * i, 90, 200 - 13 * i));
                    cover.Save(album.FrontCover, ImageFormat.Png);
                }
                Albums.Add(album);
            }
            // Key 0 must exist, because Queue, PlaylistOf's fallback and LoadPlaylist all index
            // Playlists[0] directly.
            Playlists[0] = new Playlist { Name = "Now Playing" };
            // Takes the first track of each album whose Collection is Road, which in the rows
            // above are albums 2, 4, 6, 10 and 12.
            Playlists[1] = new Playlist { Name = "Road Trip", Tracks = Albums.Where(x => x.Collection == "Road").Select(x => x.Tracks[0]).ToList() };
        }

        /// <summary>
        /// This is a live view, not a copy. LoadPlaylist replaces Playlists[0].Tracks with a new
        /// list, so a reference to Queue held across commands can go stale.
        /// </summary>
        public List<Track> Queue { get { return Playlists[0].Tracks; } }

        /// <summary>Answers each new command until Stop (a command object is new when it is not the one answered last).</summary>
        public void Start()
        {
            // Set before the thread starts, so the loop's first check sees true.
            running = true;
            thread = new Thread(() =>
            {
                // Commands are compared by reference. The same string object read repeatedly is
                // answered once, while equal text arriving as a new object is answered again.
                string last = null;
                while (running)
                {
                    string command = remote.CurrentCommand;
                    if (command == null || ReferenceEquals(command, last))
                    {
                        // Polls about every millisecond while no new command is waiting.
                        Thread.Sleep(1);
                        continue;
                    }
                    last = command;
                    // Snapshots of play state, volume and playlist contents taken before Answer
                    // runs; comparing them afterwards decides which notifications follow the
                    // reply.
                    string before = State();
                    int volume = Volume;
                    string playlists = Lists();
                    string reply;
                    try
                    {
                        reply = Answer(command);
                    }
                    catch (Exception e)
                    {
                        // Any exception from parsing or answering becomes an Error reply, so one
                        // bad command does not end the loop. Causes include bad XML, a missing
                        // element or a number that does not parse.
                        Console.Error.WriteLine("Host: cannot answer " + command + ": " + e.Message);
                        reply = "<ValneVelReply id=\"Error\" />";
                    }
                    // The reply always goes out before any notification for the same command.
                    remote.HandleNotification(reply);
                    // State combines play state, index and track name, so a change in any of them
                    // sends both the PlayState notice and a full GetNowPlayingInfo.
                    if (State() != before)
                    {
                        remote.HandleNotification("<ValneVelReply id=\"Notification\"><PlayState>" + PlayState + "</PlayState></ValneVelReply>");
                        remote.HandleNotification(NowPlaying());
                    }
                    if (Volume != volume)
                        remote.HandleNotification("<ValneVelReply id=\"Notification\"><Volume>" + Volume + "</Volume></ValneVelReply>");
                    // Lists encodes every playlist's full contents, so reorders and removals count
                    // as changes too; the notice itself carries no details.
                    if (playlists != Lists())
                        remote.HandleNotification("<ValneVelReply id=\"Notification\"><Playlist /></ValneVelReply>");
                }
            }) { IsBackground = true, Name = "Host" };
            thread.Start();
        }

        /// <summary>
        /// Start must have run first, because thread is only assigned there; Join waits until the
        /// loop sees running false.
        /// </summary>
        public void Stop()
        {
            running = false;
            thread.Join();
        }

        /// <summary>
        /// For example, Playing at index 1 on the track Static Snow gives "Playing|1|Static Snow";
        /// an out-of-range Index gives an empty name.
        /// </summary>
        private string State()
        {
            return PlayState + "|" + Index + "|" + (Index < Queue.Count ? Queue[Index].Name : "");
        }

        private string Lists()
        {
            // Each track becomes AlbumId*1000+Number, so album 4 track 2 gives 4002. The fresh
            // Road Trip list encodes as "1:2001,4001,6001,10001,12001". Codes stay distinct while
            // albums have fewer than 1000 tracks.
            return string.Join(";", Playlists.Select(p => p.Key + ":" + string.Join(",", p.Value.Tracks.Select(t => t.AlbumId * 1000 + t.Number))));
        }

        /// <summary>
        /// PlayListIndex, the album's genre and cover, and the track are added only when Index is
        /// inside the queue and play is not Stopped; otherwise the element is left empty.
        /// </summary>
        private string NowPlaying()
        {
            XmlDocument reply = Reply("GetNowPlayingInfo");
            if (Index < Queue.Count && PlayState != "Stopped")
            {
                Track track = Queue[Index];
                Album album = AlbumOf(track.AlbumId);
                Add(reply.DocumentElement, "PlayListIndex", Index);
                XmlElement albumNode = Add(reply.DocumentElement, "Album");
                Add(albumNode, "Genre", album.Genre);
                Add(albumNode, "FrontCover", album.FrontCover);
                TrackXml(reply.DocumentElement, track);
            }
            return reply.OuterXml;
        }

        /// <summary>The reply to one command, as the player gives it.</summary>
        public string Answer(string commandXml)
        {
            // Every command follows the same path: parse, read the id attribute, and start a reply
            // carrying that id. An id the switch does not list returns the empty reply.
            XmlDocument document = new XmlDocument();
            document.LoadXml(commandXml);
            XmlElement command = document.DocumentElement;
            string id = command.GetAttribute("id");
            XmlDocument reply = Reply(id);
            XmlElement r = reply.DocumentElement;
            // This runs for every command, so a non-numeric playlistId throws here even for
            // commands that never use the playlist.
            Playlist playlist = PlaylistOf(command);
            switch (id)
            {
                case "GetPlaylistNameList":
                    foreach (var p in Playlists)
                        Add(r, "Playlist", p.Value.Name, "playlistId", p.Key, "trackCount", p.Value.Tracks.Count);
                    break;
                case "AddPlaylist":
                    string name = command["Playlist"].InnerText;
                    // Reuses the id of an existing playlist with the same name instead of adding a
                    // second one; otherwise it takes one past the highest key, so keys 0 and 1
                    // give 2.
                    int newId = Playlists.Where(p => p.Value.Name == name).Select(p => p.Key).DefaultIfEmpty(Playlists.Keys.Max() + 1).First();
                    if (!Playlists.ContainsKey(newId)) Playlists[newId] = new Playlist { Name = name };
                    Add(r, "Playlist", name, "playlistId", newId);
                    break;
                case "DeletePlaylist":
                    // Matches the resolved Playlist object and skips key 0. When the command names
                    // no playlist or an unknown id, PlaylistOf yields the queue, First finds
                    // nothing and throws, and the loop answers Error.
                    Playlists.Remove(Playlists.First(p => p.Value == playlist && p.Key != 0).Key);
                    break;
                case "LoadPlaylist":
                    // Copies the list, so later edits to the queue leave the source playlist
                    // unchanged.
                    Playlists[0].Tracks = playlist.Tracks.ToList();
                    Index = 0;
                    break;
                case "GetPlaylist":
                    foreach (Track track in playlist.Tracks) TrackXml(r, track);
                    break;
                case "GetPageList":
                    string type = command["CollectionType"].InnerText;
                    // Pages group by the field the collection type names. Only Artist pages carry
                    // album and track counts.
                    foreach (var page in Albums.GroupBy(a => type == "Artist" ? a.Artist : Field(a, type)))
                        if (type == "Artist") Add(r, "Page", page.Key, "albumCount", page.Count(), "trackCount", page.Sum(a => a.Tracks.Count));
                        else Add(r, "Page", page.Key);
                    break;
                case "GetAlbumList":
                    // CollectionType and Page are required; a missing one throws inside the filter
                    // and the loop answers Error.
                    foreach (Album album in Albums.Where(a => Field(a, command["CollectionType"].InnerText) == command["Page"].InnerText))
                        AlbumXml(r, album);
                    break;
                case "GetAlbumTrackList":
                    foreach (XmlElement albumNode in command.SelectNodes("Album"))
                    {
                        // An unknown albumId makes AlbumOf return null, and the next line then
                        // throws.
                        Album album = AlbumOf(int.Parse(albumNode.GetAttribute("albumId")));
                        XmlElement node = Add(r, "Album", null, "albumId", album.Id);
                        foreach (Track track in album.Tracks) TrackXml(node, track);
                    }
                    break;
                case "QueryDatabase":
                    Query(command, r);
                    break;
                case "GetAlbumInfo":
                    Album info = AlbumOf(int.Parse(command["Album"].GetAttribute("albumId")));
                    // Unlike GetAlbumTrackList, an unknown album here leaves the reply empty.
                    if (info != null) Add(Add(r, "Album", null, "albumId", info.Id), "FrontCover", info.FrontCover);
                    break;
                case "GetPlayState":
                    Add(r, "Volume", Volume);
                    Add(r, "PlayState", PlayState);
                    Add(r, "Position", Position.ToString(EnUs));
                    // Reported in seconds with en-US formatting: 195000 ms gives 195. It is 0 when
                    // Index is outside the queue.
                    Add(r, "Length", (Index < Queue.Count ? Queue[Index].Length / 1000.0 : 0).ToString(EnUs));
                    break;
                case "GetPlayMode":
                    Add(r, "Shuffle", Shuffle ? "Shuffle" : "Off");
                    Add(r, "Repeat", Repeat ? "Repeat" : "Off");
                    break;
                case "GetWindowState":
                    Add(r, "VideoState", VideoState);
                    Add(r, "SlideShowState", SlideShowState);
                    break;
                case "SetPlayState":
                    if (command["Control"] != null) Control(command["Control"].InnerText);
                    // Control, Volume and Position are each optional and applied in that order, so
                    // Stop followed by a Position sets the new position after Stop has zeroed it.
                    if (command["Volume"] != null) Volume = int.Parse(command["Volume"].InnerText);
                    if (command["Position"] != null) Position = double.Parse(command["Position"].InnerText, EnUs);
                    break;
                case "SetPlayMode":
                    // Any text other than Shuffle or Repeat turns that mode off.
                    if (command["Shuffle"] != null) Shuffle = command["Shuffle"].InnerText == "Shuffle";
                    if (command["Repeat"] != null) Repeat = command["Repeat"].InnerText == "Repeat";
                    break;
                case "SetWindowState":
                    if (command["VideoState"] != null) VideoState = command["VideoState"].InnerText;
                    if (command["SlideShowState"] != null) SlideShowState = command["SlideShowState"].InnerText;
                    break;
                case "SetTrackInfo":
                    // The new rating comes from a Rating child of the Track element; TrackOf finds
                    // the track by its albumId and number attributes.
                    TrackOf(command["Track"]).Rating = int.Parse(command["Track"]["Rating"].InnerText);
                    break;
                case "ClearPlaylist":
                    // Clearing also stops playback and resets Index, which State reports as a
                    // change.
                    Queue.Clear();
                    Index = 0;
                    PlayState = "Stopped";
                    break;
                case "AddToPlaylist":
                    // Appends to the named playlist, or to the queue when none is named; TracksOf
                    // lists single tracks before whole albums.
                    playlist.Tracks.AddRange(TracksOf(command));
                    break;
                case "RemoveFromPlaylist":
                    playlist.Tracks.RemoveAt(int.Parse(command["Index"].InnerText));
                    break;
                case "MoveTrackInPlaylist":
                    // The track is removed first, so DropIndex counts positions in the shortened
                    // list and is clamped to its end. With 3 tracks, moving index 0 to DropIndex 5
                    // puts it last.
                    Track moved = playlist.Tracks[int.Parse(command["Index"].InnerText)];
                    playlist.Tracks.Remove(moved);
                    playlist.Tracks.Insert(Math.Min(int.Parse(command["DropIndex"].InnerText), playlist.Tracks.Count), moved);
                    break;
                case "PlayTrack":
                    if (command["TrackList"] != null)
                    {
                        // New tracks go right after the current one, or at the start of an empty
                        // queue, and the first of them becomes current. With Index 2 in a 5-track
                        // queue, they are inserted at 3 and Index becomes 3.
                        int at = Queue.Count == 0 ? 0 : Index + 1;
                        Queue.InsertRange(at, TracksOf(command));
                        Index = at;
                    }
                    else
                    {
                        // Picks a queue position directly; State and NowPlaying treat a value
                        // outside the queue as no current track.
                        Index = int.Parse(command["Index"].InnerText);
                    }
                    PlayState = "Playing";
                    break;
            }
            return reply.OuterXml;
        }

        /// <summary>
        /// Unknown control names change nothing. Next wraps to 0 only when Repeat is on: at Index 4
        /// of 5 tracks it gives 0 with Repeat and stays 4 without. Prev stops at 0, and Rewind
        /// keeps Position at 0 or above.
        /// </summary>
        private void Control(string control)
        {
            switch (control)
            {
                case "Play/Pause": PlayState = PlayState == "Playing" ? "Paused" : "Playing"; break;
                case "Play": PlayState = "Playing"; break;
                case "Pause": PlayState = "Paused"; break;
                case "Stop": PlayState = "Stopped"; Position = 0; break;
                case "Next": Index = Index + 1 < Queue.Count ? Index + 1 : Repeat ? 0 : Index; Position = 0; break;
                case "Prev": Index = Math.Max(0, Index - 1); Position = 0; break;
                case "FastForward": Position += 10; break;
                case "Rewind": Position = Math.Max(0, Position - 10); break;
            }
        }

        // QueryDatabase: Filter@filterComparision (Contains: every '|' term is part of it; Matches:
        // equal, or all when empty) @filterType @resultType [@albumType], at most MaxItems results.
        private void Query(XmlElement command, XmlElement r)
        {
            XmlElement filter = command["Filter"];
            string text = filter.InnerText, type = filter.GetAttribute("filterType"), albumType = filter.GetAttribute("albumType");
            // With Contains, '|' splits the text into terms that must all occur, so "pier|live"
            // matches "Pier Lights (live)". Any other comparison needs the whole text to equal the
            // field ignoring case, with empty text matching everything.
            string[] terms = text.Split('|');
            Func<string, bool> match = value => filter.GetAttribute("filterComparision") == "Contains"
                ? terms.All(t => value.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)
                : text == "" || string.Equals(value, text, StringComparison.OrdinalIgnoreCase);
            int max = command["MaxItems"] != null ? int.Parse(command["MaxItems"].InnerText) : int.MaxValue;
            // Song matches track names, and All matches track name, artist or album title. Any
            // other filterType goes through Field. An empty albumType admits every album.
            var tracks = Albums.Where(a => albumType == "" || a.Type == albumType).SelectMany(a => a.Tracks.Where(t =>
                type == "Song" ? match(t.Name) : type == "All" ? match(t.Name) || match(a.Artist) || match(a.Title) : match(Field(a, type))));
            // Album results keep the order in which matching tracks were found and drop repeats.
            // MaxItems counts albums here, not tracks.
            if (filter.GetAttribute("resultType") == "Album")
                foreach (Album album in tracks.Select(t => AlbumOf(t.AlbumId)).Distinct().Take(max)) AlbumXml(r, album);
            else
                foreach (Track track in tracks.Take(max)) TrackXml(r, track);
        }

        /// <summary>
        /// Unrecognised types, including Collection itself, fall through to Collection.
        /// </summary>
        private static string Field(Album album, string type)
        {
            switch (type)
            {
                case "Artist": return album.Artist;
                case "Album": return album.Title;
                case "Genre": return album.Genre;
                case "Composer": return album.Composer;
                case "Album Type": return album.Type;
                default: return album.Collection;
            }
        }

        /// <summary>
        /// Returns null for an unknown id; callers that use the result directly then throw.
        /// </summary>
        private Album AlbumOf(int id) { return Albums.FirstOrDefault(a => a.Id == id); }

        private Track TrackOf(XmlElement node)
        {
            // Throws when the album has no track with that number, and earlier when the album id
            // is unknown.
            return AlbumOf(int.Parse(node.GetAttribute("albumId"))).Tracks.First(t => t.Number == int.Parse(node.GetAttribute("number")));
        }

        private IEnumerable<Track> TracksOf(XmlElement command)
        {
            // TrackList tracks come first, then every track of each listed Album. ToList
            // materialises the result at once, so a bad id fails here rather than while the caller
            // adds tracks.
            return command.SelectNodes("TrackList/Track").Cast<XmlElement>().Select(TrackOf)
                .Concat(command.SelectNodes("Album").Cast<XmlElement>().SelectMany(a => AlbumOf(int.Parse(a.GetAttribute("albumId"))).Tracks)).ToList();
        }

        /// <summary>The playlist a command names (Playlist@playlistId), else the play queue.</summary>
        private Playlist PlaylistOf(XmlElement command)
        {
            Playlist playlist;
            string id = command["Playlist"]?.GetAttribute("playlistId");
            // A missing, empty or unknown playlistId falls back to the queue, while a non-numeric
            // one throws from int.Parse.
            return !string.IsNullOrEmpty(id) && Playlists.TryGetValue(int.Parse(id), out playlist) ? playlist : Playlists[0];
        }

        private static XmlDocument Reply(string id)
        {
            XmlDocument reply = new XmlDocument();
            reply.LoadXml("<ValneVelReply />");
            reply.DocumentElement.SetAttribute("id", id);
            return reply;
        }

        private void TrackXml(XmlElement parent, Track track)
        {
            Album album = AlbumOf(track.AlbumId);
            XmlElement node = Add(parent, "Track", null, "albumId", track.AlbumId, "number", track.Number);
            Add(node, "Name", track.Name);
            Add(node, "Title", album.Title);
            Add(node, "ArtistDisplay", album.Artist);
            Add(node, "Length", track.Length);
            Add(node, "Rating", track.Rating);
        }

        private static void AlbumXml(XmlElement parent, Album album)
        {
            XmlElement node = Add(parent, "Album", null, "albumId", album.Id);
            Add(node, "Title", album.Title);
            Add(node, "ArtistDisplay", album.Artist);
            Add(node, "NumberOfTracks", album.Tracks.Count);
            Add(node, "Genre", album.Genre);
            Add(node, "MediaType", "Audio");
        }

        /// <summary>
        /// Attributes come as name-value pairs, so the array needs an even length. Null text leaves
        /// the element empty, and values convert with en-US, so 195.5 becomes "195.5".
        /// </summary>
        private static XmlElement Add(XmlElement parent, string name, object text = null, params object[] attributes)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            if (text != null) node.InnerText = Convert.ToString(text, EnUs);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute((string)attributes[i], Convert.ToString(attributes[i + 1], EnUs));
            parent.AppendChild(node);
            return node;
        }
    }
}
