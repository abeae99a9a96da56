using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.Threading;

namespace RemoteExtensions
{
    /// <summary>
    /// Class that implements iAPTunesInterface and exposes methods of the APTunesInterface.
    /// UI or plugin technic independent.
    /// </summary>
    [GuidAttribute("31E0C539-EE08-4FF0-975D-D6389EF347A4")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class APTunesInterface : IAPTunesInterface
    {
        #region fields & constants

        /// <summary>
        /// the Unicode window handle which belongs to APTunes implementation
        /// </summary>
        public IntPtr wHandle = IntPtr.Zero;

        /// <summary>
        /// flag indicating whether APTunesInterface is closed. All requests to the interface are then ignored.
        /// </summary>
        private static bool closed = false;

        /// <summary>
        /// signal for the synchronization between request and reply
        /// </summary>
        public static AutoResetEvent messageSignal = new AutoResetEvent(false);
        
        /// <summary>
        /// lock for request part synchonization
        /// </summary>
        private static object lockObjectCommand = new Object();

        /// <summary>
        /// lock for updating the devicelists used in the user interface
        /// </summary>
        private static object lockObjectDeviceList = new Object();

        /// <summary>
        /// command for the current request
        /// </summary>
        private string currentCommand;

        /// <summary>
        /// list of paired devices
        /// </summary>
        private string pairingDeviceList;

        /// <summary>
        /// list of connected devices
        /// </summary>
        private string connectedDeviceList;

        /// <summary>
        /// status of the server
        /// </summary>
        private string status;

        /// <summary>
        /// the server handling the remote requests
        /// </summary>
        private APTunesServer apTunesServer;

        #region Win32Stuff

        private const int WM_USER = 1024;

        /// <summary>
        /// Private message id in the WM_USER range, 1024 + 20 = 1044. The player's window procedure
        /// must handle this id; wParam says which request is meant (0 pairing list, 1 command, 2
        /// connected list).
        /// </summary>
        private const int WM_TUNESREMOTE_EVENT = WM_USER + 20;
        #endregion

        #endregion

        #region methods

        /// <summary>
        /// constructor
        /// </summary>
        public APTunesInterface()
        {
        }
        
        #region Win32Stuff
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        #endregion

        /// <summary>
        /// Returns the command for a request towards the BTP
        /// </summary>
        public string CurrentCommand
        {
            // Read by the player while handling the wParam 1 message. It holds the inner XML of
            // the last command sent.
            get { return currentCommand; }
        }

        /// <summary>
        /// Returns the list of paired devices to the ValneVel
        /// </summary>
        public string PairingDeviceList
        {
            get { return pairingDeviceList; }
        }

        /// <summary>
        /// Returns the list of devices connected to the ValneVel
        /// </summary>
        public string ConnectedDeviceList
        {
            get { return connectedDeviceList; }
        }

        /// <summary>
        /// (Re)initializes the interface for usage. 
        /// </summary>
        /// <param name="wHandle">unicode window handle of the guest application (e.g. ValneVel) that uses the DLL</param>
        /// <param name="logFile">the filename of the log file</param>
        /// <param name="code">4-digit code for pairing the devices</param>
        public void Init(IntPtr wHandle, string logFile, string code)
        {
            // closed is static, so it is shared by all instances. Once set, every instance ignores
            // Init and the other guarded calls for the life of the process.
            if (closed) return;
            this.wHandle = wHandle;
            apTunesServer = new APTunesServer();
            apTunesServer.Init(this, logFile, code);
            // If the server failed to start, the interface closes for good and later Init calls
            // return at once.
            if (apTunesServer.IsStarted == false)
            {
                // seems to be already initialized
                closed = true;
            }
        }

        /// <summary>
        /// Stops the interface
        /// </summary>
        public void Shutdown()
        {
            if (closed) return;
            if (apTunesServer != null)
            {
                // closed is set before the signal so a request waiting in ExecuteCommand sees it
                // after waking and returns null.
                closed = true;
                messageSignal.Set();
                apTunesServer.Shutdown();
            }
        }

        /// <summary>
        /// Enables or disables the pairing with new devices
        /// </summary>
        /// <param name="serviceName">servicename used for pairing</param>
        public void StartPairing(string serviceName)
        {
            if (closed) return;
            if (apTunesServer != null)
            {
                apTunesServer.StartPairing(serviceName);
            }
        }

        /// <summary>
        /// Executes a command and returns the result
        /// </summary>
        /// <param name="command">a <paramref name="command"/> for getting a BTP XML command reply</param>
        /// <returns>a BTP XML command reply or null</returns>
        internal XmlDocument ExecuteCommand(XmlDocument command)
        {
            if (closed) return null;
            // Without a window handle from Init, no message can reach the player, and the method
            // returns null.
            if (wHandle != IntPtr.Zero)
            {
                string resultString;

                // Only one command is in flight at a time, because currentCommand and
                // lastReceivedReply are single shared slots.
                lock (lockObjectCommand)
                {
                    // A reply that came after its command timed out, or a message that answered
                    // no command, must not count as this command's reply.
                    messageSignal.Reset();
                    // value only used by apTUnes implementation, NOT as parameter with cross-thread
                    currentCommand = command.InnerXml;

                    // SendMessage blocks until the player's window procedure returns, so
                    // currentCommand must be assigned before this call. The player reads it
                    // through CurrentCommand and answers later via HandleNotification.
                    SendMessage(wHandle, WM_TUNESREMOTE_EVENT, 1, 0);

                    // wait for results from APTunesCOM_Impl implementation
                    bool receivedMessage = messageSignal.WaitOne(new TimeSpan(0, 1, 0));
                    // Shutdown sets the signal to wake this waiter, so closed is checked before
                    // the reply is used.
                    if (closed) return null;
                    if (receivedMessage)
                    {
                        resultString = lastReceivedReply;
                    }
                    else
                    {
                        // interrupted
                        resultString = String.Empty;
                    }
                }
                // process result 
                if (resultString != null && resultString != String.Empty)
                {
                    XmlDocument doc = new XmlDocument();
                    // A reply that is not well-formed XML makes LoadXml throw an XmlException,
                    // which is not caught here.
                    doc.LoadXml(resultString);
                    return doc;
                }
            }

            // no result because of failed command, "server busy" or timeout
            return null;
        }

        /// <summary>
        /// Updates the device list with paired devices in the UI (ValneVel)
        /// </summary>
        /// <param name="pairingDeviceList">list with paired devices to be updated in the UI</param>
        internal void UpdatePairingDeviceList(string pairingDeviceList)
        {
            if (closed) return;
            if (wHandle != IntPtr.Zero)
            {
                // Both list updates share this lock, so only one list field is written and
                // announced at a time.
                lock (lockObjectDeviceList)
                {
                    // update the pairingDeviceList - can not be passed as parameter by cross-thread
                    APTunesServer.LOG.Info("Update pairing devicelist in ValneVel: " + pairingDeviceList);
                    // Stored before SendMessage because the player reads it back through
                    // PairingDeviceList during that synchronous call.
                    this.pairingDeviceList = pairingDeviceList;
                    SendMessage(wHandle, WM_TUNESREMOTE_EVENT, 0, 0);
                }
            }
        }

        /// <summary>
        /// Updates the list with connected remotes in the UI (ValneVel)
        /// </summary>
        /// <param name="connectedDeviceList">list with connected devices to be updated in the UI</param>
        internal void UpdateConnectedDeviceList(string connectedDeviceList)
        {
            if (closed) return;
            if (wHandle != IntPtr.Zero)
            {
                lock (lockObjectDeviceList)
                {
                    // update the connectedDeviceList - can not be passed as parameter by cross-thread
                    APTunesServer.LOG.Info("Update connected devicelist in ValneVel: " + connectedDeviceList);
                    // Stored before SendMessage because the player reads it back through
                    // ConnectedDeviceList during that synchronous call.
                    this.connectedDeviceList = connectedDeviceList;
                    SendMessage(wHandle, WM_TUNESREMOTE_EVENT, 2, 0);
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Status of server (end result from last operation).
        /// </summary>
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// fill artist tag if it is not available
        /// </summary>
        public string ComposerReplacer
        {
            // Getters are not guarded by closed and go straight to apTunesServer, so Init must
            // have run first.
            get { return apTunesServer.ComposerReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.ComposerReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "music videos"
        /// </summary>
        public string MusicVideoReplacer
        {
            get { return apTunesServer.MusicVideoReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.MusicVideoReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "movies"
        /// </summary>
        public string MoviesReplacer
        {
            get { return apTunesServer.MoviesReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.MoviesReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "rentals"
        /// </summary>
        public string RentalsReplacer
        {
            get { return apTunesServer.RentalsReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.RentalsReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "audiobooks"
        /// </summary>
        public string AudioBooksReplacer
        {
            get { return apTunesServer.AudioBooksReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.AudioBooksReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "itunesu"
        /// </summary>
        public string ITunesUReplacer
        {
            get { return apTunesServer.ITunesUReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.ITunesUReplacer = value;
            }
        }

        /// <summary>
        /// replacement string if album name is missing for track in folder "podcasts"
        /// </summary>
        public string PodCastsReplacer
        {
            get { return apTunesServer.PodCastsReplacer; }
            set
            {
                if (closed) return;
                apTunesServer.PodCastsReplacer = value;
            }
        }

        #region settings

        /// <summary>
        /// Settings option for only showing additions to the requestList, other stuff
        /// on request list (such as tracks already playing from playlists) is not updated
        /// </summary>
        public bool OnlyAdditionsToRequestList
        {
            // Unlike the setter, this getter reads the server even after the interface is closed.
            get { return apTunesServer.SettingOnlyAdditionsToRequestList; }
            set
            {
                if (closed) return;
                apTunesServer.SettingOnlyAdditionsToRequestList = value;
            }
        }

        /// <summary>
        /// Disables the possibility to delete a playlist
        /// </summary>
        public bool DisablePlaylistDelete
        {
            get { return apTunesServer.DisablePlaylistDelete; }
            set
            {
                if (closed) return;
                apTunesServer.DisablePlaylistDelete = value;
            }
        }

        /// <summary>
        /// Hides the playlists from view
        /// </summary>
        public bool HidePlaylists
        {
            get { return apTunesServer.HidePlaylists; }
            set
            {
                if (closed) return;
                apTunesServer.HidePlaylists = value;
            }
        }
        #endregion

        /// <summary>
        /// Play control is handled by APTunes
        /// </summary>
        public void SetPlayControlPermissions(Permission permission, string device)
        {
            // This call is not checked against closed and needs Init to have created
            // apTunesServer.
            apTunesServer.SetPlayControlPermissions(permission, device);
        }

        #endregion

        #region receive notification

        /// <summary>
        /// last received reply, used by APTunesInterface from APTunes application thread
        /// </summary>
        private static string lastReceivedReply;

        /// <summary>
        /// called from APTunes implementation
        /// </summary>
        public void HandleNotification(string receivedXmlString)
        {
            if (closed) return;
            // Notifications and now-playing info are passed to the server unsolicited. Every other
            // message counts as the reply to the pending ExecuteCommand.
            if (receivedXmlString.Contains("id=\"Notification\"")
                || receivedXmlString.Contains("id=\"GetNowPlayingInfo\""))
            {
                if (receivedXmlString != null && receivedXmlString != String.Empty)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(receivedXmlString);
                    apTunesServer.HandleNotification(doc);
                }
            }
            else
            {
                // only reply is forwarded (and result for currentState)
                lastReceivedReply = receivedXmlString;
                // lastReceivedReply is assigned before Set so the woken ExecuteCommand reads the
                // new reply.
                messageSignal.Set();
            }
        }

        #endregion
    }
}
