/*
 * Keeps the promotional text and media state for one attached Visualizer and pushes every change
 * to it. Two PresentationPlayers drive it: text-player state changes pick the shown text from
 * InstantText or the active text element, and media-player state changes finish the current media,
 * then launch the next after a 500 ms DispatcherTimer delay. Visibility and Text setters raise
 * PropertyChanged and call the visualizer's UpdateVisibility or its window's Update. Layout and
 * presentation data are loaded from, or created under, PromotionsPath, so that path must be set
 * before LoadLayoutData and LoadPresentationData.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;

namespace VisualizationExtensions
{
    [ComVisible(false)]
    public class PromoInfo : INotifyPropertyChanged
    {
        #region PromoInfo management
        private Visualizer promoVisualizer;
        /// <summary>
        /// Detaches from the current visualizer and attaches the new one; passing the one already
        /// attached does nothing. The flags are reset through their fields, so they raise no
        /// PropertyChanged and no per-property refresh, and the old visualizer gets one
        /// UpdateVisibility at the end. Text is cleared through its setter while the old visualizer
        /// is still attached, so the old window gets the PromoTextChanged update.
        /// </summary>
        public void SetVisualizer(Visualizer visualizer)
        {
            if (visualizer == promoVisualizer)
                return;
            StopMediaPresentation();
            StopTextPresentation();
            textVisible = false;
            scheduledMediaVisible = false;
            logoImageVisible = true;
            Text = null;
            ScheduledMedia = null;
            if (promoVisualizer != null)
                promoVisualizer.UpdateVisibility();
            promoVisualizer = visualizer;
        }
        #endregion

        #region INotifyPropertyChanged implementation


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises PropertyChanged with the given property name; with no subscribers nothing
        /// happens.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        #endregion

        #region Text controlling
        private bool textVisible = false;
        public bool TextVisible
        {
            get
            {
                return textVisible;
            }

            // Only DetermineCurrentText and SetVisualizer change this, keeping it consistent with
            // Text.
            private set
            {
                // Assigning the current value neither notifies nor refreshes the visualizer.
                if (textVisible != value)
                {

                    textVisible = value;
                    NotifyPropertyChanged("TextVisible");

                    /// apply changes...
                    if (promoVisualizer != null)
                        promoVisualizer.UpdateVisibility();
                }
            }
        }
        #endregion

        #region ScheduledMedia controlling
        private bool scheduledMediaVisible = false;
        public bool ScheduledMediaVisible
        {
            get
            {
                return scheduledMediaVisible;
            }

            // Set only by MediaPlayerStateChanged; cleared directly by SetVisualizer.
            private set
            {
                if (scheduledMediaVisible != value)
                {

                    scheduledMediaVisible = value;
                    NotifyPropertyChanged("ScheduledMediaVisible");

                    /// apply changes...
                    if (promoVisualizer != null)
                        promoVisualizer.UpdateVisibility();

                }
            }
        }
        #endregion

        #region LogoImage controlling
        private bool logoImageVisible = false;
        public bool LogoImageVisible
        {
            get
            {
                return logoImageVisible;
            }

            // The only public visibility setter, so callers can show or hide the logo; like the
            // others it is a no-op when the value does not change.
            set
            {
                if (logoImageVisible != value)
                {

                    logoImageVisible = value;
                    NotifyPropertyChanged("LogoImageVisible");

                    /// apply changes...
                    if (promoVisualizer != null)
                        promoVisualizer.UpdateVisibility();
                }
            }
        }
        #endregion

        #region Outside accessible properties
        private string text;
        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                // Strings compare by value, so assigning equal text does not refresh the window.
                // Changes reach the window through Update, and a layout's binding to Text through
                // PropertyChanged.
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");
                    if (promoVisualizer != null)
                        promoVisualizer.PresentationWindow.Update(UpdateReason.PromoTextChanged);
                }
            }
        }

        private MediaPlayerContext scheduledMedia;
        public MediaPlayerContext ScheduledMedia
        {
            get
            {
                return scheduledMedia;
            }

            // Plain assignment: it raises no PropertyChanged, does not finish the media it
            // replaces and does not detach its OnFinished handler.
            set
            {
                scheduledMedia = value;
            }
        }

        public string PromotionsPath
        {
            get
            {
                return promotionsPath;
            }

            set
            {
                promotionsPath = value;
            }
        }

        public LayoutProperties PromoLayoutProperties
        {
            get
            {
                return promoLayoutProperties;
            }

            private set
            {
                // Notifies only when the assigned value differs from the stored one.
                if (promoLayoutProperties != value)
                {
                    promoLayoutProperties = value;

                    NotifyPropertyChanged("PromoLayoutProperties");
                }
            }
        }

        public Presentation MediaPresentation
        {
            // These delegate to the players, so assigning a presentation hands it directly to the
            // player that runs it.
            get { return mediaPlayer.Presentation; }
            private set { mediaPlayer.Presentation = value; }
        }
        public Presentation TextPresentation
        {
            get { return textPlayer.Presentation; }
            private set { textPlayer.Presentation = value; }
        }
        #endregion

        #region Management of presentation
        private PresentationPlayer mediaPlayer = new PresentationPlayer();
        private PresentationPlayer textPlayer = new PresentationPlayer();

        private PromoLayoutManager promoLayoutManager = new PromoLayoutManager();

        /// <summary>
        /// The DispatcherTimer binds to the dispatcher of the constructing thread, so construct
        /// this on the thread that owns the visualizer's UI.
        /// </summary>
        public PromoInfo()
        {
            mediaPlayer.OnStateChanged += MediaPlayerStateChanged;
            textPlayer.OnStateChanged += TextPlayerStateChanged;

            launchTimer = new DispatcherTimer();
            launchTimer.Tick += LaunchTimer_Tick;
        }

        public void StartMediaPresentation()
        {
            mediaPlayer.Start();
        }

        public void StopMediaPresentation()
        {
            mediaPlayer.Stop();
        }

        public void StartTextPresentation()
        {
            textPlayer.Start();
        }

        public void StopTextPresentation()
        {
            textPlayer.Stop();
        }
        /// <summary>
        /// Runs on each media-player state change. The current media is finished with 0.5 passed to
        /// Finish and dropped before anything new is scheduled.
        /// </summary>
        private void MediaPlayerStateChanged(object sender, EventArgs args)
        {
            if (ScheduledMedia != null)
                ScheduledMedia.Finish(0.5);
            ScheduledMedia = null;
            if (mediaPlayer.ActivePresentationElement != null)
            {
                ScheduledMediaVisible = true;

                // Media is not created at once; the timer waits 500 ms, then LaunchTimer_Tick
                // builds it.
                launchTimer.Interval = TimeSpan.FromMilliseconds(500);
                launchTimer.Start();
            }
            else
            { 
                ScheduledMediaVisible = false;
                // Stopping the timer here keeps a pending launch from firing after the element has
                // ended.
                launchTimer.Stop();
            }
        }

        /// <summary>
        /// Events from contexts that are no longer ScheduledMedia are ignored, so a replaced clip
        /// cannot advance the media player.
        /// </summary>
        private void ScheduledMedia_OnFinished(object sender, EventArgs e)
        {
            if (sender == ScheduledMedia)
                mediaPlayer.HandleMediaFinished();
        }

        #endregion

        #region Instant text management...
        private string instantText;
        public string InstantText
        {
            get
            {
                return instantText;
            }

            // Any change re-runs DetermineCurrentText, which may change Text and TextVisible at
            // once.
            set
            {
                if (instantText != value)
                {
                    instantText = value;
                    DetermineCurrentText();
                }
            }
        }

        private bool instantTextPrecedes;
        public bool InstantTextPrecedes
        {
            get
            {
                return instantTextPrecedes;
            }

            set
            {
                if (instantTextPrecedes != value)
                {
                    instantTextPrecedes = value;
                    DetermineCurrentText();
                }
            }
        }

        private void TextPlayerStateChanged(object sender, EventArgs args)
        {
            DetermineCurrentText();
        }

        /// <summary>
        /// Picks the shown text by priority. If InstantTextPrecedes is true and InstantText is
        /// non-empty, it wins; otherwise the active text element wins and InstantText is the
        /// fallback. Example: InstantText "Sale", InstantTextPrecedes false, active element
        /// "Welcome" gives "Welcome"; when the element goes null it gives "Sale". Null and empty
        /// InstantText count alike as absent.
        /// </summary>
        private void DetermineCurrentText()
        {
            if (instantText != null && instantText != string.Empty && instantTextPrecedes)
            {
                Text = instantText;
                TextVisible = true;
            }
            else
            {
                PresentationElement activeTextElement = textPlayer.ActivePresentationElement;
                if (activeTextElement != null)
                {
                    Text = activeTextElement.Text;
                    TextVisible = true;
                }
                else if (instantText != null && instantText != string.Empty)
                {
                    Text = instantText;
                    TextVisible = true;
                }
                else
                {
                    // With nothing to show, Text becomes null and the text area is hidden.
                    Text = null;
                    TextVisible = false;
                }
            }
        }
        #endregion

        #region Layout properties management...
        /// <summary>
        /// Relative path appended directly to promotionsPath, so that path needs a trailing
        /// separator: "D:\Promo\" yields "D:\Promo\Definitions\LayoutProperties.xml".
        /// </summary>
        public const string cLayoutPropertiesFilename = @"Definitions\LayoutProperties.xml";
        #endregion

        #region Presentation properties management...

        public const string cMediaPresentationFilename = @"Definitions\MediaPresentation.xml";
        public const string cTextPresentationFilename = @"Definitions\TextPresentation.xml";
        #endregion

        private DispatcherTimer launchTimer;
        /// <summary>
        /// One-shot: the timer stops first, so each media state change launches at most one
        /// context.
        /// </summary>
        private void LaunchTimer_Tick(object sender, EventArgs e)
        {
            launchTimer.Stop();

            PresentationElement activePresentationElement = mediaPlayer.ActivePresentationElement;
            // The player may have ended the element during the delay; then there is nothing to launch.
            if (activePresentationElement == null)
                return;

            // Requires an attached visualizer; promoVisualizer is used without a null check here.
            MediaPlayerContext mediaPlayerContext = promoVisualizer.CreateMediaPlayerContext();
            mediaPlayerContext.OnFinished += ScheduledMedia_OnFinished;
            // The file path is a plain concatenation, so PresentationPath must end with a
            // separator, e.g. "C:\Promo\" plus "clip.mp4"; 0 is passed as InitPromoVideo's second
            // argument.
            mediaPlayerContext.InitPromoVideo(mediaPlayer.Presentation.PresentationPath + activePresentationElement.MediaFileName,
                0);
            if (ScheduledMedia != null)
                ScheduledMedia.Play(0.5);
        }

        /// <summary>
        /// Loads the layout file if it exists under promotionsPath, otherwise creates new
        /// properties for that location; either way PromoLayoutProperties is replaced and notified.
        /// </summary>
        public void LoadLayoutData()
        {
            if (File.Exists(promotionsPath + cLayoutPropertiesFilename))
                PromoLayoutProperties = promoLayoutManager.LoadLayoutProperties(promotionsPath, cLayoutPropertiesFilename);
            else
                PromoLayoutProperties = promoLayoutManager.CreateLayoutProperties(promotionsPath, cLayoutPropertiesFilename);
        }

        /// <summary>
        /// Each presentation is loaded or created on its own, so one file may exist while the other
        /// is created. The results go straight into the players through MediaPresentation and
        /// TextPresentation.
        /// </summary>
        public void LoadPresentationData()
        {
            if (File.Exists(promotionsPath + cMediaPresentationFilename))
                MediaPresentation = PresentationManager.Instance.LoadPresentation(promotionsPath, cMediaPresentationFilename);
            else
                MediaPresentation = PresentationManager.Instance.CreatePresentation(promotionsPath, cMediaPresentationFilename);
            if (File.Exists(promotionsPath + cTextPresentationFilename))
                TextPresentation = PresentationManager.Instance.LoadPresentation(promotionsPath, cTextPresentationFilename);
            else
                TextPresentation = PresentationManager.Instance.CreatePresentation(promotionsPath, cTextPresentationFilename);
        }

        /// <summary>
        /// Writes back whatever PromoLayoutProperties holds; call LoadLayoutData first so it is
        /// set.
        /// </summary>
        public void SaveLayoutData()
        {
            promoLayoutManager.SaveLayoutProperties(PromoLayoutProperties);
        }

        /// <summary>
        /// Saves both presentations through PresentationManager.Instance, media before text.
        /// </summary>
        public void SavePresentationData()
        {
            PresentationManager.Instance.SavePresentation(MediaPresentation);
            PresentationManager.Instance.SavePresentation(TextPresentation);
        }

        private string promotionsPath;
        private LayoutProperties promoLayoutProperties;
    }
}
