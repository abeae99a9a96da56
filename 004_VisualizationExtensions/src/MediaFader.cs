/*
 * Hosts a series of MediaContainers in a grid and crossfades between them: SetMedia creates a
 * container, and when that container starts running, its fade-in begins while every container
 * already running fades out. Containers enter the running list only in their Running handler and
 * leave it in MediaContainer_Finished, where they are disposed. Update takes the media from the
 * player's current context or the scheduled promo, depending on ContentSource, and skips a context
 * it already holds. Align sizes the running containers to fit the control.
 */
using LookupExtensions;
using System.Collections.Generic;
using System.Windows;

namespace VisualizationExtensions {
  [System.Runtime.InteropServices.ComVisible(false)]
  public class MediaFader : StateGrid {
    /// <summary>
    /// Registered as an inheriting attached property, so a template set here is also visible to
    /// descendants; SetMedia passes it to each new container.
    /// </summary>
    public static readonly DependencyProperty ContentTemplateProperty =
       DependencyProperty.RegisterAttached("ContentTemplate",
           typeof(DataTemplate), typeof(MediaFader),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public DataTemplate ContentTemplate {
      get { return (DataTemplate)GetValue(ContentTemplateProperty); }

      set { SetValue(ContentTemplateProperty, value); }
    }

    /// <summary>
    /// Context last chosen by Update; compared by reference there so the same media is not loaded
    /// twice, and paused or played by SetVisibility.
    /// </summary>
    private MediaPlayerContext mediaPlayerContext = null;
    /// <summary>
    /// Only containers that have raised Running and not yet finished; containers still opening are
    /// not listed.
    /// </summary>
    private List<MediaContainer> mediaContainers = new List<MediaContainer>();

    public MediaFader() : base() {
      SizeChanged += MediaFader_SizeChanged;
    }

    private void MediaFader_SizeChanged(object sender, SizeChangedEventArgs e) {
      Align();
    }
    /// <summary>
    /// Design and Image modes fit a fixed aspect ratio inside the control, full width first and
    /// full height if that is too tall; other modes fill the control. Example: a 1920x1000 control
    /// with a 1920x1080 design gives a height of 1080, which is too tall, so the result is 1000
    /// high and 1000/1080*1920, about 1778, wide. In Image mode a container not yet opened uses 1.0
    /// by 1.0 and is fitted as a square.
    /// </summary>
    protected override void Align() {
      // Size the media elements
      if (UseAspectRatio == AspectRatio.Design) {
        foreach(MediaContainer mediaContainer in mediaContainers) {
          double width = ActualWidth;
          double height = ActualWidth / DesignWidth * DesignHeight;
          if (height > ActualHeight) {
            height = ActualHeight;
            width = ActualHeight / DesignHeight * DesignWidth;
          }
          mediaContainer.SetBoundaries(width, height);
        }
      } else if (UseAspectRatio == AspectRatio.Image) {
        foreach(MediaContainer mediaContainer in mediaContainers) {
          double width = ActualWidth;
          double height = ActualWidth / mediaContainer.MediaWidth * mediaContainer.MediaHeight;
          if (height > ActualHeight) {
            height = ActualHeight;
            width = ActualHeight / mediaContainer.MediaHeight * mediaContainer.MediaWidth;
          }
          mediaContainer.SetBoundaries(width, height);
        }
      } else {
        foreach(MediaContainer mediaContainer in mediaContainers) {
          mediaContainer.SetBoundaries(ActualWidth, ActualHeight);
        }
      }
    }

    /// <summary>
    /// Only main-media and promo-media visualizers react, and only to their own change reason,
    /// Start or UnHidden. The new context is stored even when it belongs to another presentation
    /// window, so it is skipped next time; a null context is stored without fading out what is
    /// playing.
    /// </summary>
    public override void Update(UpdateReason updateReason) {
      if (Hidden) return;
      switch (ContentSource) {  // See if it applies to this visualizer
        case ContentSourceType.MainMediaElement:
          if (updateReason == UpdateReason.MainMediaChanged || updateReason == UpdateReason.Start || updateReason == UpdateReason.UnHidden) {
            MediaPlayerContext mediaPlayerContext = PlayerInfo.Instance.CurrentMediaPlayerContext;
            if (mediaPlayerContext == this.mediaPlayerContext)
              return;   // Keep playing what we have
            this.mediaPlayerContext = mediaPlayerContext;
            if (mediaPlayerContext != null && mediaPlayerContext.Visualizer.PresentationWindow == presentationWindow) {
              SetMedia(mediaPlayerContext.FileName, mediaPlayerContext.Volume, false, mediaPlayerContext);
            }
          }
          break;
        case ContentSourceType.PromoMediaElement:
          if (updateReason == UpdateReason.PromoMediaChanged || updateReason == UpdateReason.Start || updateReason == UpdateReason.UnHidden) {
            MediaPlayerContext mediaPlayerContext = PlayerInfo.Instance.PromoInfo.ScheduledMedia;
            if (mediaPlayerContext == this.mediaPlayerContext)
              return; // Continue with what we have
            this.mediaPlayerContext = mediaPlayerContext;
            if (mediaPlayerContext != null && mediaPlayerContext.Visualizer.PresentationWindow == presentationWindow) {
              SetMedia(mediaPlayerContext.FileName, mediaPlayerContext.Volume, false, mediaPlayerContext);
            }
          }
          break;
      }
    }

    /// <summary>
    /// The new container adds itself to this grid but is kept out of mediaContainers until it
    /// raises Running; with autoPlay false it waits for an explicit Play.
    /// </summary>
    public void SetMedia(string fileName, double volume, bool autoPlay, MediaPlayerContext mediaPlayerContext) {
      if (Hidden) return;
      Log.Info($"SetMedia File: {fileName}");
      MediaContainer mediaContainer = new MediaContainer(this, ContentTemplate, fileName, autoPlay);
      mediaContainer.MediaPlayerContext = mediaPlayerContext;
      mediaContainer.Finished += MediaContainer_Finished;
      mediaContainer.Running += (object x, System.EventArgs args) => {
        try {
          // Order is important. Here we are fading in the new media player. The order that we fade out will determine the order of the talking heads
          System.TimeSpan fadeTime;
          // Fade time comes from the context when there is one, otherwise from the background
          // crossfade setting for background content, otherwise from the image crossfade
          // preference, both in seconds.
          if(mediaPlayerContext!=null)
            fadeTime = mediaPlayerContext.CurrentFadeInTime;
          else if(ContentSource==ContentSourceType.Background)
            fadeTime = System.TimeSpan.FromSeconds(presentationWindow.BackgroundManager.BackgroundCrossfadeDuration);
          else
            fadeTime = System.TimeSpan.FromSeconds(PlayerInfo.Instance.Preferences.ImageCrossfadeDuration);
          // Fading the old containers out before adding the new one keeps the new container out of
          // that fade-out.
          FinishRunningMedia(fadeTime);
          mediaContainers.Add(mediaContainer);
          mediaContainer.FadeIn(fadeTime, volume);
          Align();
        } catch(System.Exception e) {
          Log.Error($"SetMedia transition to Running Exception: {e.StackTrace}");
        }
      };
      if (mediaPlayerContext != null) {
        UpdateLayout();   // So mediaElement.HasVideo works
        mediaPlayerContext.MediaContainer = mediaContainer;   // To set fading children
      }
    }
    /// <summary>
    /// Works on a copy because a zero fade time makes FadeOut finish at once, and the Finished
    /// handler then removes the container from mediaContainers during the loop.
    /// </summary>
    public void FinishRunningMedia(System.TimeSpan fadeTime) {
      MediaContainer[] containerList = mediaContainers.ToArray();
      foreach(MediaContainer mediaContainer in containerList) {
        mediaContainer.FadeOut(fadeTime);
      }
    }
    /// <summary>
    /// Marks the context finished, drops the container from the running list and removes it from
    /// the grid.
    /// </summary>
    private void MediaContainer_Finished(object sender, System.EventArgs e) {
      MediaContainer mediaContainer = (MediaContainer)sender;
      if (mediaContainer.MediaPlayerContext != null) {
        mediaContainer.MediaPlayerContext.Finished = true;
      }
      mediaContainers.Remove(mediaContainer);
      mediaContainer.Dispose();
    }

    /// <summary>
    /// Showing the visualizer plays its current context and hiding it pauses that context.
    /// </summary>
    protected override void SetVisibility(Visibility visibility) {
      base.SetVisibility(visibility);
      if (mediaPlayerContext != null) {
        if (visibility == Visibility.Visible)
          mediaPlayerContext.Play(0.0);
        else
          mediaPlayerContext.Pause();
      }
    }
  }
}
