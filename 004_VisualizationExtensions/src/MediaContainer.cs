/*
 * Wraps one video in a content control that is added to a host panel and shown through a data
 * template, whose ExtendedMediaElement registers itself back here; opacity and volume are faded in
 * and out with storyboards. A container moves from Initializing to MediaOpened once the element
 * has opened and rewound, and then to Running on the first Play, which raises Running. Failure or
 * end set MediaFailed or MediaEnded and mark any player context finished. Play, Pause, Stop and
 * SetPos called while still Initializing are stored and replayed when the media opens. FadeOut, or
 * a zero-length cut, ends in Finish, which raises Finished so the owner can remove and dispose the
 * container.
 */
using LookupExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VisualizationExtensions
{
  /* 
   *  This contains the content template (normally the content presenter), the -
   *  MediaElement and fade in/out Storyboards
   */
  [System.Runtime.InteropServices.ComVisible(false)]
  public class MediaContainer : ContentControl, IDisposable
  {
    private ExtendedMediaElement mediaElement;   // Actual video player
    private MediaPlayerContext mediaPlayerContext;  // Where to notify of state changes
    private Storyboard fadeInStoryBoard;
    private Storyboard fadeOutStoryBoard;
    private bool disposed = false;
    /// <summary>
    /// Lifecycle state; most methods test it for Initializing, because until OnMediaOpened runs the
    /// media has not opened and requests must be queued instead.
    /// </summary>
    private MediaContentState mediaContentState;
    /// <summary>
    /// Seek in seconds asked for before the media opened, applied once in OnMediaOpened; only the
    /// latest request is kept.
    /// </summary>
    private double? positionRequest = null;
    /// <summary>
    /// Natural video size, 1.0 by 1.0 until OnMediaOpened reads it, so aspect-ratio layout done
    /// before opening treats the video as square.
    /// </summary>
    private double mediaWidth = 1.0;
    private double mediaHeight = 1.0;
    /// <summary>
    /// Together with fadeOutStarted this gates SetVolume: volume changes only apply after the
    /// fade-in storyboard has completed and before any fade-out starts, so they cannot fight the
    /// volume animations.
    /// </summary>
    private bool fadeInFinished = false;
    /// <summary>
    /// Set by the first FadeOut call; later calls return at once, so Finish runs at most once
    /// through FadeOut.
    /// </summary>
    private bool fadeOutStarted = false;
    /// <summary>
    /// Last Play, Pause or Stop asked for while Initializing, replayed by OnMediaOpened; None
    /// leaves the media paused at position zero where the element left it.
    /// </summary>
    private PlayStateRequest playStateRequest = PlayStateRequest.None;
    private TimeSpan currentFadeTime = new TimeSpan(0);
    private Panel hostPanel;

    /// <summary>
    /// Raised by Finish after a fade-out or an immediate cut; the owner removes and disposes the
    /// container in response.
    /// </summary>
    public event EventHandler Finished;
    /// <summary>
    /// Raised once, on the first Play after the media opened, when the state moves from MediaOpened
    /// to Running.
    /// </summary>
    public event EventHandler Running;

    private DispatcherTimer watchdogTimer;
    private TimeSpan watchdogVideoPos;

    /// <summary>
    /// Adds itself to hostPanel at once so the template is applied and its ExtendedMediaElement can
    /// find this container by walking up its parents; opacity starts at zero so nothing shows
    /// before FadeIn. With autoPlay, a Play is queued for when the media opens.
    /// </summary>
    public MediaContainer(Panel hostPanel, DataTemplate contentTemplate, string path, bool autoPlay)
    {
      // Create the container that will hold the video presenter template
      this.hostPanel = hostPanel;
      // Don't show until the fade in completes
      Opacity = 0.0;

      watchdogTimer = new DispatcherTimer();
      watchdogTimer.Interval = TimeSpan.FromSeconds(1.0);
      watchdogTimer.Tick += WatchdogTimer_Tick;

      if (autoPlay)
        playStateRequest = PlayStateRequest.Play;

      ContentTemplate = contentTemplate;
      Content = path;
      this.hostPanel.Children.Add(this);  // Parent set after this

      mediaContentState = MediaContentState.Initializing;
    }

    ~MediaContainer()
    {

    }

    /// <summary>
    /// Forces a layout pass so the new size takes effect immediately; the owner calls this from its
    /// alignment code.
    /// </summary>
    public void SetBoundaries(double width, double height)
    {
      // Set the MediaElement stuff
      Width = width;
      Height = height;
      UpdateLayout();
    }

    public void SetCanvasPosition(double left, double top)
    {
      Canvas.SetLeft(this, left);
      Canvas.SetTop(this, top);
    }

    public double CanvasLeft { get { return Canvas.GetLeft(this); } }
    public double CanvasTop { get { return Canvas.GetTop(this); } }

    public double MediaWidth { get { return mediaWidth; } }
    public double MediaHeight { get { return mediaHeight; } }

    public MediaPlayerContext MediaPlayerContext { 
      get { return mediaPlayerContext; } 
      set { mediaPlayerContext = value; }
    }


    /// <summary>
    /// Builds one storyboard that animates this control's opacity from 0 to 1 and the element's
    /// volume from 0 to the given volume over fadeTime.
    /// </summary>
    public void FadeIn(TimeSpan fadeTime, double volume)
    {
      try {
        Duration duration = new Duration(fadeTime);

        fadeInStoryBoard = new Storyboard();
        DoubleAnimation opacityAnimation = new DoubleAnimation(0, 1, duration);
        fadeInStoryBoard.Children.Add(opacityAnimation);
        Storyboard.SetTarget(opacityAnimation, this);
        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));

        DoubleAnimation volumeAnimation = new DoubleAnimation(0, volume, duration);
        fadeInStoryBoard.Children.Add(volumeAnimation);
        Storyboard.SetTarget(volumeAnimation, mediaElement);
        Storyboard.SetTargetProperty(volumeAnimation, new PropertyPath(MediaElement.VolumeProperty));

        fadeInStoryBoard.Completed += StoryBoardFadeIn_Completed;
        // Begun as controllable with this control as the containing object, which is what lets
        // StoryBoardFadeIn_Completed take it off again with Remove(this).
        fadeInStoryBoard.Begin(this, true);
      } catch(Exception e) {
        Log.Error(e.StackTrace);
      }
    }

    /// <summary>
    /// Starts from the current opacity and volume rather than from 1 and the target volume, so a
    /// fade-out that interrupts a running fade-in continues from where it is.
    /// </summary>
    public void FadeOut(TimeSpan fadeTime)
    {
      try {
        if (fadeOutStarted)  return; // Already finishing
        fadeOutStarted = true;
        if (fadeTime.TotalMilliseconds <= 0.0) {
          Finish();  // Caller wants an immediate cut
          return;
        }
        Duration duration = new Duration(fadeTime);

        fadeOutStoryBoard = new Storyboard();
        DoubleAnimation opacityAnimation = new DoubleAnimation(Opacity, 0, duration);
        fadeOutStoryBoard.Children.Add(opacityAnimation);
        Storyboard.SetTarget(opacityAnimation, this);
        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));

        DoubleAnimation volumeAnimation = new DoubleAnimation(mediaElement.Volume, 0, duration);
        fadeOutStoryBoard.Children.Add(volumeAnimation);
        Storyboard.SetTarget(volumeAnimation, mediaElement);
        Storyboard.SetTargetProperty(volumeAnimation, new PropertyPath(MediaElement.VolumeProperty));

        fadeOutStoryBoard.Completed += StoryBoardFadeOut_Completed;
        fadeOutStoryBoard.Begin(this, true);
      } catch(Exception e ) {
        Log.Error(e.StackTrace);
      }
    }

    private void StoryBoardFadeOut_Completed(object sender, EventArgs e)
    {
      try {
        // Removing the storyboard drops its held end values, after which Finish pins opacity and
        // volume at zero as local values.
        fadeOutStoryBoard.Remove(this);
        Finish();
      } catch(Exception ex) {
        Log.Error(ex.StackTrace);
      }
    }

    /// <summary>
    /// Complete by notifying the video source and setting opacity to zero
    /// </summary>
    private void Finish()
    {
      Opacity = 0.0;
      mediaElement.Volume = 0.0;    
      // Raised synchronously, so a handler may remove this container from its owner's list before
      // Finish returns.
      if (Finished != null)
        Finished(this, EventArgs.Empty);  // Notify the active media player source (if there is one)
    }

    /// <summary>
    /// Removing a storyboard makes its animated properties fall back to their base values, opacity
    /// 0 from the constructor and volume 0 from OnMediaElementInitialized, so the held end values
    /// are read first and written back afterwards.
    /// </summary>
    private void StoryBoardFadeIn_Completed(object sender, EventArgs e)
    {
      try {
        // Keep out current opacity
        double opacity = Opacity;
        double volume = mediaElement.Volume;
        fadeInStoryBoard.Remove(this);
        // Must be set before SetVolume below, which ignores calls until this flag is true.
        fadeInFinished = true;
        // Restore the opacity
        Opacity = opacity;
        // With a player context its current volume wins, which picks up any change made during the
        // fade; without one the fade's end volume is kept.
        if (mediaPlayerContext != null)    // Otherwise it's up to the background visualizer
          SetVolume(mediaPlayerContext.Volume);
        else
          SetVolume(volume);
      } catch(Exception ex) {
        Log.Error(ex.StackTrace);
      }
    }

    public MediaContentState MediaContentState { get { return mediaContentState; } }


    /// <summary>
    /// Only detaches the container from the host panel; the element is not stopped here.
    /// </summary>
    public void Dispose()
    {
      if (!disposed)
      {
        hostPanel.Children.Remove(this);
      }
    }

    /// <summary>
    /// Called by the ExtendedMediaElement found in the template. Playing starts loading the media,
    /// which the element then pauses and rewinds once opened; volume starts at zero so the fade-in
    /// can raise it.
    /// </summary>
    public void OnMediaElementInitialized(ExtendedMediaElement mediaElement)
    {
      Log.Info("MediaContainer OnMediaElementInitialized");
      try {
        this.mediaElement = mediaElement;
        mediaElement.Volume = 0.0;  // Will be raised later
        mediaElement.Play();
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::OnMediaElementInitialized. Exception: {0}", e));
      }
    }

    /// <summary>
    /// Called after the element has opened, paused and rewound to zero. Records the natural size,
    /// applies any queued seek and the context's balance, then replays the queued play state; a
    /// queued Play moves the state to Running and raises Running.
    /// </summary>
    public void OnMediaOpened()
    {
      Log.Info($"MediaContainer Media Opened: {Content}");
      try {
        // Must come before the replay below, because Play, Pause, Stop and SetPos only act on the
        // element once the state is no longer Initializing.
        mediaContentState = MediaContentState.MediaOpened;
        mediaWidth = mediaElement.NaturalVideoWidth;
        mediaHeight = mediaElement.NaturalVideoHeight;
        if (positionRequest.HasValue) {
          SetPos(positionRequest.Value);
        }
        if (mediaPlayerContext != null)
          SetBalance(mediaPlayerContext.Balance);
        // Might be a postponed play request or stop request
        switch (playStateRequest) {
          case PlayStateRequest.Play:
            Play();
            break;
          case PlayStateRequest.Pause:
            Pause();
            break;
          case PlayStateRequest.Stop:
            Stop();
            break;
        }
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::OnMediaOpened. Exception: {0}", e));
      }
    }

    /// <summary>
    /// Failure, like end, only records the state and marks any player context finished; fading out
    /// and removal are left to the caller.
    /// </summary>
    public void OnMediaFailed()
    {
      Log.Info($"MediaContainer Media Failed: {Content}");
      try {
        mediaContentState = MediaContentState.MediaFailed;
        if (mediaPlayerContext != null)
          mediaPlayerContext.Finished = true;
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::OnMediaFailed. Exception: {0}", e));
      }
    }

    public void OnMediaEnded()
    {
      Log.Info($"MediaContainer Media Ended: {Content}"); 
      try { 
        mediaContentState = MediaContentState.MediaEnded;
        if (mediaPlayerContext != null)
          mediaPlayerContext.Finished = true;
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::OnMediaEnded. Exception: {0}", e));
      }
    }
    /// <summary>
    /// While Initializing this only records the request. Otherwise it plays, and the first call
    /// after opening also moves MediaOpened to Running and raises Running, where the owner starts
    /// the crossfade; later calls, such as after a Pause, just resume the element.
    /// </summary>
    public void Play()
    {
      try {
        if (mediaContentState == MediaContentState.Initializing) {
          Log.Info($"MediaContainer Postponed Play: {Content}");
          playStateRequest = PlayStateRequest.Play;
        }
        else {
          Log.Info($"MediaContainer Play: {Content}");
          if (mediaContentState == MediaContentState.MediaOpened) {
            mediaContentState = MediaContentState.Running;
            if (Running != null)
              Running(this, EventArgs.Empty);
            Log.Info("MediaContainer Set to Running.");
          }
          mediaElement.Play();
        }
      } catch(Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::Play. Exception: {0}", e));
      }
    }

    private void WatchdogTimer_Tick(object sender, EventArgs e)
    {
      watchdogTimer.Stop();
      try {
        if (mediaElement.Position.TotalMilliseconds < watchdogVideoPos.TotalMilliseconds+200) {
          Log.Error($"MediaContainer watchdog detected video not running. Finish video: {Content}");
          if (mediaPlayerContext != null)
            mediaPlayerContext.Finished = true;
        }
      } catch (Exception ex) {
        Log.Error(String.Format("Exception in MediaContainer::WatchdogTimer_Tick. Exception: {0}", ex));
      }
    }

    /// <summary>
    /// Like Play, a call while Initializing is queued and replaces any earlier queued request.
    /// </summary>
    public void Pause()
    {
      try {
        if (mediaContentState == MediaContentState.Initializing) {
          Log.Info($"MediaContainer Postponed Pause: {Content}");
          playStateRequest = PlayStateRequest.Pause;
        }
        else {
          Log.Info($"MediaContainer Pause: {Content}");
          mediaElement.Pause();
        }
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::Pause. Exception: {0}", e));
      }
    }

    public void Stop()
    {
      try {
        if (mediaContentState == MediaContentState.Initializing) {
          Log.Info($"MediaContainer Postponed Stop: {Content}");
          playStateRequest = PlayStateRequest.Stop;
        }

        else {
          Log.Info($"MediaContainer Stop: {Content}");
          mediaElement.Stop();
        }
      } catch (Exception e) {
        Log.Info($"Exception in MediaContainer::Stop. Exception: {e}");
      }
    }

    /// <summary>
    /// Position in seconds, or 0.0 while the media is still opening.
    /// </summary>
    public double GetPos()
    {
      try {
        if (mediaContentState != MediaContentState.Initializing) {
          TimeSpan pos = mediaElement.Position;
          return pos.TotalSeconds;
        }
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::GetPos. Exception: {0}", e));
      }
      return 0.0;
    }

    /// <summary>
    /// Length in seconds, or 300.0 when it is not yet known: while Initializing, or when the
    /// element's natural duration has no time span.
    /// </summary>
    public double GetLen()
    {
      try {
        if (mediaContentState != MediaContentState.Initializing && mediaElement.NaturalDuration.HasTimeSpan) {
          TimeSpan len = mediaElement.NaturalDuration.TimeSpan;
          return len.TotalSeconds;
        }
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::GetLen. Exception: {0}", e));
      }
      return 300.0;
    }

    /// <summary>
    /// While Initializing the value is queued in positionRequest; otherwise it seeks at once.
    /// Example: SetPos(12.5) before opening is applied as 12.5 seconds in OnMediaOpened.
    /// </summary>
    public void SetPos(double pos)
    {
      try {
        if (mediaContentState == MediaContentState.Initializing) {
          positionRequest = pos;
          return;
        }
        mediaElement.Position = TimeSpan.FromSeconds(pos);
      } catch(Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::SetPos. Exception: {0}", e));
      }
    }

    /// <summary>
    /// Ignored during the fade-in and after FadeOut, because the storyboards own the volume then;
    /// StoryBoardFadeIn_Completed calls this itself once the fade-in ends.
    /// </summary>
    public void SetVolume(double volume)
    {
      try {
        if (fadeInFinished && !fadeOutStarted) {  // Don't set after fade out has begun
          mediaElement.Volume = volume;
        }
      } catch(Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::SetVolume. Exception: {0}", e));
      }
    }

    /// <summary>
    /// Ignored while Initializing; OnMediaOpened applies the context's balance once the media
    /// opens.
    /// </summary>
    public void SetBalance(double balance)
    {
      try {
        if (mediaContentState != MediaContentState.Initializing) {
          mediaElement.Balance = balance;
        }
      } catch(Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::SetBalance. Exception: {0}", e));
      }
    }
    /// <summary>
    /// The null check is needed because mediaElement is only set after the templated element has
    /// initialized.
    /// </summary>
    public void SetStretch(Stretch stretch)
    {
      try {
        if (mediaElement != null) {
          mediaElement.Stretch = stretch;
        }
      } catch (Exception e) {
        Log.Error(String.Format("Exception in MediaContainer::SetStretch. Exception: {0}", e));
      }
    }
  }
}
