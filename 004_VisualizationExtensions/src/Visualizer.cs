/*
 * Wraps one PresentationWindow and is the path by which the host drives it; Init must run first,
 * because nearly every other member reads presentationWindow. Show and Hide fade the window
 * content's opacity with a WPF DoubleAnimation, and the showRequested flag lets a later Show
 * cancel the hide that a running fade-out would otherwise perform. Geometry members write the
 * window's Left, Top, Width and Height directly, and once SetMiniWindow has run, the corner
 * placement is repeated on every size change. Layout, cover scale, promotion and visibility calls
 * are passed on to the window or to PlayerInfo's PromoInfo.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using LookupExtensions;

namespace VisualizationExtensions
{
  /// <summary>
  /// The host's handle on one presentation window (the main window, a side window or the mini
  /// window). Fade times of Show and Hide are in milliseconds.
  /// </summary>
  [ComVisible(true)]
  [Guid("3F203E10-5609-4DDB-B08E-6337EB0E9BBE")]
  [ClassInterface(ClassInterfaceType.None)]
  public class Visualizer : IVisualizer
  {
    /// <summary>
    /// Null until Init; calls before Init reach a null window.
    /// </summary>
    private PresentationWindow presentationWindow;
    private CoverScaleType coverScaleType = CoverScaleType.Normal;
    /// <summary>
    /// Set by Show and cleared by Hide; read when a fade-out ends to decide whether the window
    /// really hides.
    /// </summary>
    private bool showRequested = false;

    /// <summary>
    /// False until SetMiniWindow, so size changes never move a window that was not given a corner.
    /// </summary>
    private bool isMiniWindowPlaced = false;
    private int miniHorizontalMargin;
    private int miniVerticalMargin;
    private bool miniAlignRight;
    private bool miniAlignBottom;

    public PresentationWindow PresentationWindow
    {
      get { return presentationWindow; }
    }

    public void Init(bool isMainWindow, bool isMiniWindow)
    {
      Log.Info(string.Format("Visualizer Init. IsMainWindow = {0}, IsMiniWindow = {1}", isMainWindow, isMiniWindow));
      presentationWindow = new PresentationWindow(isMainWindow, isMiniWindow, false);
      // Every resize puts a placed mini window back in its corner, because a right or bottom
      // alignment depends on the new Width or Height.
      presentationWindow.SizeChanged += (sender, e) => PlaceMiniWindow();
      // The scaling sliders act on the main window.
      if (isMainWindow)
        PlayerActionManager.Instance.ScalingWindow.ConnectToPresentationWindow(presentationWindow);
    }

    public void Show(int fadeInTime)
    {
      showRequested = true;
      if (!presentationWindow.IsVisible)
      {
        // Only for a hidden window: a running opacity animation is removed first, because an
        // active animation would override the local Opacity of 0, and the content then starts
        // transparent so the fade rises from nothing.
        UIElement content = (UIElement)presentationWindow.Content;
        content.BeginAnimation(UIElement.OpacityProperty, null);
        content.Opacity = 0;
        presentationWindow.Show();
      }
      // Start and the fade run even when the window is already visible, so a Show during a
      // fade-out turns the opacity back up from wherever it is.
      presentationWindow.Start();
      Fade(1.0, fadeInTime, null);
    }

    public void Hide(int fadeOutTime)
    {
      showRequested = false;
      Fade(0.0, fadeOutTime, () =>
      {
        // A Show during the fade keeps the window.
        if (!showRequested)
        {
          presentationWindow.Hide();
          presentationWindow.Stop();
        }
      });
    }

    /// <summary>
    /// The colour comes as a Windows COLORREF, 0x00BBGGRR.
    /// </summary>
    public void SetBackgroundColor(uint backgroundColor)
    {
      // Example: 0x00336699 gives red 0x99, green 0x66 and blue 0x33; the high byte is ignored.
      byte red = (byte)(backgroundColor & 0xFF);
      byte green = (byte)((backgroundColor >> 8) & 0xFF);
      byte blue = (byte)((backgroundColor >> 16) & 0xFF);
      presentationWindow.Background = new SolidColorBrush(Color.FromRgb(red, green, blue));
    }

    /// <summary>
    /// An empty string removes the layout.
    /// </summary>
    public void SetLayout(string xmlString, string basePath)
    {
      // A null or empty string passes a null document down; invalid XML returns before SetLayout,
      // so the current layout stays.
      XmlDocument xmlDoc = null;
      if (!string.IsNullOrEmpty(xmlString))
      {
        try
        {
          xmlDoc = new XmlDocument();
          xmlDoc.LoadXml(xmlString);
        }
        catch (XmlException ex)
        {
          Log.Error(string.Format("Visualizer SetLayout: the layout is no valid XML. Exception: {0}", ex.Message));
          return;
        }
      }
      // The stored cover scale type goes along, so a type set while no layout was active takes
      // effect here.
      presentationWindow.SetLayout(xmlDoc, basePath, coverScaleType);
    }

    public bool IsLayoutActive
    {
      get { return presentationWindow.IsLayoutActive; }
    }

    public bool IsCursorAtWindow
    {
      get
      {
        if (!presentationWindow.IsVisible)
          return false;
        // The cursor's screen position is turned into window coordinates; the test is half-open,
        // so a point at x equal to ActualWidth counts as outside.
        System.Drawing.Point cursor = System.Windows.Forms.Control.MousePosition;
        Point point = presentationWindow.PointFromScreen(new Point(cursor.X, cursor.Y));
        return point.X >= 0 && point.Y >= 0 && point.X < presentationWindow.ActualWidth && point.Y < presentationWindow.ActualHeight;
      }
    }

    public bool IsVisible
    {
      get { return presentationWindow.IsVisible; }
    }

    public bool Fullscreen
    {
      get { return presentationWindow.Fullscreen; }
      set { presentationWindow.Fullscreen = value; }
    }

    public bool CursorVisible
    {
      get { return presentationWindow.CursorVisible; }
      set { presentationWindow.CursorVisible = value; }
    }

    public CoverScaleType CoverScaleType
    {
      get { return coverScaleType; }
      set
      {
        // The type is always stored but applied only while a layout is active; the factor comes
        // from the current layout, and the thumbnail size is recomputed at once.
        coverScaleType = value;
        if (presentationWindow.IsLayoutActive)
        {
          presentationWindow.DesiredCoverScale = presentationWindow.Layout.GetCoverScaleFactor(value);
          presentationWindow.UpdateThumbnailSize();
        }
      }
    }

    /// <summary>
    /// Keeps the window in a corner of the work area, the margins away from its edges.
    /// </summary>
    public void SetMiniWindow(int horizontalMargin, int verticalMargin, bool alignRight, bool alignBottom)
    {
      miniHorizontalMargin = horizontalMargin;
      miniVerticalMargin = verticalMargin;
      miniAlignRight = alignRight;
      miniAlignBottom = alignBottom;
      isMiniWindowPlaced = true;
      PlaceMiniWindow();
    }

    private void PlaceMiniWindow()
    {
      if (!isMiniWindowPlaced)
        return;
      Rect workArea = SystemParameters.WorkArea;
      // Example: a work area from 0 to 1920, Width 300 and margin 10 with right alignment give
      // Left 1610, and left alignment gives 10; Top works the same way with Height and the
      // vertical margin.
      presentationWindow.Left = miniAlignRight ? workArea.Right - Width - miniHorizontalMargin : workArea.Left + miniHorizontalMargin;
      presentationWindow.Top = miniAlignBottom ? workArea.Bottom - Height - miniVerticalMargin : workArea.Top + miniVerticalMargin;
    }

    public int Left
    {
      get { return (int)presentationWindow.Left; }
      set { presentationWindow.Left = value; }
    }

    public int Top
    {
      get { return (int)presentationWindow.Top; }
      set { presentationWindow.Top = value; }
    }

    public int Width
    {
      // Width is NaN when the window sizes itself to its content; the rendered ActualWidth is
      // returned then, truncated, so 300.7 reads as 300.
      get { return (int)(double.IsNaN(presentationWindow.Width) ? presentationWindow.ActualWidth : presentationWindow.Width); }
      set { presentationWindow.Width = value; }
    }

    public int Height
    {
      get { return (int)(double.IsNaN(presentationWindow.Height) ? presentationWindow.ActualHeight : presentationWindow.Height); }
      set { presentationWindow.Height = value; }
    }

    public int MinWidth
    {
      get { return (int)presentationWindow.MinWidth; }
    }

    public int MinHeight
    {
      get { return (int)presentationWindow.MinHeight; }
    }

    public string Title
    {
      get { return presentationWindow.Title; }
      set { presentationWindow.Title = value; }
    }

    public MediaPlayerContext CreateMediaPlayerContext()
    {
      return new MediaPlayerContext(this);
    }

    public bool IsVideoActive
    {
      get { return presentationWindow.IsVideoActive; }
      set { presentationWindow.IsVideoActive = value; }
    }

    /// <summary>
    /// Promotions run in this window from the definitions under basePath.
    /// </summary>
    public void SetupPromotions(string basePath)
    {
      PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
      // The visualizer is registered before the data loads, and UpdateVisibility runs last so the
      // window reflects the newly loaded promotion state.
      promoInfo.SetVisualizer(this);
      // Any path form becomes a full path with exactly one trailing separator, so "promo" and
      // "promo" followed by a separator give the same PromotionsPath.
      promoInfo.PromotionsPath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      promoInfo.LoadLayoutData();
      promoInfo.LoadPresentationData();
      UpdateVisibility();
    }

    public void StartScheduledMediaPromotion()
    {
      PlayerInfo.Instance.PromoInfo.StartMediaPresentation();
    }

    public void StopScheduledMediaPromotion()
    {
      PlayerInfo.Instance.PromoInfo.StopMediaPresentation();
    }

    public void StartScheduledTextPromotion()
    {
      PlayerInfo.Instance.PromoInfo.StartTextPresentation();
    }

    public void StopScheduledTextPromotion()
    {
      PlayerInfo.Instance.PromoInfo.StopTextPresentation();
    }

    public bool PromoImagesVisible
    {
      get { return PlayerInfo.Instance.PromoInfo.LogoImageVisible; }
      set { PlayerInfo.Instance.PromoInfo.LogoImageVisible = value; }
    }

    /// <summary>
    /// Called by PromoInfo when a promotion shows or hides; a playing clip hides the panels
    /// that hide on MediaPromotionIsPlaying.
    /// </summary>
    public void UpdateVisibility()
    {
      presentationWindow.IsMediaPromoActive = PlayerInfo.Instance.PromoInfo.ScheduledMediaVisible;
      presentationWindow.UpdateVisibility();
    }

    public IntPtr GetWindowHandle()
    {
      // EnsureHandle creates the native window if it does not exist yet, so a handle is returned
      // even before the first Show.
      return new WindowInteropHelper(presentationWindow).EnsureHandle();
    }

    public void ScrollUpDown(int delta)
    {
      presentationWindow.ScrollUpDown(delta);
    }

    public BackgroundManager BackgroundManager
    {
      get { return presentationWindow.BackgroundManager; }
    }

    private void Fade(double opacity, int milliseconds, Action completed)
    {
      UIElement content = (UIElement)presentationWindow.Content;
      // The animation has only a target value, so it starts from the current opacity; a negative
      // time is clamped to 0, which makes the change immediate.
      DoubleAnimation animation = new DoubleAnimation(opacity, new Duration(TimeSpan.FromMilliseconds(Math.Max(0, milliseconds))));
      if (completed != null)
        animation.Completed += (sender, e) => completed();
      content.BeginAnimation(UIElement.OpacityProperty, animation);
    }
  }
}
