// Replacement for the reply classes of the Melloware DACP library: one class per DACP reply, each
// encoded as DMAP (artwork as PNG). Written from the fields the remote server in 003 fills.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace Melloware.DACP
{
    /// <summary>A reply to a request of a logged-in client; holds the revisions that the long-polls wait on.</summary>
    public abstract class SessionBoundResponse : DACPResponse
    {
        private static readonly object revisionLock = new object();
        private static int databaseRevision = 2;
        private static int ctrlIntRevision = 2;
        private static bool released;

        protected SessionBoundResponse(HttpListenerRequest request) : base(request) { }

        public static int DatabaseRevision { get { return databaseRevision; } }
        public static int CtrlIntRevision { get { return ctrlIntRevision; } }

        /// <summary>Wakes the /update long-polls: the library changed.</summary>
        public static void IncrementDatabaseRevision() { Bump(ref databaseRevision); }

        /// <summary>Wakes the playstatusupdate long-polls: the player's state changed.</summary>
        public static void IncrementCtrlIntRevision() { Bump(ref ctrlIntRevision); }

        /// <summary>Sets whether long-polls may block; on stop every waiting poll returns.</summary>
        internal static void SetReleased(bool value)
        {
            lock (revisionLock)
            {
                released = value;
                Monitor.PulseAll(revisionLock);
            }
        }

        private static void Bump(ref int revision)
        {
            lock (revisionLock)
            {
                revision++;
                Monitor.PulseAll(revisionLock);
            }
        }

        /// <summary>Blocks while the client's revision-number is the latest it has already seen.</summary>
        protected int AwaitRevision(Func<int> revision)
        {
            int seen;
            int.TryParse(Request.QueryString["revision-number"], out seen);
            lock (revisionLock)
            {
                while (seen >= revision() && !released)
                    Monitor.Wait(revisionLock);
                return revision();
            }
        }
    }

    public class ErrorResponse : DACPResponse, IErrorResponse
    {
        public ErrorResponse() : base(null) { }
        public override byte[] GetBytes() { return null; }
    }

    public class LoginResponse : DACPResponse
    {
        public int SessionId;
        public LoginResponse(HttpListenerRequest request) : base(request) { }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("mlog", w => w.Int("mstt", 200).Int("mlid", SessionId)).ToArray();
        }
    }

    public class ServerInfoResponse : DACPResponse
    {
        private readonly string name;
        public ServerInfoResponse(HttpListenerRequest request, string name) : base(request) { this.name = name; }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("msrv", w => w.Int("mstt", 200).Int("mpro", 0x20006).Int("apro", 0x3000A)
                .String("minm", name).Byte("mslr", 1).Int("mstm", 1800).Byte("msal", 0).Byte("msup", 1)
                .Byte("msqy", 1).Byte("msbr", 1).Int("msdc", 1)).ToArray();
        }
    }

    public class CtrlIntResponse : DACPResponse
    {
        public CtrlIntResponse(HttpListenerRequest request) : base(request) { }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("caci", w => w.Listing(1).Container("mlcl", l => l.Container("mlit", i =>
                i.Int("miid", 1).Byte("cmik", 1).Int("cmpr", 0x20001).Int("capr", 0x20002).Byte("cmsp", 1)
                 .Byte("aeFR", 0x64).Byte("cmsv", 1).Byte("cass", 1).Byte("caov", 1).Byte("casu", 1).Byte("ceSG", 1)
                 .Int("cmrl", 1)))).ToArray();
        }
    }

    public class DatabaseResponse : SessionBoundResponse
    {
        public string Minm;
        public int Miid;
        public ulong Mper;
        public int Mctc;
        public DatabaseResponse(HttpListenerRequest request) : base(request) { }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("avdb", w => w.Listing(1).Container("mlcl", l => l.Container("mlit", i =>
                i.Int("miid", Miid).Long("mper", Mper).String("minm", Minm).Int("mctc", Mctc)))).ToArray();
        }
    }

    /// <summary>The /update long-poll: the constructor returns once the library revision is newer than the client's.</summary>
    public class UpdateResponse : SessionBoundResponse
    {
        private readonly int revision;
        public UpdateResponse(HttpListenerRequest request) : base(request)
        {
            revision = AwaitRevision(() => DatabaseRevision);
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("mupd", w => w.Int("mstt", 200).Int("musr", revision)).ToArray();
        }
    }

    /// <summary>The volume; the constructor reads a requested "dmcp.volume=N" (0..100) from the URL.</summary>
    public class VolumeResponse : SessionBoundResponse
    {
        public int Cmvo;
        public VolumeResponse(HttpListenerRequest request) : base(request)
        {
            string value = request.QueryString["dmcp.volume"] ?? request.QueryString["properties"];
            if (value != null && value.StartsWith("dmcp.volume=")) value = value.Substring(12);
            double volume;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
                Cmvo = (int)Math.Max(0, Math.Min(100, volume));
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("cmgt", w => w.Int("mstt", 200).Int("cmvo", Cmvo)).ToArray();
        }
    }

    /// <summary>The player's state, as getproperty reports it.</summary>
    public class PropertyResponse : SessionBoundResponse
    {
        public byte Caps, Cash, Carp;
        public int Cmvo, Cant, Cast;
        public string Cann, Cana, Canl, Cang;
        public ulong Asai;
        public int CurrentDatabase, CurrentPlaylist, CurrentPlaylistTrack, CurrentTrack;

        public PropertyResponse(HttpListenerRequest request) : base(request) { }

        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("cmgt", w => WriteState(w.Int("mstt", 200))).ToArray();
        }

        protected void WriteState(DmapWriter w)
        {
            w.Byte("caps", Caps).Byte("cash", Cash).Byte("carp", Carp).Int("cmvo", Cmvo).Byte("cmmk", 1);
            if (CurrentTrack == 0) return;
            w.Raw("canp", Canp()).String("cann", Cann).String("cana", Cana).String("canl", Canl).String("cang", Cang)
             .Long("asai", Asai).Int("cant", Cant).Int("cast", Cast);
        }

        private byte[] Canp()
        {
            byte[] canp = new byte[16];
            int[] ids = { CurrentDatabase, CurrentPlaylist, CurrentPlaylistTrack, CurrentTrack };
            for (int i = 0; i < 16; i++)
                canp[i] = (byte)(ids[i / 4] >> (8 * (3 - i % 4)));
            return canp;
        }
    }

    /// <summary>The playstatusupdate long-poll: the constructor returns once the player state revision is newer than the client's.</summary>
    public class PlayerStatusUpdateResponse : PropertyResponse
    {
        public byte Cafe, Cafs, Cave, Cavs;
        private readonly int revision;

        public PlayerStatusUpdateResponse(HttpListenerRequest request) : base(request)
        {
            revision = AwaitRevision(() => CtrlIntRevision);
        }

        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("cmst", w => WriteState(w.Int("mstt", 200).Int("cmsr", revision)
                .Byte("cafe", Cafe).Byte("cafs", Cafs).Byte("cave", Cave).Byte("cavs", Cavs))).ToArray();
        }
    }

    public class SpeakerResponse : SessionBoundResponse
    {
        private readonly DmapWriter speakers = new DmapWriter();
        public SpeakerResponse(HttpListenerRequest request) : base(request) { }
        public void AddSpeakers(string name, ulong id, int volume, byte available)
        {
            speakers.Container("mdcl", s => s.String("minm", name).Long("msma", id).Int("cmvo", volume).Byte("caia", available));
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("casp", w => w.Int("mstt", 200).Items(speakers)).ToArray();
        }
    }

    /// <summary>Album (group) or item artwork, or the now playing artwork, sent as PNG sized to the mw/mh parameters.</summary>
    public class ArtworkResponse : SessionBoundResponse
    {
        private byte[] png;

        public ArtworkResponse(HttpListenerRequest request) : base(request)
        {
            ItemId = request.RawUrl.Contains("nowplayingartwork") ? 0 : PathSegment(4);
            GroupType = request.QueryString["group-type"];
        }

        public int ItemId { get; private set; }
        public string GroupType { get; private set; }
        public override string ContentType { get { return "image/png"; } }

        /// <summary>Loads the picture file and re-encodes it as PNG, scaled down to fit mw x mh.</summary>
        public void AddArtwork(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
            using (Image image = Image.FromFile(filePath))
            {
                int width, height;
                if (!int.TryParse(Request.QueryString["mw"], out width) || width <= 0) width = image.Width;
                if (!int.TryParse(Request.QueryString["mh"], out height) || height <= 0) height = image.Height;
                double scale = Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
                using (Bitmap scaled = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (MemoryStream stream = new MemoryStream())
                {
                    scaled.Save(stream, ImageFormat.Png);
                    png = stream.ToArray();
                }
            }
        }

        public override byte[] GetBytes() { return png; }
    }

    public class PlaylistNode
    {
        public int Miid;
        public ulong Mper;
        public string Minm;
        public int Mimc;
        public byte Abpl, Aesp, Aeps;
        public int Meds;
    }

    public class PlaylistsResponse : SessionBoundResponse
    {
        public LinkedList<PlaylistNode> Mlcl = new LinkedList<PlaylistNode>();
        public PlaylistsResponse(HttpListenerRequest request) : base(request) { }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("aply", w => w.Listing(Mlcl.Count).Container("mlcl", l =>
            {
                foreach (PlaylistNode p in Mlcl)
                    l.Container("mlit", i =>
                    {
                        i.Int("miid", p.Miid).Long("mper", p.Mper).String("minm", p.Minm).Int("mimc", p.Mimc);
                        if (p.Abpl != 0) i.Byte("abpl", p.Abpl);
                        if (p.Aesp != 0) i.Byte("aesp", p.Aesp);
                        if (p.Aeps != 0) i.Byte("aePS", p.Aeps);
                        if (p.Meds != 0) i.Int("meds", p.Meds);
                    });
            })).ToArray();
        }
    }

    /// <summary>A browse list of names: artists (abar), genres (abgn) or composers (abcp).</summary>
    public class BrowseResponse : SessionBoundResponse
    {
        private readonly List<string> names = new List<string>();
        private string listTag;

        public BrowseResponse(HttpListenerRequest request) : base(request)
        {
            string path = request.Url.AbsolutePath;
            listTag = path.EndsWith("genres") ? "abgn" : path.EndsWith("composers") ? "abcp" : "abar";
        }

        public void AddArtist(string name) { Add("abar", name); }
        public void AddGenre(string name) { Add("abgn", name); }
        public void AddComposer(string name) { Add("abcp", name); }

        private void Add(string tag, string name)
        {
            listTag = tag;
            names.Add(name);
        }

        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("abro", w => w.Listing(names.Count).Container(listTag, l =>
            {
                foreach (string name in names) l.String("mlit", name);
            })).ToArray();
        }
    }

    public class ArtistsResponse : SessionBoundResponse
    {
        private readonly DmapWriter items = new DmapWriter();
        private int count;
        public ArtistsResponse(HttpListenerRequest request) : base(request) { }
        public void AddArtistNode(int id, string name, int albumCount, int trackCount)
        {
            count++;
            items.Container("mlit", i => i.Int("miid", id).Long("mper", (ulong)id).String("minm", name)
                .Int("agac", albumCount).Int("mimc", trackCount));
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("agar", w => w.Listing(count).Container("mlcl", l => l.Items(items))).ToArray();
        }
    }

    public class AlbumsResponse : SessionBoundResponse
    {
        private readonly DmapWriter items = new DmapWriter();
        private int count;
        public AlbumsResponse(HttpListenerRequest request) : base(request) { }
        public void AddAlbumNode(int id, string artist, string album, int trackCount)
        {
            count++;
            items.Container("mlit", i => i.Int("miid", id).Long("mper", (ulong)id).String("minm", album)
                .String("asaa", artist).Int("mimc", trackCount));
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("agal", w => w.Listing(count).Container("mlcl", l => l.Items(items))).ToArray();
        }
    }

    public class TrackNode
    {
        public int Miid, Astm, Mcti;
        public string Asar, Asal, Minm;
        public ulong Asai;
        public ushort Astn;
        public byte Asur;

        public TrackNode(int id, string artist, string album, string title, ulong albumId, int lengthMs, ushort trackNo, byte rating)
        {
            Miid = id;
            Asar = artist;
            Asal = album;
            Minm = title;
            Asai = albumId;
            Astm = lengthMs;
            Astn = trackNo;
            Asur = rating;
        }
    }

    /// <summary>A track list (songs of a query, a playlist or the now playing list); container item ids count from 1.</summary>
    public class TracksResponse : SessionBoundResponse
    {
        public List<TrackNode> Mlcl = new List<TrackNode>();
        public TracksResponse(HttpListenerRequest request) : base(request)
        {
            if (request.RawUrl.Contains("containers")) PlaylistId = PathSegment(4);
        }
        public int PlaylistId { get; set; }
        public void AddTrackNode(TrackNode track)
        {
            Mlcl.Add(track);
            track.Mcti = Mlcl.Count;
        }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("apso", w => w.Listing(Mlcl.Count).Container("mlcl", l =>
            {
                foreach (TrackNode t in Mlcl)
                    l.Container("mlit", i => i.Byte("mikd", 2).Int("miid", t.Miid).String("minm", t.Minm).String("asar", t.Asar)
                        .String("asal", t.Asal).Long("asai", t.Asai).Int("astm", t.Astm).Short("astn", t.Astn)
                        .Byte("asur", t.Asur).Int("mcti", t.Mcti));
            })).ToArray();
        }
    }

    /// <summary>The reply to a playlist edit; PlaylistId is the playlist of a containers/&lt;id&gt;/edit URL.</summary>
    public class EditResponse : SessionBoundResponse
    {
        public int Miid;
        public EditResponse(HttpListenerRequest request) : base(request)
        {
            if (request.RawUrl.Contains("containers")) PlaylistId = PathSegment(4);
        }
        public int PlaylistId { get; set; }
        public override byte[] GetBytes()
        {
            return new DmapWriter().Container("medc", w => w.Int("mstt", 200).Int("miid", Miid)).ToArray();
        }
    }
}
