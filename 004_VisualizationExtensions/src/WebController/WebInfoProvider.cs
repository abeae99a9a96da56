/*
 * Connects the browser remote's hub to the player through a request-and-reply exchange over a
 * window message: a command document is built, its XML is stored as CurrentRemoteCommand, the
 * player's window is told by SendMessage, and the reply comes back through
 * HandleRemoteNotification, which releases the waiting ExecuteCommand. Hub calls arrive as
 * IWebTask objects on one blocking queue drained by a single background thread, and the lock in
 * ExecuteCommand keeps one command in flight at a time; playback controls are marshalled to the
 * player's synchronization context. Unsolicited notifications update the static playback fields
 * and queue tasks that push updates to all clients. Page and album lists stay cached until
 * RefreshCollections, and lists go out in chunks.
 */
using LookupExtensions;
using Microsoft.Owin.Hosting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using VisualizationExtensions.RemoteControl;
using VisualizationExtensions.WebController.Models;
using VisualizationExtensions.WebController.Tasks;

namespace VisualizationExtensions.WebController
{
    /// <summary>
    /// Serves the web remote: runs the hub's tasks one after another on a thread of its own, asks
    /// the player for data with ValneVelCommand XML (as the phone remote's APTunesInterface does)
    /// and pushes the results and the player's notifications to the web clients. The state is
    /// static, so the object the host creates through COM and Instance are one provider.
    /// </summary>
    [ComVisible(true)]
    [Guid("E926063B-77F1-4BEA-A13B-5C2F2520A958")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WebInfoProvider : IWebInfoProvider
    {
        #region fields & constants

        /// <summary>
        /// Lists go to the browser in chunks of this many items; pageIndex n is the n-th chunk.
        /// </summary>
        private const int ChunkSize = 100;

        /// <summary>
        /// Feedback shown on the page when RequestsOnly refuses a command or when ExecuteCommand
        /// returns null.
        /// </summary>
        private const string RequestsOnlyText = "Only requests are possible.";
        private const string CommandFailedText = "The player could not do this.";

        /// <summary>
        /// Set by every constructor call, so Instance returns the most recently created object; the
        /// real state is static either way.
        /// </summary>
        private static WebInfoProvider instance;

        /// <summary>
        /// The player's window; zero until the web server starts, and then no command is sent.
        /// </summary>
        private static IntPtr wHandle = IntPtr.Zero;

        /// <summary>
        /// The player's thread (its dispatcher), for tasks that touch PlayerActionManager or
        /// PlayerInfo; null when the web server was started off such a thread.
        /// </summary>
        private static SynchronizationContext playerContext;

        private static IDisposable webServer;

        /// <summary>
        /// Unbounded queue: Add never blocks, and RunTasks blocks on it while it is empty.
        /// </summary>
        private static readonly BlockingCollection<IWebTask> tasks = new BlockingCollection<IWebTask>();
        /// <summary>
        /// Created once, on the first EnqueueTask, and never stopped; as a background thread it
        /// does not keep the process alive.
        /// </summary>
        private static Thread taskThread;

        /// <summary>
        /// Auto-reset: one Set releases one WaitOne in ExecuteCommand and then clears itself.
        /// </summary>
        private static readonly AutoResetEvent messageSignal = new AutoResetEvent(false);
        /// <summary>
        /// Held for the whole send-and-wait, so commands and their replies never interleave.
        /// </summary>
        private static readonly object lockObjectCommand = new object();
        private static string currentCommand;
        /// <summary>
        /// Written by HandleRemoteNotification just before the signal is set, and read by
        /// ExecuteCommand after its wait succeeds.
        /// </summary>
        private static string lastReceivedReply;
        private static bool requestsOnly;

        /// <summary>
        /// Keyed by collection type name; RefreshCollections replaces the cache instead of clearing
        /// it.
        /// </summary>
        private static ModelCache<string, PageModel> pageCache = new ModelCache<string, PageModel>();
        /// <summary>
        /// Keyed by collection type name, a newline and the page name; it holds the unfiltered
        /// album lists.
        /// </summary>
        private static ModelCache<string, AlbumModel> albumCache = new ModelCache<string, AlbumModel>();

        // The player's state, as its notifications tell it.
        private static TrackModel nowPlayingSong;
        /// <summary>
        /// -1 means no index is known; NextSong then gives null, and UpdateButtonState disables the
        /// previous button.
        /// </summary>
        private static int nowPlayingIndex = -1;
        private static bool isPlaying;
        private static bool isShuffleActive;
        /// <summary>
        /// 1 for repeat and 0 otherwise, as HandleRemoteNotification maps it.
        /// </summary>
        private static int repeatState;
        /// <summary>
        /// Seconds into the playing song; reset to 0 when a new song is announced.
        /// </summary>
        private static double position;
        /// <summary>
        /// The last state pushed to all clients, used by PlayPauseSong's change test; null until
        /// the first push.
        /// </summary>
        private static PlayerStateModel lastPlayState;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// wParam of WM_VISUALISATION_EVENT telling the player that CurrentRemoteCommand holds a
        /// command (0 announces an interaction event).
        /// </summary>
        private const int RemoteCommandMessage = 1;

        #endregion fields & constants

        /// <summary>
        /// The object the host creates through COM becomes Instance.
        /// </summary>
        public WebInfoProvider()
        {
            instance = this;
        }

        public static WebInfoProvider Instance
        {
            // With no instance yet, the constructor stores the new object, so later calls return
            // that same one.
            get { return instance ?? new WebInfoProvider(); }
        }

        #region web server

        /// <summary>
        /// Starts the web remote on http://+:port/ (the prefix the URL reservation tool reserves).
        /// Called on the player's thread with the player's window handle; playerThread runs the
        /// playback controls (by default the caller's context, if it has one).
        /// </summary>
        public void StartWebServer(IntPtr playerHandle, int port, SynchronizationContext playerThread = null)
        {
            // A running server is stopped first, so calling again with another port moves the
            // remote.
            StopWebServer();
            wHandle = playerHandle;
            // SynchronizationContext.Current is null on a thread without one; control tasks then
            // run on the task thread itself.
            playerContext = playerThread ?? SynchronizationContext.Current;
            try
            {
                // The disposable that WebApp.Start returns is kept, because disposing it is what
                // stops the server.
                webServer = WebApp.Start<Startup>($"http://+:{port}/");
                Log.Info($"Web remote started on port {port}");
            }
            catch (Exception e)
            {
                // The player runs on without its web remote (e.g. the port is taken).
                Log.Error($"Web remote could not start on port {port}: {e.Message}");
            }
        }

        public void StopWebServer()
        {
            if (webServer == null) return;
            // Only the listener stops; the task queue, its thread and the cached state stay as
            // they are.
            webServer.Dispose();
            webServer = null;
            Log.Info("Web remote stopped");
        }

        #endregion web server

        #region tasks

        /// <summary>
        /// Queues a task of the hub; tasks run in order on the provider's thread. While RequestsOnly
        /// is set, playback controls are dropped.
        /// </summary>
        public void EnqueueTask(IWebTask task)
        {
            // A refused control is dropped without client feedback, unlike the command methods
            // below, which show RequestsOnlyText.
            if (requestsOnly && task is ControlActionTask)
            {
                Log.Info("Web remote: control refused, only requests are possible");
                return;
            }
            // The lock makes sure only one thread is created when two callers race; the Add after
            // it needs no lock because BlockingCollection is thread-safe.
            lock (tasks)
            {
                if (taskThread == null)
                {
                    taskThread = new Thread(RunTasks) { IsBackground = true, Name = "WebInfoProvider" };
                    taskThread.Start();
                }
            }
            tasks.Add(task);
        }

        private static void RunTasks()
        {
            // Blocks while the queue is empty and yields tasks in the order they were added; the
            // loop does not end, because the collection is never marked complete.
            foreach (var task in tasks.GetConsumingEnumerable())
            {
                // Send waits until the control has run on the player's thread, so the next task
                // never overtakes it.
                try
                {
                    // Controls go through PlayerActionManager, which lives on the player's thread.
                    if (task is ControlActionTask && playerContext != null)
                        playerContext.Send(_ => task.ExecuteTask(), null);
                    else
                        task.ExecuteTask();
                }
                catch (Exception e)
                {
                    // A failing task is logged and dropped, so one bad request stops neither the
                    // thread nor later tasks.
                    Log.Error($"Web remote task {task.GetType().Name} failed: {e}");
                }
            }
        }

        #endregion tasks

        #region browse and search

        public void RequestPages(IValneVelHub client, string collectionTypeName, int pageIndex)
        {
            // Chunk picks the 100 items for pageIndex; for example, pageIndex 2 gives items 200 to
            // 299, and an index past the end gives an empty array.
            client.ShowPages(pageIndex, Chunk(GetPages(collectionTypeName), pageIndex));
        }

        public void RequestAlbums(IValneVelHub client, string collectionTypeName, string pageName, string filter, int pageIndex)
        {
            // The newline keeps, for example, type "A" with page "BC" apart from type "AB" with
            // page "C".
            var key = collectionTypeName + "\n" + pageName;
            var albums = albumCache.GetModelList(key);
            if (albums == null)
            {
                var cmd = Command(ValneVelCommandType.GetAlbumList);
                AddChild(cmd.DocumentElement, "AlbumInfoTypes", "ArtistDisplay,Title,NumberOfTracks,FrontCover");
                AddChild(cmd.DocumentElement, "CollectionType", collectionTypeName);
                AddChild(cmd.DocumentElement, "Page", pageName);
                // A null reply yields an empty array through Nodes.
                albums = ToAlbums(ExecuteCommand(cmd), "ValneVelReply/Album");
                // A header goes before each album whose title starts with another letter.
                for (int i = 0; i < albums.Length; i++)
                    albums[i].InsertHeader = i == 0 || FirstLetter(albums[i].AlbumTitle) != FirstLetter(albums[i - 1].AlbumTitle);
                // Headers are worked out once, on the full list, before caching; for example, the
                // titles "abba", "Arrival" and "Bad" give true, false, true, because FirstLetter
                // upper-cases the first letter.
                albumCache.AddModelList(key, albums);
            }
            // Filtering runs after caching, on title or artist and ignoring case, so the cache
            // always keeps the full list.
            if (!string.IsNullOrEmpty(filter))
                albums = albums.Where(a => Contains(a.AlbumTitle, filter) || Contains(a.ArtistName, filter)).ToArray();
            client.ShowAlbums(pageIndex, Chunk(albums, pageIndex));
        }

        public void RequestAlbumTrackList(IValneVelHub client, int albumId, string filter)
        {
            var cmd = Command(ValneVelCommandType.GetAlbumTrackList);
            AddChild(cmd.DocumentElement, "TrackInfoTypes", "Name,Title,ArtistDisplay,Length");
            // The album id goes in an attribute; in the reply, the Track nodes sit under Album,
            // where ToTrack finds the album id on their parent.
            AddChild(cmd.DocumentElement, "Album").SetAttribute("albumId", albumId.ToString());
            ShowTracks(client, Filter(ToTracks(ExecuteCommand(cmd), "ValneVelReply/Album/Track"), filter));
        }

        public void RequestPlaylistTrackList(IValneVelHub client, int playlistId, string filter)
        {
            // A null reply, whether from no player window, a timeout or an Error reply, becomes
            // the failure text instead of an empty list.
            var reply = GetPlaylist(playlistId);
            if (reply == null)
                client.ShowFeedback(CommandFailedText);
            else
                ShowTracks(client, Filter(ToTracks(reply, "ValneVelReply/Track"), filter));
        }

        /// <summary>
        /// The player's playlists for the page's playlist list, without the now-playing list and
        /// the guests' request lists.
        /// </summary>
        public PlaylistsViewModel GetPlaylistsView()
        {
            return new PlaylistsViewModel
            {
                Playlists = GetPlaylists().Where(p => p.PlaylistId != 0 && !p.IsRequestList).Select(p => new PlaylistModel
                {
                    Reference = p.PlaylistId.ToString(),
                    PlaylistName = p.PlaylistName,
                    TrackCount = p.TrackCount
                }).ToArray()
            };
        }

        public void ExecuteSearch(IValneVelHub client, string searchText, int count)
        {
            // Artists match by page name against the cached Artist page list and are capped at
            // count; albums and tracks each come from one QueryDatabase command with the same
            // limit.
            client.ShowSearchResults(new SearchModel
            {
                CategoryList = GetPages(CollectionType.Artist.ToString()).Where(p => Contains(p.PageName, searchText)).Take(count).ToArray(),
                AlbumList = ToAlbums(QueryDatabase(searchText, "Album", count), "ValneVelReply/Album"),
                TrackList = ToTracks(QueryDatabase(searchText, "Track", count), "ValneVelReply/Track")
            });
        }

        #endregion browse and search

        #region now playing and requests

        public void RequestCurrentStatus(IValneVelHub client)
        {
            // The now-playing list is fetched once and reused for the next song, the buttons and
            // the playlist, so all three agree; the position sent is the last one notified.
            var nowPlaying = GetNowPlayingList();
            client.SongInfo(nowPlayingSong);
            client.NextSongInfo(NextSong(nowPlaying));
            client.UpdatePlayState(PlayState());
            UpdateButtonState(client, nowPlaying);
            client.Position(position, TimeText(position));
            client.UpdatePlaylist(nowPlaying);
        }

        public void RequestRequestList(IValneVelHub client, string requestListId)
        {
            client.UpdateRequestList(GetRequestList(requestListId));
        }

        public void AddRequestTrack(IValneVelHub client, int albumId, int trackNumber, string requestListId)
        {
            // Requests skip RefuseWhenRequestsOnly, so they still work while RequestsOnly is set;
            // RequestListPlaylistId creates the list first if it is missing.
            var cmd = Command(ValneVelCommandType.AddToPlaylist);
            AddChild(cmd.DocumentElement, "Playlist").SetAttribute("playlistId", RequestListPlaylistId(requestListId).ToString());
            AddTrack(AddChild(cmd.DocumentElement, "TrackList"), albumId, trackNumber);
            ExecuteCommand(cmd);
            client.ShowFeedback("Song requested.");
            client.UpdateRequestList(GetRequestList(requestListId));
        }

        public void CancelRequestTrack(IValneVelHub client, int albumId, int trackNumber, string requestListId)
        {
            var playlistId = RequestListPlaylistId(requestListId);
            // Only the first track with this album id and number is removed, by its index in the
            // list as just read.
            var index = Array.FindIndex(GetPlaylistTracks(playlistId), t => t.AlbumId == albumId && t.Number == trackNumber);
            if (index >= 0)
            {
                var cmd = Command(ValneVelCommandType.RemoveFromPlaylist);
                AddChild(cmd.DocumentElement, "Playlist").SetAttribute("playlistId", playlistId.ToString());
                AddChild(cmd.DocumentElement, "Index", index.ToString());
                ExecuteCommand(cmd);
                client.ShowFeedback("Request cancelled.");
            }
            // The list is sent again even when nothing matched, so the page shows the player's
            // current list.
            client.UpdateRequestList(GetRequestList(requestListId));
        }

        public void PlayTrack(IValneVelHub client, int albumId, int trackNumber)
        {
            TrackCommand(client, ValneVelCommandType.Play, albumId, trackNumber, "Playing the song.");
        }

        public void PlayTrackNext(IValneVelHub client, int albumId, int trackNumber)
        {
            TrackCommand(client, ValneVelCommandType.PlayNext, albumId, trackNumber, "The song plays next.");
        }

        public void AddTrack(IValneVelHub client, int albumId, int trackNumber)
        {
            TrackCommand(client, ValneVelCommandType.AddToPlaylist, albumId, trackNumber, "Song added.");
        }

        public void PlayAlbum(IValneVelHub client, int albumId)
        {
            AlbumCommand(client, ValneVelCommandType.Play, albumId, "Playing the album.");
        }

        public void PlayAlbumNext(IValneVelHub client, int albumId)
        {
            AlbumCommand(client, ValneVelCommandType.PlayNext, albumId, "The album plays next.");
        }

        public void AddAlbum(IValneVelHub client, int albumId)
        {
            AlbumCommand(client, ValneVelCommandType.AddToPlaylist, albumId, "Album added.");
        }

        public void PlayPlaylist(IValneVelHub client, int playlistId)
        {
            if (RefuseWhenRequestsOnly(client)) return;
            var cmd = Command(ValneVelCommandType.PlayPlaylist);
            AddChild(cmd.DocumentElement, "Playlist").SetAttribute("playlistId", playlistId.ToString());
            ExecuteAndReport(client, cmd, "Playing the playlist.");
        }

        public void NowPlayingPlayTrack(IValneVelHub client, int playlistIndex)
        {
            IndexCommand(client, ValneVelCommandType.NowPlayingPlay, playlistIndex, "Playing the song.");
        }

        public void NowPlayingPlayTrackNext(IValneVelHub client, int playlistIndex)
        {
            IndexCommand(client, ValneVelCommandType.NowPlayingPlayNext, playlistIndex, "The song plays next.");
        }

        public void NowPlayingRemoveTrack(IValneVelHub client, int playlistIndex)
        {
            IndexCommand(client, ValneVelCommandType.RemoveFromPlaylist, playlistIndex, "Song removed.");
        }

        #endregion now playing and requests

        #region live updates

        /// <summary>
        /// Sends the play state to client, or, with no client, to all clients when it changed
        /// since the last time (always when forced).
        /// </summary>
        public void PlayPauseSong(IValneVelHub client, bool force)
        {
            var state = PlayState();
            if (client != null)
            {
                client.UpdatePlayState(state);
                return;
            }
            // Unchanged means that IsPlaying, RepeatState and IsShuffleActive all equal the last
            // pushed state; a state sent to a single client never updates lastPlayState.
            if (!force && lastPlayState != null && lastPlayState.IsPlaying == state.IsPlaying
                && lastPlayState.RepeatState == state.RepeatState && lastPlayState.IsShuffleActive == state.IsShuffleActive)
                return;
            lastPlayState = state;
            ValneVelHub.ValneVelHubClients.All.UpdatePlayState(state);
        }

        public void HandleSongInfoUpdated()
        {
            // Follows RequestCurrentStatus's order for all clients, without the play state and the
            // position.
            var all = ValneVelHub.ValneVelHubClients.All;
            var nowPlaying = GetNowPlayingList();
            all.SongInfo(nowPlayingSong);
            all.NextSongInfo(NextSong(nowPlaying));
            UpdateButtonState(all, nowPlaying);
            all.UpdatePlaylist(nowPlaying);
        }

        public void HandleSongPositionUpdated()
        {
            ValneVelHub.ValneVelHubClients.All.Position(position, TimeText(position));
        }

        #endregion live updates

        #region IWebInfoProvider (the host)

        /// <summary>
        /// The collections changed: lists are asked anew from the player.
        /// </summary>
        public void RefreshCollections()
        {
            // New empty caches replace the old ones, so a task already reading a list keeps its
            // own array.
            pageCache = new ModelCache<string, PageModel>();
            albumCache = new ModelCache<string, AlbumModel>();
        }

        /// <summary>
        /// The command the player reads when told through WM_VISUALISATION_EVENT, wParam 1.
        /// </summary>
        public string CurrentRemoteCommand
        {
            get { return currentCommand; }
        }

        public bool RequestsOnly
        {
            get { return requestsOnly; }
            set { requestsOnly = value; }
        }

        /// <summary>
        /// Takes the player's reply to the current command, or one of its unsolicited
        /// notifications ("Notification": PlayState, Shuffle, Repeat, Position, Playlist;
        /// "GetNowPlayingInfo": PlayListIndex and the Track playing).
        /// </summary>
        public void HandleRemoteNotification(string receivedXmlString)
        {
            if (string.IsNullOrEmpty(receivedXmlString)) return;
            // A substring test picks the kind of message before any parsing; anything not marked
            // Notification or GetNowPlayingInfo is taken as the awaited reply.
            if (receivedXmlString.Contains("id=\"Notification\""))
            {
                var doc = new XmlDocument();
                doc.LoadXml(receivedXmlString);
                var reply = doc.DocumentElement;
                var node = reply.SelectSingleNode("PlayState");
                if (node != null)
                    isPlaying = node.InnerText == "Playing";
                node = reply.SelectSingleNode("Shuffle");
                if (node != null)
                    isShuffleActive = node.InnerText == "Shuffle";
                node = reply.SelectSingleNode("Repeat");
                if (node != null)
                    repeatState = node.InnerText == "Repeat" ? 1 : 0;
                // The XPath union matches when any of the three is present, so one push covers a
                // notification that changes several; pushes are queued rather than sent here, so
                // this method never waits on ExecuteCommand, whose replies also arrive through it.
                if (reply.SelectSingleNode("PlayState|Shuffle|Repeat") != null)
                    EnqueueTask(new PlayPauseSongTask(null, false));
                node = reply.SelectSingleNode("Position");
                if (node != null)
                {
                    // A fixed culture parses "83.5" as 83.5 seconds whatever the local number
                    // settings are.
                    position = double.Parse(node.InnerText, CultureInfo.GetCultureInfo("en-US"));
                    EnqueueTask(new HandleSongPositionUpdatedTask());
                }
                if (reply.SelectSingleNode("Playlist") != null)
                    EnqueueTask(new HandleSongInfoUpdatedTask());
            }
            else if (receivedXmlString.Contains("id=\"GetNowPlayingInfo\""))
            {
                var doc = new XmlDocument();
                doc.LoadXml(receivedXmlString);
                var index = doc.SelectSingleNode("ValneVelReply/PlayListIndex");
                // A missing index gives -1, meaning nothing is known to be playing.
                nowPlayingIndex = index == null ? -1 : int.Parse(index.InnerText);
                var track = doc.SelectSingleNode("ValneVelReply/Track");
                nowPlayingSong = track == null ? null : ToTrack(track);
                // The cover address uses the reply's Album FrontCover, which is passed as null
                // when absent.
                if (nowPlayingSong != null)
                    nowPlayingSong.ThumbnailFile = IndexModule.CoverThumbnailAddress(nowPlayingSong.AlbumId.ToString(), doc.SelectSingleNode("ValneVelReply/Album/FrontCover")?.InnerText);
                // A new song starts at position 0 until the next Position notification.
                position = 0;
                EnqueueTask(new HandleSongInfoUpdatedTask());
            }
            else
            {
                // The reply to the current command.
                lastReceivedReply = receivedXmlString;
                // Set after the reply is stored, so the released waiter reads it; a reply with
                // nobody waiting leaves the event set until the next command resets it.
                messageSignal.Set();
            }
        }

        #endregion IWebInfoProvider (the host)

        #region helpers

        /// <summary>
        /// Sends a command to the player and waits up to a minute for its reply; null without a
        /// player window or reply, or when the player answers that it could not (id "Error").
        /// </summary>
        private static XmlDocument ExecuteCommand(XmlDocument command)
        {
            // Without the player's window nothing is sent, and callers get null, the same as a
            // failure.
            if (wHandle == IntPtr.Zero) return null;
            string resultString;
            lock (lockObjectCommand)
            {
                // Reset drops a signal left by a reply that arrived after an earlier wait timed
                // out, so it is not taken as the answer to this command.
                messageSignal.Reset();
                currentCommand = command.InnerXml;
                // SendMessage returns only after the player's window has handled the message; the
                // reply may arrive during that call or after it, and the wait covers both cases.
                SendMessage(wHandle, PlayerActionManager.WM_VISUALISATION_EVENT, RemoteCommandMessage, 0);
                resultString = messageSignal.WaitOne(TimeSpan.FromMinutes(1)) ? lastReceivedReply : null;
            }
            if (string.IsNullOrEmpty(resultString))
            {
                Log.Warning("Web remote: no reply to " + command.DocumentElement.GetAttribute("id"));
                return null;
            }
            var doc = new XmlDocument();
            doc.LoadXml(resultString);
            // Replies are matched by kind alone: an id of Error means failure, and any other
            // document counts as the answer.
            if (doc.DocumentElement.GetAttribute("id") == "Error")
            {
                Log.Warning("Web remote: the player could not do " + command.DocumentElement.GetAttribute("id"));
                return null;
            }
            return doc;
        }

        private static XmlDocument Command(ValneVelCommandType id)
        {
            var doc = new XmlDocument();
            // Interpolation calls ToString on the enum, so the id is the member's name.
            doc.LoadXml($"<ValneVelCommand id=\"{id}\" />");
            return doc;
        }

        private static XmlElement AddChild(XmlNode parent, string name, string text = null)
        {
            // Elements must come from the parent's owner document, or AppendChild refuses them.
            var child = parent.OwnerDocument.CreateElement(name);
            if (text != null)
                child.InnerText = text;
            parent.AppendChild(child);
            return child;
        }

        private static void AddTrack(XmlNode trackList, int albumId, int trackNumber)
        {
            var track = AddChild(trackList, "Track");
            track.SetAttribute("albumId", albumId.ToString());
            track.SetAttribute("number", trackNumber.ToString());
        }

        private static bool RefuseWhenRequestsOnly(IValneVelHub client)
        {
            if (requestsOnly)
                client.ShowFeedback(RequestsOnlyText);
            // Returns the flag so callers can stop; feedback is sent only when refusing.
            return requestsOnly;
        }

        /// <summary>
        /// Sends a command and tells the page its feedback, or that the player could not do it.
        /// </summary>
        private static void ExecuteAndReport(IValneVelHub client, XmlDocument command, string feedback)
        {
            // Any null from ExecuteCommand, whether a timeout, no window or an Error reply, shows
            // the same failure text.
            client.ShowFeedback(ExecuteCommand(command) == null ? CommandFailedText : feedback);
        }

        private static void TrackCommand(IValneVelHub client, ValneVelCommandType id, int albumId, int trackNumber, string feedback)
        {
            if (RefuseWhenRequestsOnly(client)) return;
            var cmd = Command(id);
            AddTrack(AddChild(cmd.DocumentElement, "TrackList"), albumId, trackNumber);
            ExecuteAndReport(client, cmd, feedback);
        }

        private static void AlbumCommand(IValneVelHub client, ValneVelCommandType id, int albumId, string feedback)
        {
            if (RefuseWhenRequestsOnly(client)) return;
            var cmd = Command(id);
            AddChild(cmd.DocumentElement, "Album").SetAttribute("albumId", albumId.ToString());
            ExecuteAndReport(client, cmd, feedback);
        }

        /// <summary>
        /// A command on the now-playing list (playlist 0) at playlistIndex.
        /// </summary>
        private static void IndexCommand(IValneVelHub client, ValneVelCommandType id, int playlistIndex, string feedback)
        {
            if (RefuseWhenRequestsOnly(client)) return;
            var cmd = Command(id);
            // The index counts from 0, as Array.FindIndex does when CancelRequestTrack builds its
            // RemoveFromPlaylist command.
            AddChild(cmd.DocumentElement, "Index", playlistIndex.ToString());
            ExecuteAndReport(client, cmd, feedback);
        }

        private static XmlDocument QueryDatabase(string text, string resultType, int maxItems)
        {
            var cmd = Command(ValneVelCommandType.QueryDatabase);
            var filter = AddChild(cmd.DocumentElement, "Filter", text);
            // Contains across all fields, with resultType choosing Album or Track results; the
            // info types asked for match what ToAlbums and ToTracks read.
            filter.SetAttribute("filterComparision", "Contains");
            filter.SetAttribute("filterType", "All");
            filter.SetAttribute("resultType", resultType);
            AddChild(cmd.DocumentElement, "MaxItems", maxItems.ToString());
            if (resultType == "Album")
                AddChild(cmd.DocumentElement, "AlbumInfoTypes", "ArtistDisplay,Title,NumberOfTracks,FrontCover");
            else
                AddChild(cmd.DocumentElement, "TrackInfoTypes", "Name,Title,ArtistDisplay,Length");
            return ExecuteCommand(cmd);
        }

        private static PageModel[] GetPages(string collectionTypeName)
        {
            var pages = pageCache.GetModelList(collectionTypeName);
            if (pages == null)
            {
                var cmd = Command(ValneVelCommandType.GetPageList);
                AddChild(cmd.DocumentElement, "CollectionType", collectionTypeName);
                pages = Nodes(ExecuteCommand(cmd), "ValneVelReply/Page").Select(node =>
                {
                    // Example: albumCount 12 with no trackCount gives "12 albums, 0 tracks";
                    // without albumCount the info text is empty.
                    var albumCount = node.Attributes["albumCount"];
                    var trackCount = node.Attributes["trackCount"];
                    // The MusicCollection is built only to produce the page's reference URL.
                    var collection = new MusicCollection { ItemType = ItemType.Album, CollectionTypeName = collectionTypeName, PageName = node.InnerText };
                    return new PageModel
                    {
                        Reference = collection.GetCollectionUrl(),
                        CollectionTypeName = collectionTypeName,
                        PageName = node.InnerText,
                        InfoText = albumCount == null ? string.Empty : $"{albumCount.Value} albums, {trackCount?.Value ?? "0"} tracks"
                    };
                }).ToArray();
                pageCache.AddModelList(collectionTypeName, pages);
            }
            return pages;
        }

        private static Playlist[] GetPlaylists()
        {
            // playlistId must be present and numeric for int.Parse, while a missing trackCount
            // counts as 0.
            return Nodes(ExecuteCommand(Command(ValneVelCommandType.GetPlaylistNameList)), "ValneVelReply/Playlist")
                .Select(node => new Playlist(int.Parse(node.Attributes["playlistId"].Value), node.InnerText,
                    int.Parse(node.Attributes["trackCount"]?.Value ?? "0")))
                .ToArray();
        }

        /// <summary>
        /// The player's playlist "#requestlist#" + requestListId, added when it is missing.
        /// </summary>
        private static int RequestListPlaylistId(string requestListId)
        {
            var requestList = GetPlaylists().FirstOrDefault(p => p.IsRequestList && p.RequestListId == requestListId);
            if (requestList != null)
                return requestList.PlaylistId;
            var cmd = Command(ValneVelCommandType.AddPlaylist);
            AddChild(cmd.DocumentElement, "Playlist", Playlist.CreateRequestListName(requestListId));
            // The AddPlaylist reply carries the new playlist's id in its Playlist element.
            return int.Parse(((XmlElement)ExecuteCommand(cmd).SelectSingleNode("ValneVelReply/Playlist")).GetAttribute("playlistId"));
        }

        private static PlaylistModel GetRequestList(string requestListId)
        {
            var playlistId = RequestListPlaylistId(requestListId);
            // Each call costs up to three commands: the playlist list, possibly AddPlaylist, and
            // then GetPlaylist.
            var tracks = GetPlaylistTracks(playlistId);
            return new PlaylistModel
            {
                Reference = playlistId.ToString(),
                PlaylistName = Playlist.CreateRequestListName(requestListId),
                IsRequestList = true,
                RequestListId = requestListId,
                TrackCount = tracks.Length,
                TrackList = tracks
            };
        }

        private static TrackModel[] GetPlaylistTracks(int playlistId)
        {
            return ToTracks(GetPlaylist(playlistId), "ValneVelReply/Track");
        }

        private static XmlDocument GetPlaylist(int playlistId)
        {
            var cmd = Command(ValneVelCommandType.GetPlaylist);
            AddChild(cmd.DocumentElement, "Playlist").SetAttribute("playlistId", playlistId.ToString());
            AddChild(cmd.DocumentElement, "TrackInfoTypes", "Name,Title,ArtistDisplay,Length");
            return ExecuteCommand(cmd);
        }

        /// <summary>
        /// The now-playing list (playlist 0), its playing track marked.
        /// </summary>
        private static PlaylistModel GetNowPlayingList()
        {
            var tracks = GetPlaylistTracks(0);
            // Tracks are marked only when the index lies inside the list; otherwise IsPlaying
            // keeps what ToTrack set from nowPlayingSong's album and number.
            if (nowPlayingIndex >= 0 && nowPlayingIndex < tracks.Length)
                for (int i = 0; i < tracks.Length; i++)
                    tracks[i].IsPlaying = i == nowPlayingIndex;
            return new PlaylistModel { Reference = "0", PlaylistName = "Now Playing", IsNowPlayingPlaylist = true, TrackCount = tracks.Length, TrackList = tracks };
        }

        private static TrackModel NextSong(PlaylistModel nowPlaying)
        {
            var next = nowPlayingIndex + 1;
            // Example: index 2 in a list of 5 gives the track at 3; index -1 gives next 0, which
            // is rejected, and the last index gives null.
            return next > 0 && next < nowPlaying.TrackList.Length ? nowPlaying.TrackList[next] : null;
        }

        private static void UpdateButtonState(IValneVelHub client, PlaylistModel nowPlaying)
        {
            // Previous, next and play enabled: in a list of 5, index 0 gives false, true, true and
            // index 4 gives true, false, true; an empty list gives all false.
            client.UpdateButtonState(nowPlayingIndex > 0, nowPlayingIndex + 1 < nowPlaying.TrackList.Length, nowPlaying.TrackList.Length > 0);
        }

        private static PlayerStateModel PlayState()
        {
            return new PlayerStateModel { IsPlaying = isPlaying, RepeatState = repeatState, IsShuffleActive = isShuffleActive };
        }

        private static void ShowTracks(IValneVelHub client, TrackModel[] tracks)
        {
            // A long list goes in two parts, so the first tracks show at once.
            if (tracks.Length <= ChunkSize)
            {
                client.ShowTracks(0, tracks, ListResultType.Full);
                return;
            }
            // Example: 250 tracks go as 100 marked Partial at index 0, then 150 marked Remainder
            // at index 1, while exactly 100 go as one Full list.
            client.ShowTracks(0, tracks.Take(ChunkSize).ToArray(), ListResultType.Partial);
            client.ShowTracks(1, tracks.Skip(ChunkSize).ToArray(), ListResultType.Remainder);
        }

        private static IEnumerable<XmlNode> Nodes(XmlDocument reply, string xpath)
        {
            // A null reply becomes an empty sequence, so every converter yields an empty array
            // instead of throwing.
            return reply == null ? Enumerable.Empty<XmlNode>() : reply.SelectNodes(xpath).Cast<XmlNode>();
        }

        private static AlbumModel[] ToAlbums(XmlDocument reply, string xpath)
        {
            // albumId must be present; Title and the other children are optional and become null
            // when absent.
            return Nodes(reply, xpath).Select(node => new AlbumModel
            {
                Reference = node.Attributes["albumId"].Value,
                AlbumTitle = node.SelectSingleNode("Title")?.InnerText,
                ArtistName = node.SelectSingleNode("ArtistDisplay")?.InnerText,
                AlbumType = node.SelectSingleNode("MediaType")?.InnerText,
                ThumbnailFile = IndexModule.CoverThumbnailAddress(node.Attributes["albumId"].Value, node.SelectSingleNode("FrontCover")?.InnerText)
            }).ToArray();
        }

        private static TrackModel[] ToTracks(XmlDocument reply, string xpath)
        {
            return Nodes(reply, xpath).Select(ToTrack).ToArray();
        }

        /// <summary>
        /// A Track node; its album id is on the node or on its Album parent.
        /// </summary>
        private static TrackModel ToTrack(XmlNode node)
        {
            // The node's own albumId wins; album track lists nest Track under Album, so the
            // parent's id is used there.
            var albumId = int.Parse((node.Attributes["albumId"] ?? node.ParentNode.Attributes["albumId"]).Value);
            var number = int.Parse(node.Attributes["number"].Value);
            // Length is in milliseconds: 215000 becomes 215 seconds, shown as "3:35".
            var length = node.SelectSingleNode("Length");
            // A track is marked playing wherever it appears when it matches the now-playing song's
            // album and number.
            return new TrackModel
            {
                Reference = $"{albumId}/{number}",
                AlbumId = albumId,
                Number = number,
                Name = node.SelectSingleNode("Name")?.InnerText,
                ArtistName = node.SelectSingleNode("ArtistDisplay")?.InnerText,
                AlbumTitle = node.SelectSingleNode("Title")?.InnerText,
                SongDuration = length == null ? string.Empty : TimeText(double.Parse(length.InnerText, CultureInfo.InvariantCulture) / 1000),
                IsPlaying = nowPlayingSong != null && nowPlayingSong.AlbumId == albumId && nowPlayingSong.Number == number
            };
        }

        private static TrackModel[] Filter(TrackModel[] tracks, string filter)
        {
            // A null or empty filter returns the same array, not a copy.
            return string.IsNullOrEmpty(filter) ? tracks : tracks.Where(t => Contains(t.Name, filter) || Contains(t.ArtistName, filter)).ToArray();
        }

        private static T[] Chunk<T>(T[] list, int pageIndex)
        {
            return list.Skip(pageIndex * ChunkSize).Take(ChunkSize).ToArray();
        }

        private static bool Contains(string text, string part)
        {
            // Null text never matches, and an empty part matches any non-null text.
            return text != null && text.IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static char FirstLetter(string text)
        {
            // Invariant upper-casing groups "a" with "A"; null or empty text gives a space.
            return string.IsNullOrEmpty(text) ? ' ' : char.ToUpperInvariant(text[0]);
        }

        /// <summary>
        /// Seconds as "m:ss".
        /// </summary>
        private static string TimeText(double seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            // Minutes are total minutes and do not wrap at an hour, so 3725 seconds gives "62:05";
            // negative input shows as "0:00".
            return $"{(int)time.TotalMinutes}:{time.Seconds:00}";
        }

        #endregion helpers
    }
}
