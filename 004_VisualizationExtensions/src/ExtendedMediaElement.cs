using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LookupExtensions;

namespace VisualizationExtensions {
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ExtendedMediaElement : MediaElement {
    // Filter MediaState events that the Container cares about
    private MediaContainer mediaContainer;
    private Exception mediaException;
    private DispatcherTimer pauseDelayTimer;
    public ExtendedMediaElement() {
      if (DesignerProperties.GetIsInDesignMode(this)) return;
      // We rely on MediaState JiT so that playback may be paused and restarted
      // to make videos run at the same time much easier. Instead of dealing with
      // AutoPlay and the MediaState rapid transition to Play, we'll turn it off 
      // ourselves
      LoadedBehavior = MediaState.Manual;
      MediaOpened += ExtendedMediaElement_MediaOpened;
      MediaFailed += ExtendedMediaElement_MediaFailed;
      MediaEnded += ExtendedMediaElement_MediaEnded;
      pauseDelayTimer = new DispatcherTimer();
      pauseDelayTimer.Interval = TimeSpan.FromMilliseconds(250.0);  // Might need to adjust this
      pauseDelayTimer.Tick += this.PauseDelayTimer_Tick;
    }
    public Exception MediaException { get { return mediaException; } set { mediaException = value; } } 
    protected override void OnInitialized(EventArgs e) {
      base.OnInitialized(e);
      if (DesignerProperties.GetIsInDesignMode(this)) return;
      // The container is found through logical parents, falling back to the templated parent
      // inside the content template. If none is found, media events are not forwarded.
      mediaContainer = GetMediaContainer(Parent);
      if (mediaContainer != null)
        mediaContainer.OnMediaElementInitialized(this);
    }

    private static MediaContainer GetMediaContainer(DependencyObject obj) {
      if (obj is MediaContainer)
        return (MediaContainer)obj;
      else if (obj is FrameworkElement) {
        FrameworkElement fe = (FrameworkElement)obj;
        if (fe.Parent == null)
          return GetMediaContainer(fe.TemplatedParent);
        else
          return GetMediaContainer(fe.Parent);
      } else
        return null;
    }

    private void ExtendedMediaElement_MediaOpened(object sender, RoutedEventArgs e) {
      // The container is not told the media is open until the timer ticks. Its deferred requests
      // therefore run after the pause and rewind below.
      pauseDelayTimer.Start();  // For some reason fast pause and set sposition gets ignored 
    }

    private void PauseDelayTimer_Tick(object sender, EventArgs e) {
      try {
        // The timer is stopped first so it fires once per open.
        pauseDelayTimer.Stop();
        Pause();
        // The pause and rewind come before OnMediaOpened, so a deferred SetPos or Play from the
        // container is not overwritten.
        Position = TimeSpan.FromSeconds(0.0);  // If it gets Played from here
        if (mediaContainer != null)
          mediaContainer.OnMediaOpened();
      } catch (Exception ex) {
        Log.Error($"Exception in ExtendedMediaElement::PauseDelayTimer_Tick. Exception: {ex}");
      }
    }

    private void ExtendedMediaElement_MediaEnded(object sender, RoutedEventArgs e) {
      Log.Info("ExtendedMediaElement Media Ended");
      if (mediaContainer != null)
        mediaContainer.OnMediaEnded();    // Let it do the MediaPlayerContext stuff
    }

    private void ExtendedMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e) {
      Log.Error($"ExtendedMediaElement Media Failed. Error: {e.ErrorException}");
      // We get an exception where protecteed video media fails to open. Can't play in preview system
      mediaException = e.ErrorException;
      if (mediaContainer != null)
        mediaContainer.OnMediaFailed();    // Let it do the MediaPlayerContext stuff
    }
  }
}
