// Replacement for DACPServer, the base class of the Melloware DACP library: an HTTP server on the
// DACP port that logs paired remotes in and hands every DACP request to the derived server's
// handlers. Written from the overrides and calls of the remote server in 003 and the DACP protocol.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using ZeroconfService;

namespace Melloware.DACP
{
    public abstract class DACPServer
    {
        /// <summary>The DACP port; Start listens on the first free port from this one up.</summary>
        public static int PORT = 3689;
        public static DACPPairingServer PairingServer;
        public static DACPPairingDatabase PairingDatabase;
        /// <summary>Set by cue?command=clear; the next cue?command=play clears the queue first.</summary>
        protected static bool ClearQueue;

        private readonly string version;
        private HttpListener httpServer;
        private NetService publishedService;

        protected DACPServer()
        {
            version = GetType().Assembly.GetName().Version.ToString();
        }

        public abstract string GetApplicationName();
        public abstract void RefreshCache();
        /// <summary>Called when a remote that can pair appears or goes.</summary>
        public abstract void OnClientListChanged();

        protected abstract DACPResponse GetDatabaseInfo(HttpListenerRequest request);
        protected abstract DACPResponse GetUpdate(HttpListenerRequest request);
        protected abstract void Logout(HttpListenerRequest request);
        protected abstract DACPResponse GetPlaylists(HttpListenerRequest request);
        protected abstract DACPResponse GetPlaylistTracks(HttpListenerRequest request);
        protected abstract DACPResponse GetArtworkResponse(HttpListenerRequest request);
        protected abstract DACPResponse GetArtists(HttpListenerRequest request);
        protected abstract DACPResponse GetGenres(HttpListenerRequest request);
        protected abstract DACPResponse GetComposers(HttpListenerRequest request);
        protected abstract DACPResponse GetAlbums(HttpListenerRequest request);
        protected abstract DACPResponse GetTracks(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistAdd(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistRemove(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistRename(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistRefresh(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistAddTrack(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistRemoveTrack(HttpListenerRequest request);
        protected abstract DACPResponse PlaylistMoveTrack(HttpListenerRequest request);
        protected abstract DACPResponse GetCurrentPlayerStatus(HttpListenerRequest request);
        protected abstract void ControlClearQueue(HttpListenerRequest request);
        protected abstract void QueueTracks(HttpListenerRequest request, bool clearQueue, bool beginPlaying);
        protected abstract void SetPlaylist(HttpListenerRequest request);
        protected abstract DACPResponse GetProperty(HttpListenerRequest request);
        protected abstract DACPResponse SetProperty(HttpListenerRequest request);
        protected abstract void ControlPlayPause(HttpListenerRequest request);
        protected abstract void ControlPause(HttpListenerRequest request);
        protected abstract void ControlStop(HttpListenerRequest request);
        protected abstract void ControlNextItem(HttpListenerRequest request);
        protected abstract void ControlPreviousItem(HttpListenerRequest request);
        protected abstract void ControlFastForward(HttpListenerRequest request);
        protected abstract void ControlRewind(HttpListenerRequest request);
        protected abstract void ControlPlayResume(HttpListenerRequest request);
        protected abstract void ControlShuffle(HttpListenerRequest request);
        protected abstract void ControlRepeat(HttpListenerRequest request);
        protected abstract DACPResponse GetNowPlaying(HttpListenerRequest request);
        protected abstract DACPResponse GetSpeakers(HttpListenerRequest request);
        protected abstract void SetSpeakers(HttpListenerRequest request);
        protected abstract void ControlGeniusSeed(HttpListenerRequest request);

        /// <summary>Listens on PORT (the next port while busy), loads the pairings, looks for remotes and announces the library.</summary>
        protected virtual void Start()
        {
            try
            {
                Trace("Bonjour " + NetService.DaemonVersion);
            }
            catch (DNSServiceException e)
            {
                throw new DACPBonjourException("Bonjour is not available", e);
            }
            for (int attempt = 0; ; attempt++, PORT++)
            {
                httpServer = new HttpListener();
                httpServer.Prefixes.Add("http://+:" + PORT + "/");
                try
                {
                    httpServer.Start();
                    break;
                }
                catch (Exception e) when (attempt < 10 && (e is HttpListenerException || e is System.Net.Sockets.SocketException))
                {
                    httpServer.Close();
                }
            }
            SessionBoundResponse.SetReleased(false);
            PairingDatabase = DACPPairingDatabase.Initialize(this);
            PairingServer = new DACPPairingServer(this);
            publishedService = new NetService("local.", "_touch-able._tcp", PairingDatabase.ServiceName, PORT);
            publishedService.TXTRecordData = NetService.DataFromTXTRecordDictionary(new System.Collections.Hashtable
            {
                { "txtvers", "1" }, { "Ver", "131073" }, { "DbId", PairingDatabase.ServiceName }, { "CtlN", GetApplicationName() }
            });
            publishedService.Publish();
            new Thread(Listen) { IsBackground = true, Name = "DACP listener" }.Start();
        }

        /// <summary>Wakes every waiting request, keeps the pairings and stops listening.</summary>
        protected virtual void Stop()
        {
            SessionBoundResponse.SetReleased(true);
            ReleaseAllLatches();
            if (PairingDatabase != null) PairingDatabase.Store();
            if (PairingServer != null) PairingServer.Stop();
            if (publishedService != null) publishedService.Stop();
            if (httpServer != null) httpServer.Stop();
        }

        /// <summary>Wakes logins waiting for a pairing and the now playing long-polls.</summary>
        public static void ReleaseAllLatches()
        {
            if (PairingDatabase != null) PairingDatabase.Pulse();
            SessionBoundResponse.IncrementCtrlIntRevision();
        }

        private void Listen()
        {
            HttpListener listener = httpServer;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                new Thread(() => DispatchRequest(context)) { IsBackground = true }.Start();
            }
        }

        // Sends the handler's reply: DMAP (or PNG) with 200, no reply with 204, an error reply with
        // 500 and any failure, a bad session among them, with 503.
        private void DispatchRequest(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                DACPResponse reply = null;
                byte[] body = null;
                try
                {
                    reply = Route(context.Request);
                    if (reply != null) body = reply.GetBytes();
                    response.StatusCode = reply is IErrorResponse ? 500 : body == null ? 204 : 200;
                }
                catch (Exception e)
                {
                    Trace("Error on " + context.Request.RawUrl + ": " + e.Message);
                    response.StatusCode = 503;
                }
                response.AddHeader("DAAP-Server", GetApplicationName() + " " + version);
                if (response.StatusCode != 200)
                {
                    response.ContentLength64 = 0;
                    return;
                }
                response.ContentType = reply.ContentType;
                string encoding = context.Request.Headers["Accept-Encoding"] ?? "";
                if (encoding.Contains("gzip") || encoding.Contains("deflate"))
                {
                    bool gzip = encoding.Contains("gzip");
                    response.AddHeader("Content-Encoding", gzip ? "gzip" : "deflate");
                    MemoryStream packed = new MemoryStream();
                    using (Stream zip = gzip ? (Stream)new GZipStream(packed, CompressionMode.Compress) : new DeflateStream(packed, CompressionMode.Compress))
                        zip.Write(body, 0, body.Length);
                    body = packed.ToArray();
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Trace("Reply failed: " + e.Message);
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private DACPResponse Route(HttpListenerRequest request)
        {
            string url = request.RawUrl.ToLowerInvariant();
            if (url.StartsWith("/login")) return PairingDatabase.Login(request);
            if (url.StartsWith("/server-info")) return new ServerInfoResponse(request, GetApplicationName());
            if (url == "/ctrl-int") return new CtrlIntResponse(request);
            if (url.StartsWith("/fp-setup")) return new ErrorResponse();
            PairingDatabase.CheckSession(request);
            if (url.StartsWith("/databases?")) return GetDatabaseInfo(request);
            if (url.StartsWith("/update")) return GetUpdate(request);
            if (url.StartsWith("/logout"))
            {
                Logout(request);
                PairingDatabase.Logout(request);
                return null;
            }
            if (url.StartsWith("/refreshcache"))
            {
                RefreshCache();
                return null;
            }
            if (url.StartsWith("/databases/")) return RouteDatabase(request, url);
            if (url.StartsWith("/ctrl-int/")) return RouteControl(request, url);
            return new ErrorResponse();
        }

        private DACPResponse RouteDatabase(HttpListenerRequest request, string url)
        {
            if (url.Contains("daap.baseplaylist")) return GetPlaylists(request);
            if (url.Contains("artwork")) return GetArtworkResponse(request);
            if (url.Contains("browse/artists")) return GetArtists(request);
            if (url.Contains("browse/genres")) return GetGenres(request);
            if (url.Contains("browse/composers")) return GetComposers(request);
            if (url.Contains("groups?") && url.Contains("type=music") && url.Contains("group-type=albums")) return GetAlbums(request);
            if (url.Contains("groups?") && url.Contains("type=music") && url.Contains("group-type=artists")) return GetArtists(request);
            if (url.Contains("items?") && url.Contains("query=")) return GetTracks(request);
            if (url.Contains("containers"))
            {
                if (url.Contains("action=add")) return PlaylistAddTrack(request);
                if (url.Contains("action=remove")) return PlaylistRemoveTrack(request);
                if (url.Contains("action=move")) return PlaylistMoveTrack(request);
                if (url.Contains("action=rename")) return Bumped(PlaylistRename(request));
                if (url.Contains("action=refresh")) return Bumped(PlaylistRefresh(request));
                return GetPlaylistTracks(request);
            }
            if (url.Contains("edit?action=add")) return Bumped(PlaylistAdd(request));
            if (url.Contains("edit?action=remove")) return Bumped(PlaylistRemove(request));
            return new ErrorResponse();
        }

        private static DACPResponse Bumped(DACPResponse response)
        {
            SessionBoundResponse.IncrementDatabaseRevision();
            return response;
        }

        private DACPResponse RouteControl(HttpListenerRequest request, string url)
        {
            if (url.Contains("playstatusupdate")) return GetCurrentPlayerStatus(request);
            if (url.Contains("nowplayingartwork")) return GetArtworkResponse(request);
            if (url.Contains("cue?command=clear"))
            {
                if (PairingDatabase.RespectClearCueCommand)
                {
                    ClearQueue = true;
                    ControlClearQueue(request);
                }
            }
            else if (url.Contains("cue?command=play")) QueueTracks(request, ClearQueue || request.QueryString["clear-first"] == "1", true);
            else if (url.Contains("cue?command=add")) QueueTracks(request, false, false);
            else if (url.Contains("playspec?")) SetPlaylist(request);
            else if (url.Contains("getproperty")) return GetProperty(request);
            else if (url.Contains("setproperty")) return SetProperty(request);
            else if (url.Contains("playpause")) ControlPlayPause(request);
            else if (url.Contains("/pause")) ControlPause(request);
            else if (url.Contains("/stop")) ControlStop(request);
            else if (url.Contains("nextitem")) ControlNextItem(request);
            else if (url.Contains("previtem")) ControlPreviousItem(request);
            else if (url.Contains("beginff")) ControlFastForward(request);
            else if (url.Contains("beginrew")) ControlRewind(request);
            else if (url.Contains("playresume")) ControlPlayResume(request);
            else if (url.Contains("items")) return GetNowPlaying(request);
            else if (url.Contains("getspeakers")) return GetSpeakers(request);
            else if (url.Contains("setspeakers")) SetSpeakers(request);
            else if (url.Contains("set-genius-seed")) ControlGeniusSeed(request);
            else return new ErrorResponse();
            return null;
        }

        internal static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine("DACP: " + message);
        }
    }
}
