using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using LookupExtensions;

namespace VisualizationExtensions
{
  /// <summary>
  /// One song video or promotion clip played in a visualizer's window. Init (or InitPromoVideo)
  /// announces it to the windows; the media fader of this visualizer's window builds the
  /// MediaContainer, and every later call goes to that container. Times are in seconds.
  /// </summary>
  [ComVisible(true)]
  [Guid("4AE16A92-E122-4BAF-BB35-EA89E1BE8467")]
  [ClassInterface(ClassInterfaceType.None)]
  public class MediaPlayerContext : IMediaPlayerContext
  {
    private Visualizer visualizer;
    private MediaContainer mediaContainer;
    private bool finished = false;

    public event EventHandler OnFinished;

    public MediaPlayerContext(Visualizer visualizer)
    {
      this.visualizer = visualizer;
      Balance = 0;
      CurrentFadeInTime = TimeSpan.Zero;
    }

    public Visualizer Visualizer
    {
      get { return visualizer; }
    }

    public string FileName { get; private set; }

    public double Volume { get; private set; }

    public double Balance { get; private set; }

    public TimeSpan CurrentFadeInTime { get; private set; }

    /// <summary>
    /// Set by the media fader once it holds the clip.
    /// </summary>
    public MediaContainer MediaContainer
    {
      get { return mediaContainer; }
      set { mediaContainer = value; }
    }

    /// <summary>
    /// Raises OnFinished the first time it is set.
    /// </summary>
    public bool Finished
    {
      get { return finished; }
      set
      {
        if (value && !finished)
        {
          finished = true;
          if (OnFinished != null)
            OnFinished(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Makes this the window's main media; its MainMediaElement fader loads it.
    /// </summary>
    public bool Init(string fileName, double vol)
    {
      Log.Info(string.Format("MediaPlayerContext Init: {0}", fileName));
      if (string.IsNullOrEmpty(fileName))
        return false;
      FileName = fileName;
      Volume = vol;
      PlayerInfo.Instance.CurrentMediaPlayerContext = this;
      PlayerInfo.RaiseUpdated(UpdateReason.MainMediaChanged);
      return true;
    }

    /// <summary>
    /// Makes this the scheduled promotion clip, which the PromoMediaElement fader loads and
    /// PromoInfo then plays.
    /// </summary>
    public void InitPromoVideo(string fileName, double vol)
    {
      Log.Info(string.Format("MediaPlayerContext InitPromoVideo: {0}", fileName));
      FileName = fileName;
      Volume = vol;
      PlayerInfo.Instance.PromoInfo.ScheduledMedia = this;
      PlayerInfo.RaiseUpdated(UpdateReason.PromoMediaChanged);
    }

    public void Finish(double fadeTime)
    {
      if (mediaContainer != null)
        mediaContainer.FadeOut(TimeSpan.FromSeconds(fadeTime));
      else
        Finished = true;
    }

    public double GetPos()
    {
      return mediaContainer != null ? mediaContainer.GetPos() : 0.0;
    }

    public double GetLen()
    {
      return mediaContainer != null ? mediaContainer.GetLen() : 0.0;
    }

    public void SetPos(double pos)
    {
      if (mediaContainer != null)
        mediaContainer.SetPos(pos);
    }

    /// <summary>
    /// The fader fades the clip in over this time once it runs.
    /// </summary>
    public void Play(double fadeInTime)
    {
      CurrentFadeInTime = TimeSpan.FromSeconds(fadeInTime);
      if (mediaContainer != null)
        mediaContainer.Play();
    }

    public void Pause()
    {
      if (mediaContainer != null)
        mediaContainer.Pause();
    }

    public void Stop()
    {
      if (mediaContainer != null)
        mediaContainer.Stop();
    }

    public void SetVolume(double vol)
    {
      Volume = vol;
      if (mediaContainer != null)
        mediaContainer.SetVolume(vol);
    }

    public void SetBalance(double bal)
    {
      Balance = bal;
      if (mediaContainer != null)
        mediaContainer.SetBalance(bal);
    }

    public void SetStretch(StretchType stretch)
    {
      if (mediaContainer != null)
        mediaContainer.SetStretch((Stretch)Enum.Parse(typeof(Stretch), stretch.ToString()));
    }

    /// <summary>
    /// A clip no fader took (none in the layout, or hidden) counts as stopped.
    /// </summary>
    public bool IsStopped()
    {
      if (finished || mediaContainer == null)
        return true;
      MediaContentState state = mediaContainer.MediaContentState;
      return state == MediaContentState.MediaEnded || state == MediaContentState.MediaFailed;
    }
  }
}
