/*
 * Runs a DACP server that lets paired remote-control clients browse and control media in a host
 * application. Most request handlers build an XML ValneVelCommand, send it through
 * apTunesInterface.ExecuteCommand and turn the XML reply into a DACP response object. Playback
 * state is held in fields: GetPlayState refreshes them on demand, and HandleNotification updates
 * them when the host pushes changes. Init must run first, because it sets up logging, stores the
 * interface and calls Start. GetDatabaseInfo registers each client address, so that GetPlaylists
 * can later record that client's own request playlist. BuildTracksXML and BuildAlbumsXML return
 * sorted lists keyed by the client's sort order, and a limitedUse flag caps how many items most
 * listings return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using log4net.Config;
using Melloware.DACP;
using ZeroconfService;
using RemoteExtensions;

namespace RemoteExtensions
{
    /// <summary>
    /// ValneVel DAAP COMPLIANT server that allows iTunes 8+ to connect to ValneVel via wifi
    /// or other networks and remote control ValneVel.
    /// </summary>
    internal class APTunesServer : DACPServer
    {
        #region Variables
        ///
        /// Constants
        ///
        public static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returned by GetApplicationName, so it becomes the database name in GetDatabaseInfo and
        /// both the folder and the file name of the log path in ViewLogFile.
        /// </summary>
        public const string APPLICATION_NAME = "ValneVel";
        /// <summary>
        /// The only database this server exposes; the same value goes into the database reply's
        /// Miid and Mper and into CurrentDatabase of every property and status reply.
        /// </summary>
        private const int DATABASE_ID = 10;
        /// <summary>
        /// Id of the synthetic library entry that GetPlaylists always lists before the host's
        /// playlists.
        /// </summary>
        private const int CURRENT_PLAYLIST_ID = 99999999;
        /// <summary>
        /// Id shown to clients for host playlist 0. Whenever a command targets this id, the
        /// Playlist element is left out, so the host acts on its own current list.
        /// </summary>
        private const int NOWPLAYING_PLAYLIST_ID = 99999997;
        public const string PROPERTY_ALBUMARTISTNAME = "daap.songalbumartist";
        public const string PROPERTY_CONTAINER_ITEM_ID = "dmap.containeritemid";
        /// <summary>
        /// Joined with "." and the client's IP address to name that client's private request
        /// playlist; GetPlaylists hides every playlist with this prefix except the caller's own.
        /// </summary>
        public const string PERSONALREQUEST_PLAYLIST_INTERNALNAME = "#requestlist#";
        public const string PERSONALREQUEST_PLAYLIST_NAME = "My Requests";
        public const string NOWPLAYING_PLAYLIST_NAME = "Now Playing";

        /// <summary>
        /// Compared with StartsWith against the media-kind query parameter. The rentals value
        /// begins with the same two digits as the music-video value, so BuildTracksXML must test
        /// rentals first or rentals would be taken as music videos.
        /// </summary>
        protected const string ITUNES_MEDIAKIND_MUSICVIDEO = "32";
        protected const string ITUNES_MEDIAKIND_RENTALS = "32832";
        protected const string ITUNES_MEDIAKIND_TVSHOWS = "64";
        protected const string ITUNES_MEDIAKIND_ITUNESU = "2097152";

        /// <summary>
        /// Set in Init before Start is called, because Start writes its Status and the base start
        /// can call OnClientListChanged, which also uses it.
        /// </summary>
        private APTunesInterface apTunesInterface;
        /// <summary>
        /// Static, so all instances share it; Init starts it, and GetDatabaseInfo calls
        /// RefreshCache once more than an hour has elapsed.
        /// </summary>
        private static readonly Stopwatch stopWatch = new Stopwatch();
        private bool isStarted = false;
        /// <summary>
        /// Stays true unless Init receives a qualifying code. While true, playlists are capped at
        /// 5, composers at 5, and artists, genres, collection albums, query tracks and album
        /// queries at 10.
        /// </summary>
        private bool limitedUse = true;
        private int currentVolume = 100;
        /// <summary>
        /// Holds 2, 3 or 4 and is sent to clients as the Caps byte; GetPlayState and
        /// HandleNotification map any play-state text other than "Stopped" or "Playing" to 3.
        /// </summary>
        private int currentPlayState = 2; //kDacp_PlayStatusCode_Stopped
        /// <summary>
        /// Position and length are kept in milliseconds, converted from the host's seconds by
        /// multiplying by 1000.
        /// </summary>
        private int currentPosition = 0;
        private int currentLength = 0;
        private bool currentShuffle = false;
        private bool currentRepeat = false;
        private bool currentSlideShowActive = false;
        private bool currentFullscreenVideo = false;
        /// <summary>
        /// Filled only from a GetNowPlayingInfo reply in HandleNotification; the property and
        /// status replies and the now-playing artwork read these values.
        /// </summary>
        private string nowPlayingName = String.Empty;
        private string nowPlayingArtist = String.Empty;
        private string nowPlayingAlbumTitle = String.Empty;
        private string nowPlayingGenre = String.Empty;
        private string nowPlayingFrontCover = String.Empty;
        private int nowPlayingPlayListIndex = 0;
        private int nowPlayingAlbumId = 0;
        private int nowPlayingTrackNumber = 0;
        /// <summary>
        /// Result caches for BuildTracksXML. The two strings hold the request key that produced
        /// each list, and an empty string forces the next request to go to the host.
        /// </summary>
        private SortedList<string, XmlNode> lastRequestedAlbumsTracks = new SortedList<string, XmlNode>();
        private SortedList<string, XmlNode> lastRequestedQueryTracks = new SortedList<string, XmlNode>();
        private string lastRequestedAlbumsTracksString;
        private string lastRequestedQueryTracksString;
        /// <summary>
        /// Host collection or album-type names that stand in for client categories; null or empty
        /// turns off the substitution for that category.
        /// </summary>
        private string composerReplacer = "Custom Collections";
        private string musicVideoReplacer = "Video Clip";
        private string moviesReplacer = "Live Video";
        private string rentalsReplacer = "Single";
        private string audioBooksReplacer = "Bootleg";
        private string iTunesUReplacer = "Bootleg";
        private string podCastsReplacer = "Radio";
        /// <summary>
        /// When true, queue and edit requests from clients are directed into the client's request
        /// playlist or refused, and clearing the now-playing list is refused.
        /// </summary>
        private bool onlyAdditionsToRequestList = false;
        private bool hidePlaylists = false;
        private bool disablePlaylistDelete = false;
        /// <summary>
        /// Everyone lets every client control playback; One admits only the address in
        /// playControlDevice; any other value makes HasPlayControlPermissions deny every client.
        /// </summary>
        private Permission playControlPermission = Permission.Everyone;
        /// <summary>
        /// Not a parseable address, so in One mode every client is denied until
        /// SetPlayControlPermissions stores a real address.
        /// </summary>
        private string playControlDevice = "<nobody>";
        /// <summary>
        /// Maps each client's IP string to the host id of its request playlist. The value is -1
        /// from first contact in GetDatabaseInfo until GetPlaylists finds the playlist.
        /// </summary>
        private SortedList<string, int> connectedDevices = new SortedList<string, int>();

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
            string section, string key, string def,
            StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Returns -1 both for unknown devices and for registered devices whose playlist is not yet
        /// resolved; every caller treats -1 as "no request list" and stops.
        /// </summary>
        private int getRequestListPlaylistId(string device)
        {
            if (connectedDevices.ContainsKey(device))
                return connectedDevices[device];
            else
                return -1;
        }
        /// <summary>
        /// Only updates an existing entry, so a device that never went through GetDatabaseInfo
        /// keeps no playlist id even after GetPlaylists.
        /// </summary>
        private void setRequestListPlaylistId(string device, int playlistId)
        {
            if (connectedDevices.ContainsKey(device))
                connectedDevices[device] = playlistId;
        }

        /// <summary>
        /// Collection type that GetComposers lists and that GetAlbums uses for composer pages. Like
        /// every replacer setter, it bumps the database revision only while the server runs and
        /// only when the value really changes; before Start it just stores.
        /// </summary>
        public string ComposerReplacer
        {
            get { return composerReplacer; }
            set 
            {
                if (isStarted && composerReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                composerReplacer = value; 
            }
        }
        /// <summary>
        /// Album type that BuildTracksXML filters on when the media-kind parameter starts with the
        /// music-video constant and the rentals test has not already matched.
        /// </summary>
        public string MusicVideoReplacer
        {
            get { return musicVideoReplacer; }
            set
            {
                if (isStarted && musicVideoReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                musicVideoReplacer = value;
            }
        }
        /// <summary>
        /// Album type that BuildTracksXML filters on when the media-kind parameter starts with "2"
        /// and neither earlier media test matched.
        /// </summary>
        public string MoviesReplacer
        {
            get { return moviesReplacer; }
            set 
            {
                if (isStarted && moviesReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                moviesReplacer = value; 
            }
        }
        /// <summary>
        /// Album type that BuildTracksXML filters on when the media-kind parameter starts with the
        /// rentals constant; this test runs first.
        /// </summary>
        public string RentalsReplacer
        {
            get { return rentalsReplacer; }
            set
            {
                if (isStarted && rentalsReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                rentalsReplacer = value;
            }
        }
        /// <summary>
        /// Page name that GetAlbums requests under the "Album Type" collection when the media-kind
        /// parameter starts with "8".
        /// </summary>
        public string AudioBooksReplacer
        {
            get { return audioBooksReplacer; }
            set
            {
                if (isStarted && audioBooksReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                audioBooksReplacer = value;
            }
        }
        /// <summary>
        /// Page name that GetAlbums requests under the "Album Type" collection when the media-kind
        /// parameter starts with the matching media-kind constant, which is tested after "8".
        /// </summary>
        public string ITunesUReplacer
        {
            get { return iTunesUReplacer; }
            set
            {
                if (isStarted && iTunesUReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                iTunesUReplacer = value;
            }
        }
        /// <summary>
        /// Page name that GetAlbums requests under the "Album Type" collection when the media-kind
        /// parameter starts with "4".
        /// </summary>
        public string PodCastsReplacer
        {
            get { return podCastsReplacer; }
            set
            {
                if (isStarted && podCastsReplacer != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                podCastsReplacer = value;
            }
        }

        /// <summary>
        /// Read by ControlClearQueue, QueueTracks, QueueOneTrack and the playlist edit handlers; a
        /// change while running bumps the revision so clients fetch again.
        /// </summary>
        public bool SettingOnlyAdditionsToRequestList
        {
            get { return onlyAdditionsToRequestList; }
            set 
            {
                if (isStarted && onlyAdditionsToRequestList != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                onlyAdditionsToRequestList = value;
            }
        }

        /// <summary>
        /// GetPlaylists uses it to pick a smaller edit flag set for host playlists; the revision
        /// bump makes clients reload the playlist list.
        /// </summary>
        public bool DisablePlaylistDelete
        {
            get { return disablePlaylistDelete; }
            set 
            {
                if (isStarted && disablePlaylistDelete != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                disablePlaylistDelete = value;
            }
        }

        /// <summary>
        /// When true, GetPlaylists drops every host playlist except the now-playing list and the
        /// caller's request list.
        /// </summary>
        public bool HidePlaylists
        {
            get { return hidePlaylists; }
            set 
            {
                if (isStarted && hidePlaylists != value)
                {
                    SessionBoundResponse.IncrementDatabaseRevision();
                }
                hidePlaylists = value; 
            }
        }

        /// <summary>
        /// The device address is stored even when the permission is not One. While running, the
        /// revision is bumped on every call, even if nothing changed.
        /// </summary>
        public void SetPlayControlPermissions(Permission permission, string device)
        {
            if (Permission.One == permission)
                LOG.InfoFormat("Set Permission {0} to {1}", permission, device);
            else
                LOG.InfoFormat("Set Permission {0}", permission);

            playControlPermission = permission;
            playControlDevice = device;

            if (isStarted)
            {
                SessionBoundResponse.IncrementDatabaseRevision();
            }
        }

        /// <summary>
        /// Checked per request against the caller's remote address; handlers that fail this check
        /// return early without telling the client why.
        /// </summary>
        private bool HasPlayControlPermissions(HttpListenerRequest request)
        {
            if (playControlPermission == Permission.Everyone)
                return true;

            if (playControlPermission == Permission.One)
            {
                IPAddress address;
                // The parse result is ignored. If parsing fails, address stays null, Equals
                // returns false and the request is denied.
                IPAddress.TryParse(playControlDevice, out address);
                if (request.RemoteEndPoint.Address.Equals(address))
                    return true;
            }

            return false;
        }

        public bool IsStarted
        {
            get { return isStarted; }
        }
        #endregion Variables

        #region Constructor
        /**
	    * Constructor
	    */
        public APTunesServer()
            : base()
        {

        }
        #endregion Constructor

        #region Implemented Methods
        /// <summary>
        /// Only a successful base start sets isStarted, and that flag gates the revision bumps in
        /// the setters. Failures are logged and shown through Status rather than thrown, so Init
        /// still goes on to RefreshCache.
        /// </summary>
        protected override void Start()
        {
            string myDocs = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            Assembly assembly = Assembly.GetAssembly(typeof(APTunesServer));
            AssemblyName assemblyName = assembly.GetName();
            Version version = assemblyName.Version;
            LOG.InfoFormat("Initializing APTunesServer {0} ...", version);

            try
            {
                base.Start();
                isStarted = true;
                apTunesInterface.Status = "Active";
            }
            catch (DACPBonjourException)
            {
                LOG.Error("Failed to start DACP server: Bonjour is not detected, it should be installed first");
                apTunesInterface.Status = "Error: Bonjour is not detected";
            }
            catch (Exception e)
            {
                LOG.ErrorFormat("Failed to start DACP server: {0}", e.Message);

                // An exact match on the message text; any other wording falls through to the
                // generic failure status.
                if (e.Message == "Access is denied")
                    apTunesInterface.Status = "Error: Listening port already occupied.";
                else
                    apTunesInterface.Status = "Error: Failed to start DACP server.";
            }
        }

        /// <summary>
        /// Clears isStarted after the base stops, so later setter changes no longer touch the
        /// database revision.
        /// </summary>
        protected override void Stop()
        {
            LOG.Info("Shutting Down APTunesServer...");
            base.Stop();
            isStarted = false;
            apTunesInterface.Status = "Inactive";
        }

        public override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        ///
        /// New methods
        /// 
        public void Init(APTunesInterface apTunesInterface, string logFile, string code)
        {
            // Logging setup comes first so later steps can log. Any configuration error is logged
            // and Init continues with whatever logging state results.
            try
            {
                if (logFile != String.Empty)
                {
                    // Inline log4net configuration with a rolling file appender; its file value is
                    // left empty and filled from logFile below.
                    string loggerConfig =
                        @"<?xml version='1.0' encoding='utf-8' ?>
                                                    <log4net>
                                                      <appender name='TunesRemoteLogger' type='log4net.Appender.RollingFileAppender'>
                                                        <file value='' />
                                                        <appendToFile value='true' />
                                                        <rollingStyle value='Composite' />
                                                        <maxSizeRollBackups value='14' />
                                                        <maximumFileSize value='10MB' />
                                                        <datePattern value='yyyyMMdd' />
                                                        <layout type='log4net.Layout.PatternLayout'>
                                                          <conversionPattern value='%date{dd MMM yyyy HH:mm:ss,fff}  [%-5level] - (%-2thread) - %message%newline' />
                                                        </layout>
                                                      </appender>

                                                      <root>
                                                        <level value='DEBUG' />
                                                        <appender-ref ref='TunesRemoteLogger' />
                                                      </root>

                                                    </log4net>";
                    // Parses the template and writes logFile into the value attribute of the first
                    // file element before handing the root element to XmlConfigurator.
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(loggerConfig);
                    XmlNodeList nodes = doc.GetElementsByTagName("file");
                    if (nodes.Count > 0)
                    {
                        nodes[0].Attributes["value"].InnerText = logFile;
                    }
                    XmlConfigurator.Configure(doc.DocumentElement);
                }
                else
                {
                    // With no log file given, log4net's basic configuration is used instead of the
                    // rolling file.
                    BasicConfigurator.Configure();
                }
            }
            catch (Exception e)
            {
                LOG.Error("APTunesServer Server Error: " + e.Message, e);
            }
            LOG.Info("*** Called From ValneVel ***");

            // code must not be null, since Length is read outside any try. Only a code exactly
            // four characters long with 'B' or 'G' in second place clears limitedUse.
            if ((code.Length == 4) && ((code[1] == 'B') || (code[1] == 'G')))
            {
                limitedUse = false;
            }
            // Must be assigned before Start, which writes apTunesInterface.Status and may reach
            // OnClientListChanged.
            this.apTunesInterface = apTunesInterface;

            try
            {
                // The stopwatch is started before Start so GetDatabaseInfo's hourly check counts
                // from initialisation; an exception here is logged and Init still completes.
                stopWatch.Start();
                Start();  //WATCH OUT Calls OnClientListChanged()
                RefreshCache();
            }
            catch (Exception e)
            {
                LOG.Error("APTunesServer Server Error: " + e.Message, e);
            }

            LOG.Info("*** Init method complete ***");
        }

        public void Shutdown()
        {
            LOG.Info("*** ValneVel Shutting Down ***");
            // Goes through the overridden Stop, so isStarted is cleared and the status becomes
            // "Inactive".
            Stop();
        }

        public void ViewLogFile()
        {
            LOG.Debug("View Log File Clicked");
            // Builds the path as application data folder, then an application-name folder, then
            // "<name>.log"; it does not use the logFile passed to Init.
            string myDocs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            myDocs = Path.Combine(myDocs, GetApplicationName());
            myDocs = myDocs + @"\" + GetApplicationName() + ".log";
            LOG.DebugFormat("Notepad: {0}", myDocs);
            // Process.Start on a file path opens it with the shell's associated program.
            Process.Start(myDocs);
        }

        public override void RefreshCache()
        {
            // Only logs here; Init calls it after Start, and GetDatabaseInfo calls it hourly.
            LOG.Info("START Refreshing Cache...");
        }

        public void StartPairing(string serviceName)
        {
            // Falls back to this key when no name is given and the pairing server lists no
            // services.
            string serviceKey = "DefaultNode";
            try
            {
                if ((serviceName == null) || (serviceName == String.Empty))
                {
                    // With no name given, takes the key of the first listed service and stops at
                    // once.
                    foreach (KeyValuePair<String, NetService> pair in DACPServer.PairingServer.Services)
                    {
                        serviceKey = pair.Key;
                        break;
                    }
                }
                else
                {
                    serviceKey = serviceName;
                }

                NetService service = DACPServer.PairingServer.Services[serviceKey];
                if (service != null)
                {
                    // Modal dialog; only an OK result sends the entered passcode to the pairing
                    // server, and any exception along the way is logged, not thrown.
                    DACPPairingForm pairingDialog = new DACPPairingForm();
                    DialogResult result = pairingDialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        string passCode = pairingDialog.GetPassCode();
                        LOG.DebugFormat("PassCode = {0}", passCode);
                        DACPServer.PairingServer.PairService(service, passCode);
                    }
                }
                else
                {
                    LOG.DebugFormat("Service Not Found: {0}", serviceKey);
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error On Pairing", e);
            }
            LOG.Debug("Exiting Pairing");
        }

        #region Routines to maintain iTunes states
        public void HandleNotification(XmlDocument rplDoc)
        {
            // rplDoc must have a ValneVelReply root, otherwise reading its attributes throws, and
            // nothing here catches that. Replies without an id attribute are ignored.
            XmlNode replyNode =
                rplDoc.SelectSingleNode("ValneVelReply");
            XmlNode idAttrib = replyNode.Attributes["id"];
            if (idAttrib != null)
            {
                if (idAttrib.Value == "Notification")
                {
                    XmlNode reply =
                        rplDoc.SelectSingleNode("ValneVelReply");
                    // A Notification can carry several changes at once; each child element is
                    // handled in document order, and unknown names are skipped.
                    foreach (XmlNode node in reply.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "PlayState":
                                // "Stopped" maps to 2, "Playing" to 4, and any other text to 3.
                                if (node.InnerText == "Stopped")
                                {
                                    currentPlayState = 2; //kDacp_PlayStatusCode_Stopped
                                }
                                else
                                {
                                    if (node.InnerText == "Playing")
                                        currentPlayState = 4; //kDacp_PlayStatusCode_Playing
                                    else
                                        currentPlayState = 3; //kDacp_PlayStatusCode_Paused
                                }
                                LOG.Info("ValneVel PLAYSTATE CHANGED");
                                // Called after the state change is stored, so whatever the base
                                // releases sees the new value.
                                ReleaseAllLatches();
                                break;
                            case "Playlist":
                                LOG.Info("ValneVel Playlist CHANGED");
                                // A host playlist change bumps the database revision instead of
                                // storing anything.
                                SessionBoundResponse.IncrementDatabaseRevision();
                                break;
                            case "Volume":
                                // Volume is not stored here; GetPlayState reads it fresh on the
                                // next property or status request.
                                ReleaseAllLatches();
                                break;
                            case "Position":
                                // Position arrives in seconds and is parsed with en-US separators
                                // whatever the machine locale, e.g. "83.5" becomes 83500 ms. No
                                // latch release follows.
                                NumberFormatInfo provider =
                                    new CultureInfo("en-US", false).NumberFormat;
                                double msPosition =
                                    (double.Parse(node.InnerText,
                                        provider) * 1000);
                                currentPosition = (int)msPosition;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    if (idAttrib.Value == "GetNowPlayingInfo")
                    {
                        // The previous ids are kept so the code can tell whether the track really
                        // changed after the fields are reset.
                        int nowPlayingAlbumId_old = this.nowPlayingAlbumId;
                        int nowPlayingTrackNumber_old = this.nowPlayingTrackNumber;
                        // Everything is reset first, so a reply missing an element leaves that
                        // field empty or zero rather than showing the previous track.
                        nowPlayingName = string.Empty;
                        nowPlayingArtist = string.Empty;
                        nowPlayingAlbumTitle = string.Empty;
                        nowPlayingGenre = string.Empty;
                        nowPlayingFrontCover = string.Empty;
                        nowPlayingPlayListIndex = 0;
                        nowPlayingAlbumId = 0;
                        nowPlayingTrackNumber = 0;

                        XmlNode playlistIndex =
                            rplDoc.SelectSingleNode("ValneVelReply/PlayListIndex");
                        if (playlistIndex != null)
                        {
                            nowPlayingPlayListIndex = Int32.Parse(playlistIndex.InnerText);
                        }
                        XmlNode album =
                            rplDoc.SelectSingleNode("ValneVelReply/Album");
                        if (album != null)
                        {
                            XmlNode genre = album.SelectSingleNode("Genre");
                            if (genre != null)
                                nowPlayingGenre = genre.InnerText;
                            XmlNode frontCover = album.SelectSingleNode("FrontCover");
                            if (frontCover != null)
                                nowPlayingFrontCover = frontCover.InnerText;
                        }
                        XmlNode track =
                            rplDoc.SelectSingleNode("ValneVelReply/Track");
                        if (track != null)
                        {
                            // Inside a Track element, the number and albumId attributes and the
                            // Name child are required; a missing one throws out of this method.
                            XmlNode attrib = track.Attributes["number"];
                            nowPlayingTrackNumber = Int32.Parse(attrib.Value);
                            attrib = track.Attributes["albumId"];
                            nowPlayingAlbumId = Int32.Parse(attrib.Value);
                            XmlNode name = track.SelectSingleNode("Name");
                            nowPlayingName = name.InnerText;
                            name = track.SelectSingleNode("ArtistDisplay");
                            nowPlayingArtist = string.Empty;
                            if (name != null)
                                nowPlayingArtist = name.InnerText;
                            name = track.SelectSingleNode("Title");
                            if (name != null)
                                nowPlayingAlbumTitle = name.InnerText;
                        }

                        // Change is judged only by album id and track number, so a new name or
                        // artist on the same track does not release latches.
                        if ((nowPlayingTrackNumber != nowPlayingTrackNumber_old) ||
                            (nowPlayingAlbumId != nowPlayingAlbumId_old))
                        {
                            LOG.Info("ValneVel NOWPLAYING CHANGED");
                            ReleaseAllLatches();
                        }

                    }
                }
            }
        }

        public override void OnClientListChanged()
        {
            // Rebuilds the whole pairing device list from every service the pairing server knows
            // and pushes it to the host UI.
            LOG.Info("OnClientListChanged: New DACP Clients discovered...");
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<String, NetService> pair in DACPServer.PairingServer.Services)
            {
                NetService service = pair.Value;
                Byte[] txtData = service.TXTRecordData;
                IDictionary dictionary =
                    NetService.DictionaryFromTXTRecordData(txtData);
                string dacpFriendlyName;
                try
                {
                    // The friendly name is the TXT record's DvNm entry, decoded as UTF-8; a
                    // missing or non-byte entry throws and falls back to "Unknown Device".
                    Byte[] buffer = (Byte[])dictionary["DvNm"];

                    dacpFriendlyName = Encoding.UTF8.GetString(buffer);
                }
                catch (Exception)
                {
                    dacpFriendlyName = "Unknown Device";
                }
                // Produces "serviceName=friendlyName" pairs joined by '|', e.g.
                // "svcA=Phone|svcB=Tablet"; with no services an empty string is sent.
                if (sb.Length > 0) sb.Append('|');
                sb.AppendFormat("{0}={1}", service.Name, dacpFriendlyName);
            }
            apTunesInterface.UpdatePairingDeviceList(sb.ToString());
        }
        #endregion

        #region control functions

        /// <summary>
        /// Every client calls this on connect, so this is where a new IP is registered with -1 and
        /// the connected-device list is pushed to the host as '|'-joined addresses.
        /// </summary>
        protected override DACPResponse GetDatabaseInfo(HttpListenerRequest request)
        {
            LOG.Debug("Get Database Info...");
            string device = request.RemoteEndPoint.Address.ToString();
            if (!connectedDevices.Keys.Contains(device))
            {
                connectedDevices.Add(device, -1);
                StringBuilder sb = new StringBuilder();
                foreach (string key in connectedDevices.Keys)
                {
                    if (sb.Length > 0) sb.Append('|');
                    sb.Append(key);
                }
                apTunesInterface.UpdateConnectedDeviceList(sb.ToString());
            }
            // After more than 3,600,000 ms on the shared stopwatch, RefreshCache runs and the
            // stopwatch is reset.
            if (stopWatch.ElapsedMilliseconds > 3600000)
            {
                RefreshCache();
                stopWatch.Reset();
            }
            DatabaseResponse database = new DatabaseResponse(request);
            database.Minm = GetApplicationName();
            database.Miid = DATABASE_ID;
            database.Mper = (ulong)DATABASE_ID;

            // The container count is the number of Playlist elements the host returns; a null
            // reply or no playlists still reports 1.
            int playlists = 0;
            XmlDocument cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetPlaylistNameList\" />");
            XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
            if (rplDoc != null)
            {
                XmlNodeList playlistNodes =
                    rplDoc.GetElementsByTagName("Playlist");
                playlists = playlistNodes.Count;
            }
            if (playlists == 0)
            {
                playlists = 1;
            }
            database.Mctc = playlists;

            return database;
        }

        protected override DACPResponse GetUpdate(HttpListenerRequest request)
        {
            // Returns a fresh update response built from the request; no host state is queried.
            return new UpdateResponse(request);
        }

        /// <summary>
        /// Every simple transport action goes through this as a SetPlayState command whose Control
        /// child carries the action text, and the reply is ignored.
        /// </summary>
        private void ControlValneVel(string control)
        {
            XmlDocument cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"SetPlayState\" />");
            XmlHelper.AddChildNode(cmdDoc.FirstChild, "Control", control);
            apTunesInterface.ExecuteCommand(cmdDoc);
        }

        protected override void ControlPlayPause(HttpListenerRequest request)
        {
            // Each transport handler silently does nothing for a caller without play-control
            // permission.
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control PlayPause");
            ControlValneVel("Play/Pause");
        }

        protected override void ControlPause(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Pause");
            ControlValneVel("Pause");
        }

        protected override void ControlStop(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Stop");
            ControlValneVel("Stop");
        }

        protected override void ControlNextItem(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Next");
            ControlValneVel("Next");
        }

        protected override void ControlPreviousItem(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Previous");
            ControlValneVel("Prev");

        }

        protected override void ControlFastForward(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Fast Forward");
            ControlValneVel("FastForward");

        }

        protected override void ControlRewind(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Rewind");
            ControlValneVel("Rewind");
        }

        protected override void ControlPlayResume(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Play Resume");
            ControlValneVel("Play");
        }

        protected override void ControlGeniusSeed(HttpListenerRequest request)
        {
            // Checks permission and logs; no command is sent to the host.
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Control Genius Seed");
        }

        /// <summary>
        /// Resets every state field to its default first, so a null reply or a missing element
        /// yields stopped, volume 100, zero position and length, and all flags off.
        /// </summary>
        private void GetPlayState()
        {
            currentVolume = 100; //kDacp_Volume_MAX;
            currentPlayState = 2; //kDacp_PlayStatusCode_Stopped;
            currentPosition = 0;
            currentLength = 0;
            currentShuffle = false;
            currentRepeat = false;
            currentSlideShowActive = false;
            currentFullscreenVideo = false;
            XmlDocument cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetPlayState\" />");
            // Three separate host round-trips follow, for play state, play mode and window state;
            // each one updates only the fields it finds.
            XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);

            if (rplDoc != null)
            {
                XmlNode volumeNode =
                    rplDoc.SelectSingleNode("ValneVelReply/Volume");
                if (volumeNode != null)
                    currentVolume = Int32.Parse(volumeNode.InnerText);
                XmlNode playState =
                    rplDoc.SelectSingleNode("ValneVelReply/PlayState");
                if (playState != null)
                {
                    if (playState.InnerText == "Stopped")
                        currentPlayState = 2; //kDacp_PlayStatusCode_Stopped
                    else
                        if (playState.InnerText == "Playing")
                            currentPlayState = 4; //kDacp_PlayStatusCode_Playing
                        else
                            currentPlayState = 3; //kDacp_PlayStatusCode_Paused
                }
                // Position and length are seconds with en-US decimals, converted to milliseconds;
                // for example "240.25" becomes 240250.
                NumberFormatInfo provider =
                    new CultureInfo("en-US", false).NumberFormat;
                XmlNode positionNode =
                    rplDoc.SelectSingleNode("ValneVelReply/Position");
                if (positionNode != null)
                {
                    double msPosition =
                        (double.Parse(positionNode.InnerText,
                            provider) * 1000);
                    currentPosition = (int)msPosition;
                }
                XmlNode lengthNode =
                    rplDoc.SelectSingleNode("ValneVelReply/Length");
                if (lengthNode != null)
                {
                    double msLength =
                        (double.Parse(lengthNode.InnerText,
                            provider) * 1000);
                    currentLength = (int)msLength;
                }
            }

            cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetPlayMode\" />");
            rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
            if (rplDoc != null)
            {
                XmlNode shuffleTypeNode =
                    rplDoc.SelectSingleNode("ValneVelReply/Shuffle");
                if (shuffleTypeNode != null)
                    currentShuffle = (shuffleTypeNode.InnerText == "Shuffle");
                XmlNode repeatTypeNode =
                    rplDoc.SelectSingleNode("ValneVelReply/Repeat");
                if (repeatTypeNode != null)
                    currentRepeat = (repeatTypeNode.InnerText == "Repeat");
            }

            cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetWindowState\" />");
            rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
            if (rplDoc != null)
            {
                XmlNode videoStateNode =
                    rplDoc.SelectSingleNode("ValneVelReply/VideoState");
                if (videoStateNode != null)
                    currentFullscreenVideo = (videoStateNode.InnerText == "Fullscreen");
                XmlNode slidesStateNode =
                    rplDoc.SelectSingleNode("ValneVelReply/SlideShowState");
                if (slidesStateNode != null)
                    currentSlideShowActive = (slidesStateNode.InnerText == "Active");
            }
        }

        protected override DACPResponse GetProperty(HttpListenerRequest request)
        {
            // State is refreshed from the host before every property request, so the values below
            // are current.
            GetPlayState();

            DACPResponse res = null;
            try
            {
                string properties =
                    request.QueryString["properties"];

                // A properties value starting with the volume property gets a volume-only reply;
                // any other value gets the full player state. A missing properties parameter
                // throws, is logged, and null is returned.
                if (properties.StartsWith("dmcp.volume"))
                {
                    VolumeResponse response =
                        new VolumeResponse(request);
                    response.Cmvo = currentVolume;
                    LOG.DebugFormat("Get Volume = {0}", response.Cmvo);
                    res = response;
                }
                else
                {
                    PropertyResponse response = new PropertyResponse(request);
                    response.Caps = (Byte)currentPlayState;
                    response.Cmvo = currentVolume;
                    // Shuffle and repeat are sent as 1 or 0 here; the status reply sends repeat as
                    // 2 when on.
                    response.Cash = (Byte)((currentShuffle) ? 1 : 0);
                    response.Carp = (Byte)((currentRepeat) ? 1 : 0);
                    response.Cann = nowPlayingName;
                    response.Cana = nowPlayingArtist;
                    response.Canl = nowPlayingAlbumTitle;
                    response.Cang = nowPlayingGenre;
                    response.Asai = (ulong)nowPlayingAlbumId; //jacket id
                    // Remaining time is length minus position, e.g. 240000 - 60000 = 180000 ms.
                    response.Cant = currentLength - currentPosition;  //remaining in
                    response.Cast = currentLength;
                    response.CurrentDatabase = DATABASE_ID;
                    response.CurrentPlaylist = NOWPLAYING_PLAYLIST_ID;
                    // The host index is zero-based and the client's is one-based, so index 0 is
                    // reported as track 1.
                    response.CurrentPlaylistTrack = nowPlayingPlayListIndex + 1;
                    // Same composite id the track listings use, album * 1000 + track, e.g. album
                    // 12 track 5 gives 12005, so the client can match the playing item.
                    response.CurrentTrack = (nowPlayingAlbumId * 1000) + nowPlayingTrackNumber;
                    res = response;
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Getting Player Status...", e);
            }

            return res;
        }

        protected override DACPResponse GetSpeakers(HttpListenerRequest request)
        {
            // Always reports one speaker named "Computer" with id 0 and the current volume; the
            // value comes from the last GetPlayState, with no host query here.
            SpeakerResponse response = new SpeakerResponse(request);
            response.AddSpeakers(
                "Computer",
                (UInt64)0,
                currentVolume,
                (byte)1);
            return response;
        }

        protected override void SetSpeakers(HttpListenerRequest request)
        {

        }

        protected override DACPResponse SetProperty(HttpListenerRequest request)
        {
            // Without permission, nothing is changed and null is returned.
            if (!HasPlayControlPermissions(request))
                return null;

            string url = request.RawUrl;
            // RawUrl is matched by substring. Volume, playing time, shuffle, repeat and rating are
            // mutually exclusive in this order, so only the first match among them is handled.
            if (url.Contains("dmcp.volume"))
            {
                VolumeResponse response =
                    new VolumeResponse(request);
                int newVolume = response.Cmvo;
                LOG.DebugFormat("Set Volume = {0}", newVolume);
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"SetPlayState\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "Volume", newVolume + "");
                apTunesInterface.ExecuteCommand(cmdDoc);
            }
            else
                if (url.Contains("dacp.playingtime"))
                {
                    string newPosition =
                        request.QueryString["dacp.playingtime"];
                    // The client sends milliseconds; Convert.ToInt32 of a missing value yields 0.
                    int newPositionMs = Convert.ToInt32(newPosition);
                    LOG.InfoFormat("Setting Playback Time = {0}", newPositionMs);
                    XmlDocument cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"SetPlayState\" />");
                    NumberFormatInfo provider =
                        new CultureInfo("en-US", false).NumberFormat;
                    // The host takes seconds, formatted with "N" and en-US separators, e.g. 83500
                    // ms becomes "83.50".
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Position",
                        (newPositionMs / 1000.0).ToString("N", provider));
                    apTunesInterface.ExecuteCommand(cmdDoc);
                }
                else
                    if (url.Contains("dacp.shufflestate"))
                    {
                        ControlShuffle(request);
                    }
                    else
                        if (url.Contains("dacp.repeatstate"))
                        {
                            ControlRepeat(request);
                        }
                        else
                            if (url.Contains("dacp.userrating"))
                            {
                                LOG.Debug("Setting User Rating On Song");
                                GC.Collect();
                                // item-spec is converted from hex into the composite
                                // album-and-track id.
                                int itemId = DACPResponse.ConvertHexParameterToInt(request, "item-spec");
                                // The integer division truncates, e.g. a client rating of 85
                                // becomes 8 and 100 becomes 10.
                                int newRating =
                                    Convert.ToInt32(
                                        request.QueryString["dacp.userrating"]);
                                //Range from request is 0 to 100 so we need 0 to 10:
                                newRating = newRating / 10;

                                //The albumId is up to three digit and
                                //the trackId is the last three digits.
                                int albumId = itemId / 1000;
                                // For example, 12005 splits into album 12 and track 5.
                                int trackId = itemId % 1000;

                                XmlDocument cmdDoc = new XmlDocument();
                                cmdDoc.LoadXml("<ValneVelCommand id=\"SetTrackInfo\" />");
                                NumberFormatInfo provider =
                                    new CultureInfo("en-US", false).NumberFormat;
                                XmlNode trackNode =
                                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Track");
                                XmlHelper.AddAttribute(trackNode, "albumId",
                                    albumId.ToString());
                                XmlHelper.AddAttribute(trackNode, "number", trackId.ToString());
                                XmlHelper.AddChildNode(trackNode, "Rating",
                                    newRating.ToString());
                                // Both BuildTracksXML caches are cleared, so the next album or
                                // query listing is fetched again and shows the new rating.
                                lastRequestedAlbumsTracksString = String.Empty;
                                lastRequestedQueryTracksString = String.Empty;
                                apTunesInterface.ExecuteCommand(cmdDoc);
                            }

            // Fullscreen and visualizer are tested separately from the chain above, so one request
            // can set both, alongside one earlier property.
            if (url.Contains("dacp.fullscreen"))
            {
                bool fullscreen =
                    ((Convert.ToInt32(request.QueryString["dacp.fullscreen"]) == 0) ? false : true);
                LOG.DebugFormat("Set Fullscreen = {0}", fullscreen);
                currentFullscreenVideo = fullscreen;
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"SetWindowState\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "VideoState", 
                    fullscreen ? "Fullscreen" : "Normal");
                apTunesInterface.ExecuteCommand(cmdDoc);
            }
            if (url.Contains("dacp.visualizer"))
            {
                bool showVisualizer =
                    ((Convert.ToInt32(request.QueryString["dacp.visualizer"]) == 0) ? false : true);
                // An "off" request while the slide show is already inactive is turned into "on",
                // so sending 0 in that state starts it.
                if (!showVisualizer && !currentSlideShowActive) showVisualizer = true;
                currentSlideShowActive = showVisualizer;
                LOG.DebugFormat("Set Visualizer = {0}", showVisualizer);
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"SetWindowState\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "SlideShowState",
                    showVisualizer ? "Active" : "NotActive");
                apTunesInterface.ExecuteCommand(cmdDoc);
            }

            return null;
        }

        /// <summary>
        /// State is refreshed first. On an exception the partly filled response is still returned
        /// after logging.
        /// </summary>
        protected override DACPResponse GetCurrentPlayerStatus(HttpListenerRequest request)
        {
            PlayerStatusUpdateResponse response =
                new PlayerStatusUpdateResponse(request);
            try
            {
                GetPlayState();
                response.Caps = (Byte)currentPlayState;
                response.Cmvo = currentVolume;
                response.Cash = (Byte)((currentShuffle) ? 1 : 0);
                // Repeat is sent as 2 when on; ControlRepeat accepts both 1 and 2 from clients.
                response.Carp = (Byte)((currentRepeat) ? 2 : 0);
                response.Cann = nowPlayingName;
                response.Cana = nowPlayingArtist;
                response.Canl = nowPlayingAlbumTitle;
                response.Cang = nowPlayingGenre;
                response.Asai = (ulong)nowPlayingAlbumId; //jacket id
                response.Cant = currentLength - currentPosition;  //remaining in
                response.Cast = currentLength;
                // Cafe and Cave are always 1; only Cafs and Cavs follow the window state.
                response.Cafe = 1;
                response.Cafs = (Byte)((currentFullscreenVideo) ? 1 : 0);
                response.Cave = 1;
                response.Cavs = (Byte)((currentSlideShowActive) ? 1 : 0);
                response.CurrentDatabase = DATABASE_ID;
                response.CurrentPlaylist = NOWPLAYING_PLAYLIST_ID;
                response.CurrentPlaylistTrack = nowPlayingPlayListIndex + 1;
                response.CurrentTrack = (nowPlayingAlbumId * 1000) + nowPlayingTrackNumber;
            }
            catch (Exception e)
            {
                LOG.Error("Error Getting Player Status...", e);
            }
            return response;
        }

        protected override DACPResponse GetArtworkResponse(HttpListenerRequest request)
        {
            ArtworkResponse artwork = new ArtworkResponse(request);
            try
            {
                int albumId;
                XmlDocument cmdDoc = null;

                // A non-positive item id comes from the now-playing artwork URL, so the cover
                // cached from the last now-playing notice is used with no host call.
                if (artwork.ItemId <= 0)
                {
                    //a request from header/artwork-url=http://<address>:3689/ctrl-int/1/nowplayingartwork
                    artwork.AddArtwork(nowPlayingFrontCover);
                }
                else
                {
                    // With group type "albums" the item id is the album id. A null group type
                    // means a composite track id, e.g. 12005 gives album 12. Any other group type
                    // asks for album 0.
                    if (artwork.GroupType == "albums")
                        albumId = artwork.ItemId;
                    else
                        if (artwork.GroupType != null)
                        {
                            albumId = 0;
                        }
                        else
                            albumId = artwork.ItemId / 1000;

                    cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"GetAlbumInfo\" />");
                    XmlNode albumNode = XmlHelper.AddChildNode(cmdDoc.FirstChild, "Album");
                    XmlHelper.AddAttribute(albumNode, "albumId", albumId.ToString());
                    if (cmdDoc != null)
                    {
                        // Only a FrontCover element in the reply adds artwork; otherwise the
                        // response goes back with no image.
                        XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                        if (rplDoc != null)
                        {
                            XmlNode imageUrl =
                                rplDoc.SelectSingleNode("ValneVelReply/Album/FrontCover");
                            if (imageUrl != null)
                            {
                                string url = imageUrl.InnerText;
                                artwork.AddArtwork(url);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Loading Artwork...", e);
            }
            return artwork;
        }

        protected override DACPResponse GetPlaylists(HttpListenerRequest request)
        {
            // The client's IP keys its entry in connectedDevices, so its request playlist id can
            // be recorded below.
            string device = request.RemoteEndPoint.Address.ToString();

            LOG.Info("Getting Playlists...");
            PlaylistsResponse playlists = new PlaylistsResponse(request);
            try
            {
                // Asks the host to add this client's request playlist on every call, then ignores
                // the reply; its id is learned from the name list that follows.
                string clientListName =
                    String.Format("{0}.{1}", PERSONALREQUEST_PLAYLIST_INTERNALNAME, request.RemoteEndPoint.Address.ToString());
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"AddPlaylist\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist", clientListName);
                XmlDocument cmdRes = apTunesInterface.ExecuteCommand(cmdDoc);

                // Two fixed entries always head the list: the machine library with
                // CURRENT_PLAYLIST_ID and a "Music" entry.
                PlaylistNode playlist = new PlaylistNode();
                playlist.Miid = CURRENT_PLAYLIST_ID;
                playlist.Mper = (ulong)playlist.Miid;
                playlist.Minm = System.Environment.MachineName + " Library";
                playlist.Abpl = 1;
                playlist.Mimc = 1;
                playlists.Mlcl.AddLast(playlist);

                playlist = new PlaylistNode();
                playlist.Miid = 99999998;
                playlist.Mper = (ulong)playlist.Miid;
                playlist.Minm = "Music";
                playlist.Aesp = 1;
                playlist.Aeps = 2 + 4;
                playlist.Mimc = 1;
                playlists.Mlcl.AddLast(playlist);

                cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"GetPlaylistNameList\" />");
                cmdRes = apTunesInterface.ExecuteCommand(cmdDoc);
                if (cmdRes != null)
                {
                    XmlNodeList playlistNodes =
                        cmdRes.GetElementsByTagName("Playlist");

                    int count = 0;
                    foreach (XmlNode playlistNode in playlistNodes)
                    {
                        string playListName = playlistNode.InnerText;
                        // Playlists with the internal request prefix are skipped unless the name
                        // matches this client's own request playlist exactly.
                        if (!playListName.StartsWith(PERSONALREQUEST_PLAYLIST_INTERNALNAME)
                            || playListName == clientListName)
                        {
                            XmlNode playlistIdNode = playlistNode.Attributes["playlistId"];
                            int playlistId = Int32.Parse(playlistIdNode.Value);

                            playlistIdNode = playlistNode.Attributes["trackCount"];
                            int trackCount = Int32.Parse(playlistIdNode.Value);

                            playlist = new PlaylistNode();
                            playlist.Mimc = trackCount;

                            // Host playlist 0 is presented as "Now Playing" under
                            // NOWPLAYING_PLAYLIST_ID, and it is listed even when hidePlaylists is
                            // set.
                            if (playlistId == 0)
                            {
                                playlist.Miid = NOWPLAYING_PLAYLIST_ID;
                                playlist.Mper = (ulong)playlist.Miid;
                                playlist.Aesp = 1;
                                playlist.Minm = NOWPLAYING_PLAYLIST_NAME;
                                playlist.Meds = 1 + 2 + 4;
                                playlists.Mlcl.AddLast(playlist);
                            }
                            else
                                if (playListName == clientListName)
                                {
                                    // Records the host id so queueing, SetPlaylist and the edit
                                    // handlers can recognise this client's list; AddFirst puts "My
                                    // Requests" ahead of the fixed entries.
                                    setRequestListPlaylistId(device, playlistId);
                                    playlist.Miid = playlistId;
                                    playlist.Mper = (ulong)playlist.Miid;
                                    playlist.Aesp = 1;
                                    playlist.Minm = PERSONALREQUEST_PLAYLIST_NAME;
                                    playlist.Meds = 1 + 2 + 4;
                                    playlists.Mlcl.AddFirst(playlist);
                                }
                                else
                                    if (!hidePlaylists)
                                    {
                                        playlist.Miid = playlistId;
                                        playlist.Mper = (ulong)playlist.Miid;
                                        playlist.Minm = playListName;
                                        // With deletion disabled a smaller edit flag set is sent,
                                        // so the client gets fewer playlist actions.
                                        if (disablePlaylistDelete)
                                            playlist.Meds = 1 + 2;
                                        else
                                            playlist.Meds = 1 + 2 + 4 + 64 + 32;
                                        // The sixth ordinary playlist ends the loop, so 5 are
                                        // shown, and any now-playing or request entry that comes
                                        // later in the host's list is dropped too.
                                        if ((limitedUse) && (++count > 5))
                                        {
                                            break;
                                        }
                                        playlists.Mlcl.AddLast(playlist);
                                    }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Loading Playlists...", e);
            }
            return playlists;
        }

        protected override DACPResponse GetArtists(HttpListenerRequest request)
        {
            LOG.Info("Browsing Artists...");
            BrowseResponse artists = new BrowseResponse(request);
            // Two response types are built, and the URL decides which one is returned and filled.
            ArtistsResponse artistgroups = new ArtistsResponse(request);
            DACPResponse response = artistgroups;
            bool isArtistsGroup = false;
            if (request != null)
            {
                string ua = request.UserAgent.ToLower();
                LOG.DebugFormat("User Agent: {0}", ua);
                // A URL containing "groups" asks for artist group nodes with album and track
                // counts; otherwise a plain browse list of names is returned.
                if (request.RawUrl.Contains("groups"))
                {
                    response = artistgroups;
                    isArtistsGroup = true;
                }
                else
                {
                    response = artists;
                }
            }
            try
            {
                StringBuilder sb = new StringBuilder();

                string artists_filter = response.QueryParams["daap.songartist"];
                string genre_filter = response.QueryParams["daap.songgenre"];

                // Without a genre filter, all artists are listed. With one, a single empty entry
                // is returned instead.
                if (genre_filter == null)
                {
                    //Reply with all artists
                    string[] filters = null;

                    // A filter like "%ab%,%cd%" loses its outer '%', becomes "ab|cd" and splits
                    // into "ab" and "cd".
                    if ((artists_filter != null) && artists_filter.StartsWith("%") && (artists_filter.EndsWith("%")))
                    {
                        string newFilter = artists_filter.Substring(1, artists_filter.Length - 2);
                        newFilter = newFilter.Replace("%,%", "|");
                        filters = newFilter.Split(new char[] { '|' });
                    }

                    XmlDocument cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"GetPageList\" />");
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "CollectionType", "Artist");
                    XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                    if (rplDoc != null)
                    {
                        XmlNodeList pageNodes = rplDoc.GetElementsByTagName("Page");
                        SortedList<string, XmlNode> sortList = new SortedList<string, XmlNode>();
                        // Sort keys put names starting with a letter ("A" prefix) before all
                        // others ("B" prefix); an empty name becomes "-". Duplicates get a
                        // counter, e.g. two "Xyz" pages give keys "AXyz" and "AXyz1".
                        foreach (XmlNode pageNode in pageNodes)
                        {
                            string pageName = pageNode.InnerText;
                            if (pageName == String.Empty) pageName = "-";
                            if (Char.IsLetter(pageName[0])) pageName = "A" + pageName;
                            else pageName = "B" + pageName;
                            string key = pageName;
                            int i = 1;
                            while (sortList.ContainsKey(key))
                            {
                                key = pageName + i.ToString();
                                i++;
                            }
                            sortList.Add(key, pageNode);
                        }
                        // Group indexes start at 1 and grow only for artists that pass the filter.
                        int index = 1;
                        foreach (XmlNode pageNode in sortList.Values)
                        {
                            String artistName = pageNode.InnerText;

                            XmlNode countAttrib = pageNode.Attributes["albumCount"];
                            int albumCount = Int32.Parse(countAttrib.Value);
                            countAttrib = pageNode.Attributes["trackCount"];
                            int trackCount = Int32.Parse(countAttrib.Value);

                            bool ok = true;
                            // An artist passes only if its lower-cased name contains every filter
                            // term; "Abcd" passes "ab" and "cd".
                            if (artists_filter != null)
                            {
                                foreach (string filter in filters)
                                {
                                    if (!artistName.ToLower().Contains(filter.ToLower()))
                                    {
                                        ok = false;
                                        break;
                                    }
                                }
                            }
                            if (ok)
                            {
                                if (isArtistsGroup)
                                    artistgroups.AddArtistNode(index, artistName, albumCount, trackCount);
                                else
                                    artists.AddArtist(artistName);
                                index++;
                            }

                            // In limited mode the loop ends once 10 artists have been added,
                            // because index then reaches 11.
                            if ((limitedUse) && (index > 10))
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (isArtistsGroup)
                        artistgroups.AddArtistNode(0, String.Empty, 1, 1);
                    else
                        artists.AddArtist(String.Empty);
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Browsing Artists...", e);
            }
            return response;
        }

        protected override DACPResponse GetGenres(HttpListenerRequest request)
        {
            LOG.Info("Browsing Genres...");
            BrowseResponse genres = new BrowseResponse(request);
            try
            {
                // The genre parameter is only logged; every genre from the host is returned.
                string queryString = genres.QueryParams["daap.songgenre"];
                if (queryString != null)
                {
                    LOG.DebugFormat("GENRE: {0}", queryString);
                }

                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"GetPageList\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "CollectionType", "Genre");
                XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                if (rplDoc != null)
                {
                    XmlNodeList pageNodes = rplDoc.GetElementsByTagName("Page");
                    int count = 0;
                    foreach (XmlNode pageNode in pageNodes)
                    {
                        genres.AddGenre(pageNode.InnerText);
                        count++;

                        // In limited mode, only the first 10 genres are returned.
                        if ((limitedUse) && (count >= 10))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Browsing Genres...", e);
            }
            return genres;
        }

        protected override DACPResponse GetComposers(HttpListenerRequest request)
        {
            LOG.Info("Browsing Composers...");
            BrowseResponse composers = new BrowseResponse(request);
            try
            {
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"GetPageList\" />");

                // The composer view is served from the host collection named by ComposerReplacer
                // when that is set, else from the "Composer" collection; limited mode keeps 5.
                if ((ComposerReplacer != null) && (ComposerReplacer != String.Empty))
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "CollectionType", ComposerReplacer);
                else
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "CollectionType", "Composer");

                XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                if (rplDoc != null)
                {
                    XmlNodeList pageNodes = rplDoc.GetElementsByTagName("Page");
                    int count = 0;
                    foreach (XmlNode pageNode in pageNodes)
                    {
                        composers.AddComposer(pageNode.InnerText);
                        count++;

                        if ((limitedUse) && (count >= 5))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Browsing Artists...", e);
            }
            return composers;
        }

        protected override DACPResponse GetAlbums(HttpListenerRequest request)
        {

            LOG.Info("Gettings Albums...");
            AlbumsResponse albums = new AlbumsResponse(request);
            string itunesMedia = albums.QueryParams["com.apple.itunes.mediakind"];

            string composer = albums.QueryParams["daap.songcomposer"];
            // A composer request with a replacer set is answered by the collection page whose name
            // is the composer value.
            if ((composer != null) && (ComposerReplacer != null) && (ComposerReplacer != String.Empty))
            {
                return GetCollectionPage(albums, ComposerReplacer, composer);
            }
            else
            {
                if (itunesMedia != null)
                {
                    // The media-kind prefixes are tested in order "8", the matching media-kind
                    // constant, then "4", each only when its replacer is set, and each is served
                    // as an "Album Type" page.
                    if (itunesMedia.StartsWith("8") && (AudioBooksReplacer != null) && (AudioBooksReplacer != String.Empty))
                    {
                        return GetCollectionPage(albums, "Album Type", AudioBooksReplacer);
                    }
                    else if (itunesMedia.StartsWith(ITUNES_MEDIAKIND_ITUNESU) && (ITunesUReplacer != null) && (ITunesUReplacer != String.Empty))
                    {
                        return GetCollectionPage(albums, "Album Type", ITunesUReplacer);
                    }
                    else if (itunesMedia.StartsWith("4") && (PodCastsReplacer != null) && (PodCastsReplacer != String.Empty))
                    {
                        return GetCollectionPage(albums, "Album Type", PodCastsReplacer);
                    }
                }
                // Only a missing media kind or one starting with "1" goes on to the album query;
                // any other value, or a prefix whose replacer is empty, returns an empty album
                // list.
                if ((itunesMedia == null) || itunesMedia.StartsWith("1"))
                {
                    SortedList<string, XmlNode> sortList = BuildAlbumsXML(albums);
                    foreach (XmlNode albumNode in sortList.Values)
                    {
                        XmlNode attrib = albumNode.Attributes["albumId"];
                        int albumId = Int32.Parse(attrib.Value);
                        XmlNode subNode = albumNode.SelectSingleNode("Title");
                        string albumName = subNode.InnerText;
                        subNode = albumNode.SelectSingleNode("ArtistDisplay");
                        string albumArtist = subNode.InnerText;
                        subNode = albumNode.SelectSingleNode("NumberOfTracks");

                        int albumTrackNumber = Int32.Parse(subNode.InnerText);
                        subNode = albumNode.SelectSingleNode("MediaType");
                        string MediaType = subNode.InnerText;

                        if (String.IsNullOrEmpty(albumArtist)) albumArtist = "-";
                        if (String.IsNullOrEmpty(albumName)) albumName = "-";
                        albums.AddAlbumNode(albumId, albumArtist, albumName, albumTrackNumber);
                    }
                }
            }
            return albums;
        }

        /// <summary>
        /// Lists albums from one page of a named host collection. Title and artist default to empty
        /// when absent, and NumberOfTracks is required; limited mode keeps 10.
        /// </summary>
        private DACPResponse GetCollectionPage(AlbumsResponse albumsResponse, string collectionType, string page)
        {
            XmlDocument cmdDoc = new XmlDocument();
            XmlDocument rplDoc = null;
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetAlbumList\" />");
            XmlHelper.AddChildNode(cmdDoc.FirstChild, "AlbumInfoTypes", "ArtistDisplay,Title,NumberOfTracks");
            XmlHelper.AddChildNode(cmdDoc.FirstChild, "CollectionType", collectionType);
            XmlHelper.AddChildNode(cmdDoc.FirstChild, "Page", page);
            rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
            if (rplDoc != null)
            {
                int count = 0;
                XmlNodeList albumNodes = rplDoc.GetElementsByTagName("Album");
                foreach (XmlNode albumNode in albumNodes)
                {
                    XmlNode attrib = albumNode.Attributes["albumId"];
                    int albumId = Int32.Parse(attrib.Value);
                    XmlNode subNode = albumNode.SelectSingleNode("Title");
                    string albumName = string.Empty;
                    if (subNode != null) albumName = subNode.InnerText;
                    subNode = albumNode.SelectSingleNode("ArtistDisplay");
                    string albumArtist = string.Empty;
                    if (subNode != null) albumArtist = subNode.InnerText;
                    subNode = albumNode.SelectSingleNode("NumberOfTracks");
                    int albumTrackNumber = Int32.Parse(subNode.InnerText);
                    albumsResponse.AddAlbumNode(albumId, albumArtist, albumName, albumTrackNumber);
                    count++;

                    if ((limitedUse) && (count >= 10))
                    {
                        break;
                    }
                }

            }
            return albumsResponse;
        }

        protected override DACPResponse GetTracks(HttpListenerRequest request)
        {
            LOG.Info("Gettings Tracks...");
            TracksResponse tracksResponse = new TracksResponse(request);
            string itunesMedia = tracksResponse.QueryParams["com.apple.itunes.mediakind"];

            try
            {
                // Rows follow BuildTracksXML's sort order, so the indexes the client uses later
                // match QueueOneTrack's lookup.
                SortedList<string, XmlNode> sortList = BuildTracksXML(tracksResponse);
                foreach (XmlNode trackNode in sortList.Values)
                {
                    XmlNode attrib = trackNode.Attributes["number"];
                    int trackNumber = Int32.Parse(attrib.Value);
                    attrib = trackNode.Attributes["albumId"];
                    int albumId = Int32.Parse(attrib.Value);
                    XmlNode subNode = trackNode.SelectSingleNode("Name");
                    string trackName = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("ArtistDisplay");
                    string trackArtist = string.Empty;
                    if (subNode != null) trackArtist = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("Title");
                    string trackAlbum = string.Empty;
                    if (subNode != null) trackAlbum = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("Length");
                    int trackDuration = Int32.Parse(subNode.InnerText);
                    subNode = trackNode.SelectSingleNode("Rating");
                    int rating = 0;
                    if (subNode != null)
                    {
                        rating = Int32.Parse(subNode.InnerText);
                    }

                    // The track id is album * 1000 + track number, and the host rating of 0 to 10
                    // is scaled to the client's 0 to 100, e.g. 8 becomes 80.
                    TrackNode track = new TrackNode(
                        albumId * 1000 + trackNumber,
                        trackArtist,
                        trackAlbum,
                        trackName,
                        (ulong)albumId, trackDuration, (UInt16)trackNumber, 
                        (byte)(rating * 10));
                    tracksResponse.AddTrackNode(track);
                }
                // An empty result is only logged; the client still receives an empty track list.
                if (tracksResponse.Mlcl.Count == 0)
                {
                    LOG.WarnFormat("No Tracks were found for query: {0}", tracksResponse.GetQuery());
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Getting Tracks...", e);
            }
            return tracksResponse;
        }

        protected override void ControlClearQueue(HttpListenerRequest request)
        {
            LOG.Info("Clear Queue ...");
            // Skipped for restricted clients and when only additions are allowed; after clearing,
            // the base ClearQueue flag is reset.
            if (!onlyAdditionsToRequestList && HasPlayControlPermissions(request))
            {
                //When the user clicks "Play", stop playback, clear the "Now Playing" list, etc. 
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"ClearPlaylist\" />");
                apTunesInterface.ExecuteCommand(cmdDoc);
                ClearQueue = false;
            }
        }

        protected override void QueueTracks(
            HttpListenerRequest request, bool clearQueue, bool beginPlaying)
        {
            // The caller's address selects its request playlist when it may only add to that list.
            string device = request.RemoteEndPoint.Address.ToString();

            LOG.Info("Queuing Tracks...");
            try
            {
                TracksResponse tracksResponse;
                tracksResponse = new TracksResponse(request);
                string itemId =
                    tracksResponse.QueryParams["dmap.itemid"];
                // A dmap.itemid names one track by composite id, e.g. 12005 is album 12 track 5.
                if (itemId != null)
                {
                    XmlDocument cmdDoc = new XmlDocument();
                    int tid = int.Parse(itemId);
                    int albumId = tid / 1000;
                    int trackId = tid % 1000;
                    cmdDoc.LoadXml("<ValneVelCommand id=\"AddToPlaylist\" />");
                    XmlNode playlistNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                    // Restricted callers, or every caller when only additions are allowed, get
                    // their request playlist id; others get a Playlist element with no id.
                    if (onlyAdditionsToRequestList || !HasPlayControlPermissions(request))
                    {
                        // With no known request list for this device, the request is dropped
                        // silently.
                        if (getRequestListPlaylistId(device) == -1) return;
                        XmlHelper.AddAttribute(playlistNode, "playlistId", getRequestListPlaylistId(device).ToString());
                    }
                    XmlNode trackListNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackList");
                    XmlNode trackNode =
                        XmlHelper.AddChildNode(trackListNode, "Track");
                    XmlHelper.AddAttribute(trackNode, "albumId", albumId.ToString());
                    XmlHelper.AddAttribute(trackNode, "number", trackId.ToString());
                    apTunesInterface.ExecuteCommand(cmdDoc);
                }
                else
                {
                    if (!onlyAdditionsToRequestList && HasPlayControlPermissions(request))
                    {
                        // Clearing happens before QueueAllTracks so the new tracks replace the old
                        // list rather than being appended.
                        if (clearQueue)
                        {
                            //When the user clicks "Play", stop playback, clear the "Now Playing" list, etc. 
                            XmlDocument cmdDoc = new XmlDocument();
                            cmdDoc.LoadXml("<ValneVelCommand id=\"ClearPlaylist\" />");
                            apTunesInterface.ExecuteCommand(cmdDoc);
                            ClearQueue = false;
                        }
                        QueueAllTracks(request, tracksResponse, beginPlaying);
                    }
                    else
                    {
                        // Restricted callers can queue only the single track at the query index,
                        // and only into their request list.
                        QueueOneTrack(request, tracksResponse, beginPlaying);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Queuing Tracks...", e);
            }
        }

        private void QueueAllTracks(
            HttpListenerRequest request, TracksResponse tracksResponse, bool beginPlaying)
        {
            // Every track matching the query is sent in one AddToPlaylist command, in the sort
            // order, with no Playlist element.
            SortedList<string, XmlNode> sortList = BuildTracksXML(tracksResponse);
            if (sortList != null)
            {
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"AddToPlaylist\" />");
                XmlNode trackListNode =
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackList");
                foreach (XmlNode trackNode in sortList.Values)
                {

                    XmlNode attrib = trackNode.Attributes["number"];
                    int trackNumber = Int32.Parse(attrib.Value);
                    attrib = trackNode.Attributes["albumId"];
                    int albumId = Int32.Parse(attrib.Value);

                    XmlNode trackNode1 =
                        XmlHelper.AddChildNode(trackListNode, "Track");
                    XmlHelper.AddAttribute(trackNode1, "albumId", albumId.ToString());
                    XmlHelper.AddAttribute(trackNode1, "number", trackNumber.ToString());

                }
                apTunesInterface.ExecuteCommand(cmdDoc);

                // Playback starts at the client's query index only when the pairing database's
                // setting and beginPlaying both hold.
                if (Melloware.DACP.DACPServer.PairingDatabase.RespectClearCueCommand & beginPlaying)
                {
                    //When the user clicks "Play", start playback. 
                    //When the user chooses “Play Next” the inserted tracks-to-play should start playing automatically.
                    cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"PlayTrack\" />");
                    XmlNode indexNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Index");
                    indexNode.InnerText =
                        tracksResponse.GetQueryIndex().ToString();
                    apTunesInterface.ExecuteCommand(cmdDoc);

                    // Re-applies shuffle from the request; a request without a shuffle parameter
                    // sets shuffle off.
                    ControlShuffle(request);
                }
            }
        }

        private void QueueOneTrack(
            HttpListenerRequest request, TracksResponse tracksResponse, bool beginPlaying)
        {
            string device = request.RemoteEndPoint.Address.ToString();
            SortedList<string, XmlNode> sortList = BuildTracksXML(tracksResponse);
            if ((sortList != null) && (sortList.Count > 0))
            {
                // The client's index points into the same sorted list it was shown, so
                // BuildTracksXML must sort by the same key as that listing.
                int queryIndex = tracksResponse.GetQueryIndex();
                XmlNode trackNode = sortList.Values[queryIndex];
                XmlNode attrib = trackNode.Attributes["number"];
                int trackNumber = Int32.Parse(attrib.Value);
                attrib = trackNode.Attributes["albumId"];
                int albumId = Int32.Parse(attrib.Value);

                XmlDocument cmdDoc = new XmlDocument();
                // Restricted callers add the track to their request list, or nothing at all when
                // that list is unknown; permitted callers play it at once with PlayTrack.
                if (onlyAdditionsToRequestList || !HasPlayControlPermissions(request))
                {
                    if (getRequestListPlaylistId(device) == -1) return;
                    cmdDoc.LoadXml("<ValneVelCommand id=\"AddToPlaylist\" />");

                    XmlNode plistNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                    XmlHelper.AddAttribute(plistNode, "playlistId", getRequestListPlaylistId(device).ToString());
                }
                else
                {
                    cmdDoc.LoadXml("<ValneVelCommand id=\"PlayTrack\" />");
                }

                XmlNode trackListNode =
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackList");

                XmlNode trackNode1 =
                    XmlHelper.AddChildNode(trackListNode, "Track");
                XmlHelper.AddAttribute(trackNode1, "albumId", albumId.ToString());
                XmlHelper.AddAttribute(trackNode1, "number", trackNumber.ToString());

                apTunesInterface.ExecuteCommand(cmdDoc);
            }

        }


        protected override DACPResponse GetPlaylistTracks(HttpListenerRequest request)
        {
            LOG.Info("Getting Playlist Tracks...");
            TracksResponse tracksResponse = new TracksResponse(request);
            try
            {
                // The playlist id comes from the request; for NOWPLAYING_PLAYLIST_ID the host's
                // current list is read.
                QueryPlayListTracks(tracksResponse, tracksResponse.PlaylistId);
            }
            catch (Exception e)
            {
                LOG.Error("Error Getting Playlist Tracks...", e);
            }
            return tracksResponse;
        }

        protected override void SetPlaylist(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();

            if (!HasPlayControlPermissions(request))
                return;

            LOG.Info("Adding Playlist to Queue");
            try
            {
                // Both ids arrive hex-encoded; the item spec is a one-based position in the
                // playlist.
                int playlistId =
                        DACPResponse.ConvertHexParameterToInt(request, "container-spec");
                int trackId =
                        DACPResponse.ConvertHexParameterToInt(request, "container-item-spec");

                bool play = false;
                // Now Playing just starts playback and the caller's request list never does; any
                // other id loads that playlist into the host first and then plays.
                if (playlistId == NOWPLAYING_PLAYLIST_ID)
                {
                    //“Now Playing” playlist - Simple start playback with the already queued items. 
                    play = true;
                }
                else
                    if (playlistId == getRequestListPlaylistId(device))
                    {
                        //"My Requests" playlist - do not automatically play any added tracks 
                        play = false;
                    }
                    else
                    {
                        //'Regular' playlist - load selected playlist and begin playback at the track specified. 
                        XmlDocument cmdDoc = new XmlDocument();
                        cmdDoc.LoadXml("<ValneVelCommand id=\"LoadPlaylist\" />");
                        XmlNode playlistNode =
                            XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                        XmlHelper.AddAttribute(playlistNode, "playlistId", playlistId.ToString());
                        apTunesInterface.ExecuteCommand(cmdDoc);
                        play = true;
                    }

                if (play)
                {
                    XmlDocument cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"PlayTrack\" />");
                    XmlNode indexNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Index");
                    // The one-based position becomes a zero-based index, with anything below 1
                    // clamped to 0, e.g. 1 becomes 0.
                    int index = trackId - 1;
                    if (index < 0) index = 0;
                    indexNode.InnerText = index.ToString();
                    apTunesInterface.ExecuteCommand(cmdDoc);
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Adding Playlist to Queue...", e);
            }
        }


        protected override void ControlShuffle(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Shuffling...");
            try
            {
                string shuffle =
                    request.QueryString["dacp.shufflestate"];
                bool shuffleState = false;
                // A missing parameter means shuffle off; a non-zero number means on.
                if (shuffle != null)
                {
                    shuffleState =
                        Convert.ToBoolean(Convert.ToInt32(shuffle));
                }
                LOG.InfoFormat("Setting Shuffle State = {0}", shuffleState);
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"SetPlayMode\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "Shuffle", shuffleState ? "Shuffle" : "Off");
                apTunesInterface.ExecuteCommand(cmdDoc);
            }
            catch (Exception e)
            {
                LOG.Error("Error Setting Shuffle State:" + e.Message, e);
            }
        }

        protected override void ControlRepeat(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return;

            LOG.Debug("Repeating...");
            try
            {
                string repeat =
                    request.QueryString["dacp.repeatstate"];
                // Convert.ToInt32 returns 0 for a missing parameter, which falls to the off
                // branch.
                int repeatState =
                    Convert.ToInt32(repeat);
                bool repeatMode = false;
                // The host has only on and off, so repeat-one (1) and repeat-all (2) both map to
                // "Repeat".
                switch (repeatState)
                {
                    case 1: //Repeat one song (song)
                        repeatMode = true;
                        break;
                    case 2: //Repeat all songs (list)
                        repeatMode = true;
                        break;
                    default: //No repeat (off)
                        repeatMode = false;
                        break;
                }

                LOG.InfoFormat("Setting Repeat State = {0}", repeatMode);
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"SetPlayMode\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "Repeat", repeatMode ? "Repeat" : "Off");
                apTunesInterface.ExecuteCommand(cmdDoc);
            }
            catch (Exception e)
            {
                LOG.Error("Error Setting Repeat State:" + e.Message, e);
            }
        }

        protected override void Logout(HttpListenerRequest request)
        {
            LOG.Info("Logging Out...");
            // Logout sends nothing to the host and leaves connectedDevices as it is.
            GC.Collect();
        }

        protected override DACPResponse PlaylistAdd(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return null;

            LOG.Debug("Adding New Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                string playlistName =
                        edit.QueryParams["dmap.itemname"];
                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"AddPlaylist\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist", playlistName);
                XmlDocument rplDoc =
                        apTunesInterface.ExecuteCommand(cmdDoc);
                // Returns null when the reply has no Playlist element; otherwise the new host id
                // becomes both Miid and PlaylistId.
                if (rplDoc != null)
                {
                    XmlNode playlistNode =
                        rplDoc.SelectSingleNode("ValneVelReply/Playlist");
                    if (playlistNode != null)
                    {
                        XmlNode attrib = playlistNode.Attributes["playlistId"];
                        int playlistId = Int32.Parse(attrib.Value);
                        edit.Miid = playlistId;
                        edit.PlaylistId = playlistId;
                        return edit;
                    }
                }

            }
            catch (Exception e)
            {
                LOG.Error("Error Creating New Playlist...", e);
            }
            return null;
        }

        protected override DACPResponse PlaylistRemove(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();

            if (!HasPlayControlPermissions(request))
                return null;

            LOG.Debug("Remove Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                int playlistId =
                        Int32.Parse(edit.QueryParams["dmap.itemid"]);
                // The now-playing list and the caller's own request list are never deleted, but
                // the edit response is still returned.
                if ((playlistId != NOWPLAYING_PLAYLIST_ID) &&
                    (playlistId != getRequestListPlaylistId(device)))
                {
                    XmlDocument cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"DeletePlaylist\" />");
                    XmlNode playlistNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                    XmlHelper.AddAttribute(playlistNode, "playlistId", playlistId.ToString());
                    apTunesInterface.ExecuteCommand(cmdDoc);
                }

            }
            catch (Exception e)
            {
                LOG.Error("Error Remove Playlist...", e);
            }
            return edit;
        }

        protected override DACPResponse PlaylistRename(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();
            if (!HasPlayControlPermissions(request))
                return null;

            LOG.Debug("Rename Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                // The id is parsed so a non-numeric id is logged; the edit response is returned
                // either way.
                int playlistId =
                        Int32.Parse(edit.QueryParams["dmap.itemid"]);
            }
            catch (Exception e)
            {
                LOG.Error("Error Rename Playlist...", e);
            }
            return edit;
        }

        protected override DACPResponse PlaylistRefresh(HttpListenerRequest request)
        {
            if (!HasPlayControlPermissions(request))
                return null;

            LOG.Debug("Refresh Playlist...");
            // After the permission check, an empty edit response is returned.
            EditResponse edit = new EditResponse(request);
            return edit;

        }

        protected override DACPResponse PlaylistAddTrack(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();

            LOG.Debug("Adding Track To Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                int trackId = 0;
                int albumId = 0;
                int playlistId = edit.PlaylistId;
                // The caller's own request list is always allowed. Any other list is refused when
                // the caller lacks permission, or when it is Now Playing and only additions are
                // allowed.
                if ((playlistId != getRequestListPlaylistId(device)) &&
                    (((playlistId == NOWPLAYING_PLAYLIST_ID) && onlyAdditionsToRequestList)
                    || !HasPlayControlPermissions(request)))
                    return null;

                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"AddToPlaylist\" />");

                // Now Playing gets no Playlist element, so the host adds to its current list.
                if (playlistId != NOWPLAYING_PLAYLIST_ID)
                {
                    XmlNode playlistNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                    XmlHelper.AddAttribute(playlistNode, "playlistId", playlistId.ToString());
                }

                // The album artist parameter is preferred, with the song artist as fallback. What
                // gets added is chosen by album id first, then by item id, then by artist.
                string attrib =
                        edit.QueryParams["daap.songalbumid"];
                string attribArtist = edit.QueryParams[PROPERTY_ALBUMARTISTNAME];
                if (attribArtist == null)
                    attribArtist = edit.QueryParams["daap.songartist"];
                string attribTrack = edit.QueryParams["dmap.itemid"];
                if (attrib != null)
                {
                    // A single album id adds the whole album as one Album element.
                    albumId = Convert.ToInt32(attrib);

                    XmlNode albumNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Album");
                    XmlHelper.AddAttribute(albumNode, "albumId", albumId.ToString());
                }
                else
                    if (attribTrack != null)
                    {
                        //Add single track
                        int trackAttrib =
                            Convert.ToInt32(attribTrack);

                        // The composite item id splits as in the other handlers, e.g. 12005 gives
                        // album 12 track 5.
                        albumId = trackAttrib / 1000;
                        trackId = trackAttrib % 1000;

                        XmlNode trackListNode =
                            XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackList");
                        XmlNode trackNode =
                            XmlHelper.AddChildNode(trackListNode, "Track");
                        XmlHelper.AddAttribute(trackNode, "albumId", albumId.ToString());
                        XmlHelper.AddAttribute(trackNode, "number", trackId.ToString());
                    }
                    else
                        if (attribArtist != null)
                        {
                            //Add all tracks from artist
                            SortedList<string, XmlNode> sortList = BuildTracksXML(edit);
                            if (sortList != null)
                            {
                                XmlNode trackListNode =
                                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackList");
                                foreach (XmlNode trackNode in sortList.Values)
                                {
                                    XmlNode attrib1 = trackNode.Attributes["number"];
                                    trackId = Int32.Parse(attrib1.Value);
                                    attrib1 =
                                        trackNode.Attributes["albumId"];
                                    albumId = Int32.Parse(attrib1.Value);

                                    XmlNode trackNode1 =
                                        XmlHelper.AddChildNode(trackListNode, "Track");
                                    XmlHelper.AddAttribute(trackNode1, "albumId", albumId.ToString());
                                    XmlHelper.AddAttribute(trackNode1, "number", trackId.ToString());

                                }
                            }
                        }
                // The command is sent even when no item element was added.
                apTunesInterface.ExecuteCommand(cmdDoc);


            }
            catch (Exception e)
            {
                LOG.Error("Error Adding Track To Playlist...", e);
            }
            return edit;
        }

        protected override DACPResponse PlaylistRemoveTrack(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();

            LOG.Debug("Remove Track From Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                int trackPosition =
                        Convert.ToInt32(edit.QueryParams[PROPERTY_CONTAINER_ITEM_ID]);

                // The client's position is one-based and the host index zero-based, so position 3
                // removes index 2.
                int trackIndex = trackPosition - 1;

                int playlistId = edit.PlaylistId;
                // The same access rule as PlaylistAddTrack; the position is parsed before the
                // check.
                if ((playlistId != getRequestListPlaylistId(device)) &&
                    (((playlistId == NOWPLAYING_PLAYLIST_ID) && onlyAdditionsToRequestList)
                    || !HasPlayControlPermissions(request)))
                    return null;

                XmlDocument cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"RemoveFromPlaylist\" />");
                if (playlistId != NOWPLAYING_PLAYLIST_ID)
                {
                    XmlNode playlistNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                    XmlHelper.AddAttribute(playlistNode, "playlistId", playlistId.ToString());
                }
                XmlNode indexNode =
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Index", trackIndex.ToString());
                apTunesInterface.ExecuteCommand(cmdDoc);
            }
            catch (Exception e)
            {
                LOG.Error("Error Adding Track To Playlist...", e);
            }
            return edit;
        }


        protected override DACPResponse PlaylistMoveTrack(HttpListenerRequest request)
        {
            string device = request.RemoteEndPoint.Address.ToString();

            LOG.Debug("Move Track in Playlist...");
            EditResponse edit = new EditResponse(request);
            try
            {
                string argumentString =
                        edit.QueryParams["edit-param.move-pair"];

                // "3,7" moves from 3 to 7; both numbers are passed to the host unchanged, with no
                // one-based to zero-based shift, and a single number does nothing.
                string[] argument = argumentString.Split(new char[] { ',' });
                if (argument.Length > 1)
                {
                    int itemFrom = Int32.Parse(argument[0]);
                    int itemTo = Int32.Parse(argument[1]);
                    int playlistId = edit.PlaylistId;
                    if ((playlistId != getRequestListPlaylistId(device)) &&
                        (((playlistId == NOWPLAYING_PLAYLIST_ID) && onlyAdditionsToRequestList)
                        || !HasPlayControlPermissions(request)))
                        return null;

                    XmlDocument cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"MoveTrackInPlaylist\" />");
                    if (playlistId != NOWPLAYING_PLAYLIST_ID)
                    {
                        XmlNode playlistNode =
                            XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                        XmlHelper.AddAttribute(playlistNode, "playlistId", playlistId.ToString());
                    }

                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Index", itemFrom.ToString());
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "DropIndex", itemTo.ToString());

                    apTunesInterface.ExecuteCommand(cmdDoc);
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error Moving Track in Playlist...", e);
            }
            return edit;
        }

        protected override DACPResponse GetNowPlaying(HttpListenerRequest request)
        {
            LOG.Debug("Getting now playing playlist...");
            TracksResponse tracksResponse = new TracksResponse(request);
            try
            {
                // The fixed now-playing id makes QueryPlayListTracks omit the Playlist element, so
                // the host's current list is returned.
                QueryPlayListTracks(tracksResponse, NOWPLAYING_PLAYLIST_ID);
            }
            catch (Exception e)
            {
                LOG.Error("Error Getting Tracks...", e);
            }
            return tracksResponse;
        }

        private void QueryPlayListTracks(
                 TracksResponse tracksResponse, int playlistId)
        {
            XmlDocument cmdDoc = new XmlDocument();
            cmdDoc.LoadXml("<ValneVelCommand id=\"GetPlaylist\" />");
            if (playlistId != NOWPLAYING_PLAYLIST_ID)
            {
                XmlNode plist =
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Playlist");
                XmlHelper.AddAttribute(plist, "playlistId", playlistId.ToString());
            }
            // The result is neither sorted nor cached nor capped by limitedUse, so the host's
            // order is kept.
            XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackInfoTypes",
                "Name,ArtistDisplay,Title,Length,Rating");
            XmlDocument rplDoc =
                    apTunesInterface.ExecuteCommand(cmdDoc);
            if (rplDoc != null)
            {
                XmlNodeList trackNodes =
                    rplDoc.GetElementsByTagName("Track");

                // albumId, number, Name and Length are required on every track, and any one
                // missing throws. The id and rating scaling match GetTracks.
                foreach (XmlNode trackNode in trackNodes)
                {
                    XmlNode attrib =
                            trackNode.Attributes["albumId"];
                    int albumId = Int32.Parse(attrib.Value);

                    attrib = trackNode.Attributes["number"];
                    int trackNumber = Int32.Parse(attrib.Value);

                    XmlNode subNode = trackNode.SelectSingleNode("Name");
                    string trackName = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("Title");
                    string trackAlbum = string.Empty;
                    if (subNode != null) trackAlbum = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("ArtistDisplay");
                    string trackArtist = string.Empty;
                    if (subNode != null) trackArtist = subNode.InnerText;
                    subNode = trackNode.SelectSingleNode("Length");
                    int trackDuration = Int32.Parse(subNode.InnerText);
                    subNode = trackNode.SelectSingleNode("Rating");
                    int rating = 0;
                    if (subNode != null) 
                    {
                        rating = Int32.Parse(subNode.InnerText);
                    }

                    tracksResponse.AddTrackNode(new TrackNode(
                        albumId * 1000 + trackNumber,
                        trackArtist,
                        trackAlbum,
                        trackName,
                        (ulong)albumId, trackDuration, (UInt16)trackNumber,
                        (byte)(rating * 10)));
                }
            }
        }

        /// <summary>
        /// Shared by GetTracks, QueueAllTracks, QueueOneTrack and PlaylistAddTrack, and it reads
        /// the query from any DACP response. An album-id list takes priority; otherwise a filter is
        /// chosen from name, artist, album, genre or composer.
        /// </summary>
        private SortedList<string, XmlNode> BuildTracksXML(DACPResponse tracksResponse)
        {
            SortedList<string, XmlNode> sortList = new SortedList<string, XmlNode>();

            XmlDocument cmdDoc = null;

            string albumIdList = tracksResponse.QueryParams["daap.songalbumid"];
            string artistName = tracksResponse.QueryParams[PROPERTY_ALBUMARTISTNAME];
            if (artistName == null)
                artistName = tracksResponse.QueryParams["daap.songartist"];
            string albumName = tracksResponse.QueryParams["daap.songalbum"];
            string genreName = tracksResponse.QueryParams["daap.songgenre"];
            string composerName = tracksResponse.QueryParams["daap.songcomposer"];
            string trackName = tracksResponse.QueryParams["dmap.itemname"];
            string itunesMedia = tracksResponse.QueryParams["com.apple.itunes.mediakind"];


            XmlDocument rplDoc;
            if (albumIdList != null)
            {
                // Returns the cached result when the same album id list is asked for again in the same sort.
                // Setting lastRequestedAlbumsTracksString to empty, as the rating setter does,
                // forces a fresh fetch so changed ratings show up.
                if (lastRequestedAlbumsTracksString == albumIdList + "|" + tracksResponse.GetQuerySort())
                    return lastRequestedAlbumsTracks;

                cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"GetAlbumTrackList\" />");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackInfoTypes",
                    "Name,ArtistDisplay,Title,Length,Rating");

                // A list like "12,15" becomes one Album element per id in a single command, and
                // the album path is not capped by limitedUse.
                string[] albums = albumIdList.Split(new char[] { ',' });
                foreach (string album in albums)
                {
                    XmlNode albumNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Album", String.Empty);
                    XmlHelper.AddAttribute(albumNode, "albumId", album);
                }
                rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                if (rplDoc != null)
                {
                    XmlNodeList albumsNodes =
                        rplDoc.GetElementsByTagName("Album");

                    foreach (XmlNode albumNode in albumsNodes)
                    {
                        XmlNode attrib = albumNode.Attributes["albumId"];
                        int albumId = Int32.Parse(attrib.Value);
                        XmlNodeList trackNodeList =
                            albumNode.SelectNodes("Track");
                        foreach (XmlNode trackNode in trackNodeList)
                        {
                            attrib = trackNode.Attributes["number"];
                            int trackNumber = Int32.Parse(attrib.Value);
                            XmlNode subNode = trackNode.SelectSingleNode("Name");
                            string songName = subNode.InnerText;
                            subNode = trackNode.SelectSingleNode("Title");
                            string trackAlbum = string.Empty;
                            if (subNode != null) trackAlbum = subNode.InnerText;
                            subNode = trackNode.SelectSingleNode("ArtistDisplay");
                            string trackArtist = string.Empty;
                            if (subNode != null) trackArtist = subNode.InnerText;

                            string key;
                            // Keys join the sort text with the composite id, e.g. album sort gives
                            // "Blue12005". The id keeps equal titles apart, and a repeated id
                            // makes Add throw.
                            switch (tracksResponse.GetQuerySort())
                            {
                                case "artist":
                                    key = trackArtist + (albumId * 1000 + trackNumber).ToString();
                                    break;
                                case "name":
                                    key = songName + (albumId * 1000 + trackNumber).ToString();
                                    break;
                                default: //"album"
                                    key = trackAlbum + (albumId * 1000 + trackNumber).ToString();
                                    break;
                            }
                            sortList.Add(key, trackNode);
                        }
                    }
                }
                // Stored after the host call, with a key such as "12,15|album".
                lastRequestedAlbumsTracksString = albumIdList + "|" + tracksResponse.GetQuerySort();
                lastRequestedAlbumsTracks = sortList;
                return sortList;
            }
            else
            {
                string type = null;
                string query = null;
                string itunesMediaAlbumType = null;
                // The track name wins over the other filters, and combined with an artist it
                // becomes an "All" search. Otherwise artist, album, genre and composer are tried
                // in that order.
                if (trackName != null)
                {
                    type = "Song";
                    query = trackName;
                    if (artistName != null)
                        type = "All";
                }
                else
                    if (artistName != null)
                    {
                        type = "Artist";
                        query = artistName;
                    }
                    else
                        if (albumName != null)
                        {
                            type = "Album";
                            query = albumName;
                        }
                        else
                            if (genreName != null)
                            {
                                type = "Genre";
                                query = genreName;
                            }
                            else
                                if (composerName != null)
                                {
                                    type = "Composer";
                                    query = composerName;
                                }

                // A matching media kind adds an album-type filter, and with no other filter it
                // searches all songs of that album type.
                if (itunesMedia != null)
                {
                    if (itunesMedia.StartsWith(ITUNES_MEDIAKIND_RENTALS) && (RentalsReplacer != null) && (RentalsReplacer != String.Empty))
                    {
                        itunesMediaAlbumType = RentalsReplacer;
                        if(type == null)
                        {
                            type = "Song";
                            query = "";
                        }
                    }
                    else
                        if (itunesMedia.StartsWith(ITUNES_MEDIAKIND_MUSICVIDEO) && (MusicVideoReplacer != null) && (MusicVideoReplacer != String.Empty))
                        {
                            itunesMediaAlbumType = MusicVideoReplacer;
                            if (type == null)
                            {
                                type = "Song";
                                query = "";
                            }
                        }
                        else
                            if (itunesMedia.StartsWith("2") && (MoviesReplacer != null) && (MoviesReplacer != String.Empty))
                            {
                                itunesMediaAlbumType = MoviesReplacer;
                                if (type == null)
                                {
                                    type = "Song";
                                    query = "";
                                }
                            }
                }
                // When no filter or media kind applied, the empty list is returned without a host
                // call.
                if (type != null)
                {
                    // The cache key joins query, type, album type and sort with '|'. If any of them is
                    // left out, a request that differs only in that part would get a stale result.
                    if (lastRequestedQueryTracksString == query + "|" + type + "|" + itunesMediaAlbumType + "|" + tracksResponse.GetQuerySort())
                        return lastRequestedQueryTracks;
                    cmdDoc = new XmlDocument();
                    cmdDoc.LoadXml("<ValneVelCommand id=\"QueryDatabase\" />");
                    XmlNode filterNode =
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "Filter");
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "TrackInfoTypes",
                        "Name,ArtistDisplay,Title,Length,Rating");
                    // "%love%" becomes a Contains search for "love" capped at 50 items; "%a%,%b%"
                    // becomes "a|b".
                    if (query.StartsWith("%") && query.EndsWith("%"))
                    {
                        string newQuery = query.Substring(1, query.Length - 2);
                        newQuery = newQuery.Replace("%,%", "|");
                        XmlHelper.AddAttribute(filterNode, "filterComparision", "Contains");
                        XmlHelper.AddChildNode(cmdDoc.FirstChild, "MaxItems", "50");
                        // The stripped text must be longer than 2 characters, e.g. "%ab%" returns
                        // an empty list; this early return skips the cache update.
                        if (newQuery.Length > 2)
                        {
                            filterNode.InnerText = newQuery;
                        }
                        else
                        {
                            return sortList;
                        }
                    }
                    else
                    {
                        XmlHelper.AddAttribute(filterNode, "filterComparision", "Matches");
                        filterNode.InnerText = query;
                    }
                    XmlHelper.AddAttribute(filterNode, "filterType", type);
                    XmlHelper.AddAttribute(filterNode, "resultType", "Track");
                    if(itunesMediaAlbumType != null) XmlHelper.AddAttribute(filterNode, "albumType", itunesMediaAlbumType);
                    rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);
                    if (rplDoc != null)
                    {
                        int count = 0;
                        XmlNodeList trackNodeList =
                            rplDoc.GetElementsByTagName("Track");

                        foreach (XmlNode trackNode in trackNodeList)
                        {
                            XmlNode attrib = trackNode.Attributes["albumId"];
                            int albumId = Int32.Parse(attrib.Value);
                            attrib = trackNode.Attributes["number"];
                            int trackNumber = Int32.Parse(attrib.Value);
                            XmlNode subNode = trackNode.SelectSingleNode("Name");
                            string songName = subNode.InnerText;
                            subNode = trackNode.SelectSingleNode("Title");
                            string trackAlbum = string.Empty;
                            if (subNode != null) trackAlbum = subNode.InnerText;
                            subNode = trackNode.SelectSingleNode("ArtistDisplay");
                            string trackArtist = string.Empty;
                            if (subNode != null) trackArtist = subNode.InnerText;

                            string key;
                            switch (tracksResponse.GetQuerySort())
                            {
                                case "artist":
                                    key = trackArtist + (albumId * 1000 + trackNumber).ToString();
                                    break;
                                case "name":
                                    key = songName + (albumId * 1000 + trackNumber).ToString();
                                    break;
                                default: //"album"
                                    key = trackAlbum + (albumId * 1000 + trackNumber).ToString();
                                    break;
                            }
                            // Keys follow the same rule as the album path; limited mode keeps the
                            // first 10 tracks.
                            sortList.Add(key, trackNode);
                            count++;

                            if ((limitedUse) && (count >= 10))
                            {
                                break;
                            }
                        }
                    }
                    // The cache key joins query, type, album type and sort, e.g. "love|Song||name"
                    // when no album type applies.
                    lastRequestedQueryTracksString = query + "|" + type + "|" + itunesMediaAlbumType + "|" + tracksResponse.GetQuerySort();
                    lastRequestedQueryTracks = sortList;
                }
                return sortList;
            }
        }

        /// <summary>
        /// Used only by GetAlbums. It sends one QueryDatabase with an album result type and returns
        /// the albums sorted by album or artist.
        /// </summary>
        private SortedList<string, XmlNode> BuildAlbumsXML(AlbumsResponse albumsResponse)
        {
            SortedList<string, XmlNode> sortList = new SortedList<string, XmlNode>();

            XmlDocument cmdDoc = null;

            string artistName = albumsResponse.QueryParams[PROPERTY_ALBUMARTISTNAME];
            if (artistName == null)
                artistName = albumsResponse.QueryParams["daap.songartist"];
            string albumName = albumsResponse.QueryParams["daap.songalbum"];
            string genreName = albumsResponse.QueryParams["daap.songgenre"];
            string composerName = albumsResponse.QueryParams["daap.songcomposer"];

            string type = null;
            string query = null;
            // Artist, album, genre and composer are tried in that order, and with none of them,
            // all albums are matched against an empty query.
            if (artistName != null)
            {
                type = "Artist";
                query = artistName;
            }
            else
                if (albumName != null)
                {
                    type = "Album";
                    query = albumName;
                }
                else
                    if (genreName != null)
                    {
                        type = "Genre";
                        query = genreName;
                    }
                    else
                        if (composerName != null)
                        {
                            type = "Composer";
                            query = composerName;
                        }

            if (type == null)
            {
                type = "Album";
                query = string.Empty;
            }

            if (type != null)
            {
                cmdDoc = new XmlDocument();
                cmdDoc.LoadXml("<ValneVelCommand id=\"QueryDatabase\" />");
                XmlNode filterNode =
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "Filter");
                XmlHelper.AddChildNode(cmdDoc.FirstChild, "AlbumInfoTypes",
                    "ArtistDisplay,Title,NumberOfTracks,Genre,MediaType");
                // The Contains handling matches BuildTracksXML: outer '%' stripped, "%,%" joined
                // as '|', at most 50 items, and an empty list when 2 or fewer characters remain.
                if (query.StartsWith("%") && query.EndsWith("%"))
                {
                    string newQuery = query.Substring(1, query.Length - 2);
                    newQuery = newQuery.Replace("%,%", "|");
                    XmlHelper.AddAttribute(filterNode, "filterComparision", "Contains");
                    XmlHelper.AddChildNode(cmdDoc.FirstChild, "MaxItems", "50");
                    if (newQuery.Length > 2)
                    {
                        filterNode.InnerText = newQuery;
                    }
                    else
                    {
                        return sortList;
                    }
                }
                else
                {
                    XmlHelper.AddAttribute(filterNode, "filterComparision", "Matches");
                    filterNode.InnerText = query;
                }
                XmlHelper.AddAttribute(filterNode, "filterType", type);
                XmlHelper.AddAttribute(filterNode, "resultType", "Album");
                XmlDocument rplDoc = apTunesInterface.ExecuteCommand(cmdDoc);

                if (rplDoc != null)
                {
                    int count = 0;
                    XmlNodeList albumNodeList =
                        rplDoc.GetElementsByTagName("Album");

                    foreach (XmlNode albumNode in albumNodeList)
                    {
                        XmlNode attrib = albumNode.Attributes["albumId"];
                        int albumId = Int32.Parse(attrib.Value);
                        XmlNode subNode = albumNode.SelectSingleNode("Title");
                        string albumTitle = string.Empty;
                        if (subNode != null) albumTitle = subNode.InnerText;
                        subNode = albumNode.SelectSingleNode("ArtistDisplay");
                        string albumArtist = string.Empty;
                        if (subNode != null) albumArtist = subNode.InnerText;
                        if (albumTitle == string.Empty) albumTitle = "-";
                        // Only the key gets the A/B prefix that puts letter-initial titles first;
                        // the node is unchanged, so GetAlbums still shows the real title.
                        if (Char.IsLetter(albumTitle[0])) albumTitle = "A" + albumTitle;
                        else albumTitle = "B" + albumTitle;
                        string key;
                        // Artist sort keys are artist, prefixed title and id, e.g. "BandAHello7";
                        // album sort drops the artist. Limited mode keeps the first 10.
                        switch (albumsResponse.GetQuerySort())
                        {
                            case "artist":
                                key = albumArtist + albumTitle + albumId.ToString();
                                break;
                            default: //"album"
                                key = albumTitle + albumId.ToString();
                                break;
                        }
                        sortList.Add(key, albumNode);
                        count++;

                        if ((limitedUse) && (count >= 10))
                        {
                            break;
                        }
                    }
                }
            }
            return sortList;
        }
        #endregion
    }
    #endregion
}
