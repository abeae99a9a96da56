/*
 * Hosts a WPF window that shows one XML-defined Layout at a time. It feeds that layout from player
 * updates and from a 100 ms timer tick, and it drives drag-and-drop of visual components between
 * panels. Player updates and timer ticks both pass through Update, which forwards the reason to
 * the current layout and decides when a background change is due. Scaling comes from comparing the
 * main grid size with the layout's minimum size; the result is pushed to the layout, and
 * ScalingChanged is raised when the layout reports a change. A drag begins in StartDragging,
 * follows the mouse through OnMouseMove and the reposition timer, and ends in OnMouseUp. These
 * three share dragSource, dragOverPanel and the hit-test result buffer.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Annotations;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using LookupExtensions;
using VisualizationExtensions;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace VisualizationExtensions
{
  [System.Runtime.InteropServices.ComVisibleAttribute(false)]
  public partial class PresentationWindow : System.Windows.Window
  {
    /// <summary>
    /// Reads a window long value of the native window; here it is only called with GWL_STYLE, to
    /// fetch the style word that HideTitleBarButtons edits.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
    private static extern Int32 GetWindowLongPtr(IntPtr hWnd, int nIndex);

    /// <summary>
    /// Writes the edited style word back; it is used together with GetWindowLongPtr in
    /// HideTitleBarButtons.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLongPtr(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Fills the window's screen rectangle in pixels, so that WndProc can turn the cursor position
    /// from a hit-test message into window-relative coordinates.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out WinRect rectangle);

    /// <summary>
    /// Sequential layout keeps the four values in the native RECT order left, top, right, bottom,
    /// which GetWindowRect writes into.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WinRect
    {
      public int Left { get; set; }
      public int Top { get; set; }
      public int Right { get; set; }
      public int Bottom { get; set; }
    };

    // User32 to get style and exedited styles of windows
    private const int GWL_STYLE = -16;
    private const uint WS_EX_DLGMODALFRAME = 0x00000001;

    /// <summary>
    /// Style bits that HideTitleBarButtons clears, so that a windowed presentation shows no
    /// minimize or maximize button.
    /// </summary>
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;

    /// <summary>
    /// Created in the constructor; Update asks it whether user or artist backgrounds are active,
    /// what kind of trigger is set and how long an interval lasts.
    /// </summary>
    private BackgroundManager backgroundManager;

    /// <summary>
    /// Layout currently shown in mainGrid. It is null before SetLayout runs or after SetLayout gets
    /// a null document, and each use checks for null.
    /// </summary>
    private Layout currentLayout;
    /// <summary>
    /// Ticks every 100 ms, but only between Start and Stop; each tick runs Update with the TimeTick
    /// reason.
    /// </summary>
    private DispatcherTimer updateTimer;
    /// <summary>
    /// Ticks every 10 ms after a drag starts, for at most repositionCounter ticks, so the drag
    /// control keeps following the cursor.
    /// </summary>
    private DispatcherTimer repositionTimer;

    /// <summary>
    /// Position in MoodImages of the next image that GetNextMoodImage returns; it wraps back to
    /// zero once it reaches the array length.
    /// </summary>
    private int moodImageIndex;

    private bool isDraggingActive;

    /// <summary>
    /// Created by StartDragging. OnMouseMove reads it during a drag and OnMouseUp reads it when the
    /// drag finishes.
    /// </summary>
    private DragSource dragSource;
    private ContentControl dragControl;
    private ScaleTransform dragControlScaleTransform;
    private TranslateTransform dragControlTranslateTransform;

    /// <summary>
    /// Panel that was under the cursor at the previous drag move. Comparing it with the new hit
    /// lets OnMouseMove hide the insert ruler of a panel the cursor just left, and tell a DropPanel
    /// when it is entered for the first time. OnMouseUp treats it as the drop target.
    /// </summary>
    private StateGrid dragOverPanel;
    private VisualComponent dragOverComponent;

    public event EventHandler ScalingChanged;

    public string[] MoodImages { get; set; }

    public string[] NoCoverImages { get; set; }

    /// <summary>
    /// Keeps a timer tick from running Update again while an earlier tick is still inside it.
    /// </summary>
    private bool updateBusy = false;
    private int repositionCounter = 0;

    /// <summary>
    /// Starts at DateTime's default value, so with an interval trigger the first time tick after
    /// startup changes the background at once.
    /// </summary>
    private DateTime lastBackgroundChangeTrigger = new DateTime();

    /// <summary>
    /// Desired scales are the values callers ask for; UpdateLayoutScaling derives the max and
    /// effective scales from them and from the window size.
    /// </summary>
    private double desiredMainScale = 1.0;
    private double desiredCoverScale = 1.0;
    private double maxMainScale = 1.0;
    private double maxCoverScale = 1.0;
    private double mainScale = 1.0;
    private double coverScale = 1.0;

    private bool isVideoActive = false;
    private bool isMediaPromoActive = false;

    private bool isMainWindow = false;
    private bool isMiniWindow = false;

    private bool isTestMode = false;

    /// <summary>
    /// The construction order matters: InitializeComponent must run before dragCanvas gets the drag
    /// control. PlayerInfo updates are handled from this point, but timer ticks only begin once
    /// Start is called. Any exception is logged and the window stays as far as it was built.
    /// </summary>
    public PresentationWindow(bool isMainWindow, bool isMiniWindow, bool isTestMode)
    {
      try
      {
        LookupExtensions.Log.Info(string.Format("PresentationWindow Create. IsMainWindow = {0}", isMainWindow));

        this.isMainWindow = isMainWindow;
        this.isMiniWindow = isMiniWindow;

        this.isTestMode = isTestMode;

        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);

        InitializeComponent();

        // Test mode keeps the taskbar entry and the standard window chrome. Otherwise the window
        // leaves the taskbar, and the main window also becomes borderless and fixed in size.
        if (!isTestMode)
        {
          this.ShowInTaskbar = false;

          if (isMainWindow)
          {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
          }
        }

        // Makes keyboard input reach this WPF window when it runs modeless from a Windows Forms
        // host.
        System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

        this.backgroundManager = new BackgroundManager();

        PlayerInfo.Updated += new UpdateHandler(this.NowPlayingInfo_Updated);

        this.updateTimer = new DispatcherTimer();
        this.updateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
        this.updateTimer.Interval = System.TimeSpan.FromMilliseconds(100);

        this.repositionTimer = new DispatcherTimer();
        this.repositionTimer.Tick += new EventHandler(this.RepositionTimer_Tick);
        this.repositionTimer.Interval = TimeSpan.FromMilliseconds(10);

        this.PreviewMouseDown += OnMouseDown;
        this.MouseMove += OnMouseMove;
        this.PreviewMouseUp += OnMouseUp;

        this.PreviewMouseWheel += PresentationWindow_MouseWheel;

        DataContext = PlayerInfo.Instance;

        ThumbnailManager.Instance.Start(Dispatcher);

        // The drag control is an overlay on dragCanvas that shows the dragged item. It starts
        // fully transparent and ignores hit testing, so drop-panel hit tests see what lies beneath
        // it.
        this.dragControl = new ContentControl();
        this.dragControl.Opacity = 0;
        this.dragControl.IsHitTestVisible = false;

        // The translate transform carries the glide animation that StartDragging starts.
        // Canvas.SetLeft and SetTop in RepositionDragControl keep the control centred on the
        // cursor.
        this.dragControlScaleTransform = new ScaleTransform(1, 1, 0, 0);
        this.dragControlTranslateTransform = new TranslateTransform(0, 0);

        this.dragControl.RenderTransform = new TransformGroup { Children = { dragControlScaleTransform, dragControlTranslateTransform } };

        this.dragControl.RenderTransformOrigin = new Point(0.5, 0.5);

        this.dragCanvas.Children.Add(this.dragControl);

        // Make sure the the visualisation is 'active' from the start
        ViewStateManager.Instance.RegisterUIActivity();

        // Force focus to main window
        PlayerActionManager.Instance.ReturnFocusToMainWindow();
      }
      catch (System.Exception ex)
      {
        LookupExtensions.Log.Error(string.Format("PresentationWindow Constructor Error: {0}", ex));
      }

    }

    private void PresentationWindow_MouseWheel(object sender, MouseWheelEventArgs e)
    {

    }


    /// <summary>
    /// Handles hit-test messages only. It answers HTTRANSPARENT for a 15-pixel square at the
    /// bottom-right corner and for a 10-pixel strip along the top, so mouse input there goes to
    /// what lies below. Example: a window at left 100, top 50, right 900, bottom 650 is 800 by 600;
    /// a cursor at (890, 640) gives wx 790 and wy 590, which falls in the corner. Every other case
    /// returns zero and leaves handled false.
    /// </summary>
    private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
    {
      int HTTRANSPARENT = -0x1;

      switch (msg)
      {
        case 132: // Hit test message

          WinRect winrect;

          if (GetWindowRect(hwnd, out winrect))
          {
            int width = winrect.Right - winrect.Left;
            int height = winrect.Bottom - winrect.Top;

            // lParam holds screen x in its low 16 bits and screen y in its high 16 bits. The short
            // cast restores the sign, so a low word of 0xFFF6 becomes x = -10, as happens on
            // monitors left of or above the primary one.
            int x = (short)((lParam.ToInt32() & 0x0000FFFF) >> 0);
            int y = (short)((lParam.ToInt32() & 0xFFFF0000) >> 16);

            int wx = x - winrect.Left;
            int wy = y - winrect.Top;

            if (wy > height - 15 && wx > width - 15)
            {
              handled = true;
              return new System.IntPtr(HTTRANSPARENT);
            }
            else if (wy < 10)
            {
              handled = true;
              return new System.IntPtr(HTTRANSPARENT);
            }
          }
          break;
      }

      return IntPtr.Zero;
    }


    // Returns true if this window is a presentation of the main player
    public bool IsMainWindow
    {
      get { return isMainWindow; }
    }

    public bool IsMiniWindow
    {
      get { return isMiniWindow; }
    }

    // Windows only. Goes together with WindowsState.Maximized
    // and WindowStyle.None to make a window fullscreen
    public bool Fullscreen
    {
      // Reports fullscreen only when the window is maximized and also has no border; a maximized
      // bordered window counts as windowed.
      get { return (WindowState == WindowState.Maximized && WindowStyle == WindowStyle.None); }
      set
      {
        if (value)
        {
          this.WindowStyle = WindowStyle.None;
          this.ResizeMode = ResizeMode.NoResize;
          this.WindowState = WindowState.Maximized;
        }
        else
        {
          // When leaving fullscreen, the window is first restored and then gets its border and
          // resize handles back. HideTitleBarButtons runs last, because changing WindowStyle
          // brings the minimize and maximize buttons back.
          this.WindowState = WindowState.Normal;
          this.WindowStyle = WindowStyle.SingleBorderWindow;
          this.ResizeMode = ResizeMode.CanResize;
          this.HideTitleBarButtons();
        }
      }
    }

    public bool CursorVisible
    {
      get { return (this.Cursor != Cursors.None); }
      set
      {
        if (value)
          Cursor = Cursors.Arrow;
        else
          Cursor = Cursors.None;
      }
    }

    // Indicates whether video is being played
    public bool IsVideoActive
    {
      get { return isVideoActive; }
      set
      {
        // The layout's visibility is recomputed only when the flag actually changes.
        if (isVideoActive != value)
        {
          isVideoActive = value;
          UpdateVisibility();
        }
      }
    }

    public bool IsMediaPromoActive
    {
      get { return isMediaPromoActive; }
      set
      {
        if (isMediaPromoActive != value)
        {
          isMediaPromoActive = value;
          UpdateVisibility();
        }
      }
    }

    internal BackgroundManager BackgroundManager { get { return backgroundManager; } }

    public double DesiredMainScale
    {
      get { return desiredMainScale; }
      set
      {
        // Setting the value it already has skips the rescale; this is why SetLayout also calls
        // UpdateLayoutScaling directly.
        if (desiredMainScale != value)
        {
          desiredMainScale = value;
          UpdateLayoutScaling();
        }
      }
    }

    public double DesiredCoverScale
    {
      get { return desiredCoverScale; }
      set
      {
        if (desiredCoverScale != value)
        {
          desiredCoverScale = value;
          UpdateLayoutScaling();
        }
      }
    }

    public double MaxMainScale
    {
      get { return maxMainScale; }
    }

    public double MaxCoverScale
    {
      get { return maxCoverScale; }
    }

    public double MainScale
    {
      get { return mainScale; }
    }

    public double CoverScale
    {
      get { return coverScale; }
    }

    /// <summary>
    /// Example: mainGrid 1600x900 with MinWidth 800 and MinHeight 600 gives stretches 2 and 1.5, so
    /// maxMainScale is 1.5. A desired main scale of 1.2 gives mainScale 1.2, maxCoverScale
    /// min(2/1.2, 2) ≈ 1.667, and a desired cover scale of 2 is cut to about 1.667. The product of
    /// the main and cover scales therefore never exceeds 2. A grid smaller than the minimum size,
    /// or a minimum of 0, gives a stretch of 1.
    /// </summary>
    public void UpdateLayoutScaling()
    {
      double maxScaleStretchX = 1;
      double maxScaleStretchY = 1;

      if (MinWidth > 0)
        maxScaleStretchX = Math.Max(mainGrid.ActualWidth, MinWidth) / MinWidth;

      if (MinHeight > 0)
        maxScaleStretchY = Math.Max(mainGrid.ActualHeight, MinHeight) / MinHeight;

      maxMainScale = Math.Min(maxScaleStretchX, maxScaleStretchY);
      maxMainScale = Math.Min(maxMainScale, 2);

      mainScale = Math.Min(maxMainScale, desiredMainScale);

      maxCoverScale = Math.Min(2 / mainScale, 2);

      coverScale = Math.Min(maxCoverScale, desiredCoverScale);

      bool scalingChanged = false;

      // Each Set call sets scalingChanged through ref when it altered something, and the event is
      // raised only in that case.
      if (currentLayout != null)
      {
        currentLayout.SetMainScale(mainScale, ref scalingChanged);
        currentLayout.SetCoverScale(coverScale, ref scalingChanged);
      }

      if (scalingChanged && ScalingChanged != null)
        ScalingChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Has an effect only in the main window. Cover and category thumbnails follow the product of
    /// the desired main and cover scales, while artist thumbnails follow the main scale alone. The
    /// desired values are used, not the clamped ones. The cache is cleared and every list is reset,
    /// so thumbnails are rebuilt at the new size with the current opacity masks.
    /// </summary>
    public void UpdateThumbnailSize()
    {
      if (IsMainWindow)
      {
        ThumbnailManager.Instance.SetCoverThumbnailScale(desiredMainScale * desiredCoverScale);
        ThumbnailManager.Instance.SetCategoryThumbnailScale(desiredMainScale * desiredCoverScale);
        ThumbnailManager.Instance.SetArtistThumbnailScale(desiredMainScale);

        ThumbnailManager.Instance.CoverOpacityMaskImage = Layout.CoverOpacityMaskImage;
        ThumbnailManager.Instance.CategoryOpacityMaskImage = Layout.CategoryOpacityMaskImage;
        ThumbnailManager.Instance.ArtistOpacityMaskImage = Layout.ArtistOpacityMaskImage;

        ThumbnailManager.Instance.ClearAllThumbnails();

        PlayerInfo.Instance.CurrentCollection.ResetThumbnails();
        PlayerInfo.Instance.CurrentOverview.ResetThumbnails();
        PlayerInfo.Instance.NowPlayingPlaylist.ResetThumbnails();
        PlayerInfo.Instance.AlbumInfoTrackList.ResetThumbnails();
        PlayerInfo.Instance.ResultsTrackList.ResetThumbnails();
        PlayerInfo.Instance.ResultsCollection.ResetThumbnails();
        PlayerInfo.Instance.PlaylistTrackList.ResetThumbnails();
        PlayerInfo.Instance.CurrentArtistCollection.ResetThumbnails();
      }
    }

    public Layout Layout
    {
      get { return currentLayout; }
    }

    private void NowPlayingInfo_Updated(object sender, UpdateEventArgs updateEventArgs)
    {
      Update(updateEventArgs.Reason);
    }

    public void Start()
    {
      updateTimer.Start();
    }

    public void Stop()
    {
      updateTimer.Stop();
    }

    /// <summary>
    /// updateBusy drops a tick that arrives while the previous one is still running. Only the main
    /// window checks UI activity on each tick.
    /// </summary>
    void UpdateTimer_Tick(object sender, EventArgs e)
    {
      if (updateBusy) return;

      updateBusy = true;

      if (isMainWindow)
        ViewStateManager.Instance.CheckUIActivity();

      Update(UpdateReason.TimeTick);

      updateBusy = false;
    }

    /// <summary>
    /// The first matching branch wins. While no user background is active but user images exist,
    /// any reason, each timer tick included, calls UpdateBackground. A song change triggers only
    /// with the SongChanged trigger. An artist change triggers only with the interval trigger while
    /// an artist background is active. Info changes refresh the no-cover images. Every other
    /// reason, TimeTick included, triggers once the interval has passed: with BackgroundDuration 30
    /// and the last change at 12:00:00, the first such update after 12:00:30 does it.
    /// </summary>
    public void Update(UpdateReason reason)
    {
      try
      {
        if (currentLayout != null)
          currentLayout.Update(reason);

        if (!BackgroundManager.UserBackgroundActive && BackgroundManager.HasUserImages)
        {
          UpdateBackground();
        }
        else if (reason == UpdateReason.SongChanged)
        {
          if (BackgroundManager.BackgroundChangeTrigger == BackgroundChangeTriggerType.SongChanged)
          {
            UpdateBackground();
          }
        }
        else if (reason == UpdateReason.ArtistChanged)
        {
          if (BackgroundManager.BackgroundChangeTrigger == BackgroundChangeTriggerType.Interval && BackgroundManager.ArtistBackgroundActive)
          {
            UpdateBackground();
          }
        }
        else if (reason == UpdateReason.CategoryInfoChanged)
        {
          UpdateCategoryInfoNoCover();
        }
        else if (reason == UpdateReason.ArtistInfoChanged)
        {
          UpdateArtistInfoNoCover();
        }
        else
        {
          if (BackgroundManager.BackgroundChangeTrigger == BackgroundChangeTriggerType.Interval && DateTime.Now > lastBackgroundChangeTrigger + TimeSpan.FromSeconds(BackgroundManager.BackgroundDuration))
          {
            UpdateBackground();
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("PresentationWindow '{0}' Update Error, Exception {1}", Title, ex));
      }

    }
    /// <summary>
    /// The main window assigns the next mood image only when NoCoverIndex is not -1; other windows
    /// leave the category info unchanged.
    /// </summary>
    private void UpdateCategoryInfoNoCover()
    {
      if (IsMainWindow && PlayerInfo.Instance.CategoryInfo.NoCoverIndex != -1)
      {
        PlayerInfo.Instance.CategoryInfo.ThumbnailFileName = GetNextMoodImage();
      }
    }

    private void UpdateArtistInfoNoCover()
    {
      if (IsMainWindow && PlayerInfo.Instance.ArtistInfo.NoCoverIndex != -1)
      {
        PlayerInfo.Instance.ArtistInfo.ThumbnailFileName = GetNextMoodImage();
      }
    }
    /// <summary>
    /// The time is recorded before the layout is asked to change, so the next interval is counted
    /// from this request.
    /// </summary>
    private void UpdateBackground()
    {
      lastBackgroundChangeTrigger = DateTime.Now;
      if (currentLayout != null)
        currentLayout.Update(UpdateReason.BackgroundChange);
    }

    public void UpdateVisibility()
    {
      try
      {
        if (currentLayout != null)
          currentLayout.UpdateVisibility();
      }
      catch (System.Exception ex)
      {
        LookupExtensions.Log.Error(string.Format("PresentationWindow '{0}' UpdateVisibility Error. Exception: {1}", Title, ex));
      }
    }

    /// <summary>
    /// Main-window steps run in this order: thumbnail default sizes, cover scale, scaling, a
    /// thumbnail reset, then the view mode switches to Collection. UpdateLayoutScaling is called
    /// even if the DesiredCoverScale setter skipped it because the value was unchanged.
    /// mainGrid.UpdateLayout forces measure and arrange, so that the Start update, the visibility
    /// pass and the fade-in see real sizes. Errors are logged and the window stays without a
    /// layout.
    /// </summary>
    public void SetLayout(XmlDocument xmlDoc, string basePath, CoverScaleType coverScaleType)
    {

      try
      {
        LookupExtensions.Log.Info(string.Format("PresentationWindow::SetNextLayout. Set Next Layout with BasePath: {0}", basePath));

        // The old layout fades out and is disposed before the new one is built in the same grid.
        // When xmlDoc is null the window is left without a layout.
        if (currentLayout != null)
          currentLayout.FadeOutAndDispose();
        currentLayout = null;

        if (xmlDoc != null)
        {
          // The document root must be named VisualizerLayout; otherwise SelectSingleNode yields
          // null and that null is passed to Layout as it is.
          XmlNode layoutNode = xmlDoc.SelectSingleNode("VisualizerLayout");

          currentLayout = new Layout(this, mainGrid, layoutNode, basePath);

          // These minimums limit the window size and also feed the stretch ratios in
          // UpdateLayoutScaling.
          MinWidth = currentLayout.MinWidth;
          MinHeight = currentLayout.MinHeight;

          if (IsMainWindow)
          {
            ThumbnailManager.Instance.SetCoverDefaultThumbnailSize(currentLayout.DefaultCoverImageWidth, currentLayout.DefaultCoverImageHeight);
            ThumbnailManager.Instance.SetArtistDefaultThumbnailSize(currentLayout.DefaultArtistImageWidth, currentLayout.DefaultArtistImageHeight);
            ThumbnailManager.Instance.SetCategoryDefaultThumbnailSize(currentLayout.DefaultCategoryImageWidth, currentLayout.DefaultCategoryImageHeight);

            DesiredCoverScale = currentLayout.GetCoverScaleFactor(coverScaleType);

            UpdateLayoutScaling();
            UpdateThumbnailSize();
            ViewStateManager.Instance.IsNowPlayingModeSupported = Layout.IsNowPlayingModeSupported;
            ViewStateManager.Instance.Mode = ModeType.Collection;

          }
          mainGrid.UpdateLayout();

          currentLayout.Update(UpdateReason.Start);
          currentLayout.UpdateVisibility();

          currentLayout.FadeIn();

          if (IsMainWindow)
          {
            ViewStateManager.Instance.UpdateFocussedComponentList();

            UpdateArtistInfoNoCover();
            UpdateCategoryInfoNoCover();
          }

        }
      }
      catch (System.Exception ex)
      {
        LookupExtensions.Log.Error(string.Format("PresentationWindow '{0}' SetNextLayout Error. Exception: {1}", Title, ex));
      }
    }

    /// <summary>
    /// Walks up the logical parents and uses the templated parent when there is no logical parent.
    /// It returns null once the chain reaches null or an object that is not a FrameworkElement.
    /// </summary>
    public static PresentationWindow GetPresentationWindow(DependencyObject obj)
    {
      if (obj is PresentationWindow) return (PresentationWindow)obj;

      if (obj is FrameworkElement)
      {
        FrameworkElement element = (FrameworkElement)obj;
        if (element.Parent == null) return GetPresentationWindow(element.TemplatedParent);
        return GetPresentationWindow(element.Parent);
      }

      return null;
    }

    /// <summary>
    /// Closing is cancelled, so the same window can be shown again later: it is hidden instead and
    /// its update timer stops until Start is called.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      e.Cancel = true;
      Hide();
      Stop();
    }

    public bool IsLayoutActive
    {
      get { return currentLayout != null; }
    }

    /// <summary>
    /// The hook is added on Loaded, when the native handle exists, and only for the main window
    /// outside test mode.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (isMainWindow && !isTestMode)
      {
        HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        source.AddHook(new HwndSourceHook(WndProc));
      }
    }

    /// <summary>
    /// Needs the native window to exist. Test mode skips it and leaves the default buttons.
    /// </summary>
    public void HideTitleBarButtons()
    {
      if (!isTestMode)
      {
        var hwnd = new WindowInteropHelper(this).Handle;

        var currentStyle = GetWindowLongPtr(hwnd, GWL_STYLE);

        // Clears only the two box bits and keeps every other style bit: for example 0x16CF0000
        // becomes 0x16CC0000.
        SetWindowLongPtr(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
      }
    }

    /// <summary>
    /// Scrolls the component scroll panel under the mouse; over other panels or empty space nothing
    /// happens.
    /// </summary>
    public void ScrollUpDown(int delta)
    {
      var point = Mouse.GetPosition(this);
      VisualComponent hitComponent = null;
      HitSection hitSection = HitSection.Unknown;

      Panel hitPanel = DropPanelHitTest(point, ref hitComponent, ref hitSection);

      if (hitPanel != null && hitPanel is ComponentScrollPanel)
      {
        ComponentScrollPanel scrollPanel = (ComponentScrollPanel)hitPanel;

        scrollPanel.ScrollUpDown(delta);
      }
    }

    /// <summary>
    /// The flag is copied into PlayerInfo only on a real change, so bound UI sees the drag state.
    /// </summary>
    public bool IsDraggingActive
    {
      get { return isDraggingActive; }
      set
      {
        if (isDraggingActive != value)
        {
          isDraggingActive = value;

          PlayerInfo.Instance.IsDraggingActive = isDraggingActive;
        }
      }
    }

    /// <summary>
    /// As a preview handler it runs before child elements handle the click. It records activity and
    /// moves focus to the list of the scroll panel that was clicked; it never starts a drag.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (IsMainWindow)
      {
        var point = e.GetPosition(this);

        ViewStateManager.Instance.RegisterUIActivity();

        dragOverComponent = null;
        HitSection hitSection = HitSection.Unknown;
        StateGrid hitPanel = DropPanelHitTest(point, ref dragOverComponent, ref hitSection);

        if (hitPanel != null && hitPanel is ComponentScrollPanel)
        {
          ComponentScrollPanel scrollPanel = (ComponentScrollPanel)hitPanel;

          PlayerInfo.Instance.FocussedComponentList = scrollPanel.CurrentComponentList;
        }
      }
    }

    /// <summary>
    /// The hidden drag control does not catch the mouse, so the hit test finds the panel beneath
    /// it. The insert ruler or the DropPanel over-action runs only when that panel accepts the
    /// dragged component.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (IsMainWindow)
        ViewStateManager.Instance.RegisterMouseActivity(e.GetPosition(this));

      if (isDraggingActive)
      {
        var point = e.GetPosition(dragCanvas);

        dragOverComponent = null;
        HitSection hitSection = HitSection.Unknown;

        StateGrid hitPanel = DropPanelHitTest(point, ref dragOverComponent, ref hitSection);

        // Hides the ruler of the scroll panel the cursor has just left, so only one panel shows an
        // insert position at a time.
        if (dragOverPanel != null && dragOverPanel is ComponentScrollPanel && dragOverPanel != hitPanel)
        {
          ComponentScrollPanel scrollPanelJustDraggedOutOf = (ComponentScrollPanel)dragOverPanel;

          scrollPanelJustDraggedOutOf.HideInsertRuler();
        }

        double dragControlXScale = 1;
        double dragControlYScale = 1;

        if (hitPanel != null)
        {
          if (hitPanel.AcceptsDropComponent(dragSource.Component))
          {
            if (hitPanel is ComponentScrollPanel)
            {
              ComponentScrollPanel scrollPanelBeingDraggedInto = (ComponentScrollPanel)hitPanel;

              scrollPanelBeingDraggedInto.SetInsertRuler(dragOverComponent, hitSection);
            }
            else if (hitPanel is DropPanel)
            {
              // firstAppearance is true only on the first move into a given DropPanel, so its
              // over-action can tell entering apart from hovering.
              bool firstAppearance = dragOverPanel != hitPanel;

              DropPanel dropPanel = (DropPanel)hitPanel;

              dropPanel.ExecuteDragOverAction(firstAppearance);
            }
          }
        }

        // The panel is stored even when it refuses the component, so leaving it is still noticed
        // on the next move.
        dragOverPanel = hitPanel;

        dragControlXScale *= mainScale;
        dragControlYScale *= mainScale;

        RepositionDragControl(e.GetPosition(this.dragCanvas));
      }
    }

    /// <summary>
    /// The drag control fades out over 400 ms, and DragActive is cleared on every component of the
    /// source owner. The drop target is the panel from the last move, not a new hit test at the
    /// release point. A scroll panel gets an InteractionEvent with its list type and insert index;
    /// a DropPanel runs its drop action. The ruler is hidden afterwards in either case.
    /// </summary>
    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (IsMainWindow)
        ViewStateManager.Instance.RegisterMouseActivity(e.GetPosition(this));

      if (IsDraggingActive)
      {
        IsDraggingActive = false;

        var animation = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(400)));
        dragControl.BeginAnimation(UIElement.OpacityProperty, animation);

        if (dragSource.Component != null && dragSource.Component.Owner != null)
        {
          foreach (VisualComponent component in dragSource.Component.Owner.Components)
          {
            if (component.DragActive) component.DragActive = false;
          }
        }

        if (dragOverPanel != null && dragOverPanel.AcceptsDropComponent(dragSource.Component))
        {
          if (dragOverPanel is ComponentScrollPanel)
          {
            ComponentScrollPanel scrollPanel = (ComponentScrollPanel)dragOverPanel;

            if (scrollPanel.CurrentComponentList != null)
            {
              InteractionEvent interactionEvent = new InteractionEvent(dragSource.Component, scrollPanel.CurrentComponentList.ComponentListType, scrollPanel.CurrentInsertIndex);

              PlayerActionManager.SendEvent(interactionEvent);
            }

          }
          else if (dragOverPanel is DropPanel)
          {
            DropPanel dropPanel = (DropPanel)dragOverPanel;

            dropPanel.ExecuteDropAction();
          }
        }

        if (dragOverPanel != null && dragOverPanel is ComponentScrollPanel)
        {
          ComponentScrollPanel scrollPanel = (ComponentScrollPanel)dragOverPanel;

          scrollPanel.HideInsertRuler();
        }
      }
    }

    /// <summary>
    /// DropPanelHitTest sets a hit component only for a ComponentScrollPanel, so a non-null
    /// hitComponent means hitPanel is set. Passing null to BeginAnimation removes earlier drag
    /// animations, so the new values take effect. Returns whether a drag started.
    /// </summary>
    public bool StartDragging(Point dragStartPoint)
    {
      VisualComponent hitComponent = null;
      HitSection hitSection = HitSection.Unknown;
      ComponentScrollPanel hitPanel = null;

      Panel draggedPanel = DropPanelHitTest(dragStartPoint, ref hitComponent, ref hitSection);

      if (draggedPanel is ComponentScrollPanel)
        hitPanel = (ComponentScrollPanel)draggedPanel;

      dragOverPanel = null;

      if (hitComponent != null)
      {
        dragControlScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        dragControlScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        dragControlTranslateTransform.BeginAnimation(TranslateTransform.XProperty, null);
        dragControlTranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);

        dragControl.BeginAnimation(ContentControl.OpacityProperty, null);

        dragSource = new DragSource();
        dragSource.Component = hitComponent;

        // More than one selected item in the owner marks the drag as multiselect, so the drag
        // template can show that.
        if (hitComponent.Owner != null && hitComponent.Owner.SelectCount > 1)
          dragSource.IsMultiselect = true;

        dragControl.ContentTemplate = hitPanel.DragTemplate;
        dragControl.Content = dragSource;

        dragControl.UpdateLayout();

        ContentControl contentControl = hitPanel.FindContentControlByComponent(hitComponent);

        Point startPoint = contentControl.TranslatePoint(new Point(0, 0), this);
        // The glide starts the translate offset at the original item and moves it to zero over 400
        // ms. Example: an item at (200, 100) sized 80x40 and a drag start at (230, 115) give a
        // start offset of 200-(230-40) = 10 and 100-(115-20) = 5.
        var animationStartX = startPoint.X - (dragStartPoint.X - contentControl.ActualWidth / 2);
        var animationStartY = startPoint.Y - (dragStartPoint.Y - contentControl.ActualHeight / 2);

        var animation = new DoubleAnimation(animationStartX, 0, TimeSpan.FromMilliseconds(400));
        dragControlTranslateTransform.BeginAnimation(TranslateTransform.XProperty, animation);

        animation = new DoubleAnimation(animationStartY, 0, TimeSpan.FromMilliseconds(400));
        dragControlTranslateTransform.BeginAnimation(TranslateTransform.YProperty, animation);

        dragControl.Opacity = 1;

        // 100 ticks of about 10 ms each keep the control on the cursor for roughly a second, even
        // when no MouseMove arrives.
        repositionCounter = 100;

        repositionTimer.Start();

        IsDraggingActive = true;
      }
      else
      {
        IsDraggingActive = false;
      }

      return IsDraggingActive;
    }

    /// <summary>
    /// Stops once the drag has ended or the counter reaches zero; each tick re-centres the control
    /// on the cursor.
    /// </summary>
    private void RepositionTimer_Tick(object sender, EventArgs e)
    {
      if (isDraggingActive && repositionCounter > 0)
      {
        RepositionDragControl(Mouse.GetPosition(dragCanvas));
        repositionCounter--;
      }
      else
        repositionTimer.Stop();
    }

    private void RepositionDragControl(Point dragStartPoint)
    {
      Canvas.SetLeft(dragControl, dragStartPoint.X - dragControl.ActualWidth / 2);
      Canvas.SetTop(dragControl, dragStartPoint.Y - dragControl.ActualHeight / 2);
    }

    /// <summary>
    /// Shared buffer that DropPanelHitTest clears first; ProcessHitTestResult stops after the first
    /// hit, so it holds at most one visual.
    /// </summary>
    private List<DependencyObject> hitResultsList = new List<DependencyObject>();

    public HitTestResultBehavior ProcessHitTestResult(HitTestResult result)
    {
      hitResultsList.Add(result.VisualHit);
      return HitTestResultBehavior.Stop;
    }

    /// <summary>
    /// Skips elements that ignore hit testing, and StateGrids that are not Visible, along with
    /// their children, so hidden panels and the drag overlay are never hit.
    /// </summary>
    public HitTestFilterBehavior ProcessHitTestFilter(DependencyObject o)
    {
      var uiElement = o as UIElement;
      if (uiElement != null && (uiElement.IsHitTestVisible == false || (uiElement is StateGrid && uiElement.Visibility != System.Windows.Visibility.Visible)))
      {
        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
      }
      return HitTestFilterBehavior.Continue;
    }

    /// <summary>
    /// Walks up from the hit visual to the nearest ComponentScrollPanel or DropPanel, using the
    /// templated parent where there is no logical parent. Passing the end-margin grid sets
    /// spaceFillerHit. Returns null when no panel is found.
    /// </summary>
    private static StateGrid GetDropPanel(DependencyObject obj, ref ContentControl hitContentControl, ref bool spaceFillerHit)
    {
      if (obj is ComponentScrollPanel)
      {
        return (StateGrid)obj;
      }

      if (obj is DropPanel)
      {
        return (StateGrid)obj;
      }

      if (obj is ContentControl && ((ContentControl)obj).Content is VisualComponent)
        hitContentControl = (ContentControl)obj;

      if (obj is Grid)
      {
        if (((Grid)obj).Name == "scrollView_endMarginPanel")
          spaceFillerHit = true;
      }

      if (obj is FrameworkElement)
      {
        FrameworkElement element = (FrameworkElement)obj;
        if (element.Parent == null) return GetDropPanel(element.TemplatedParent, ref hitContentControl, ref spaceFillerHit);
        return GetDropPanel(element.Parent, ref hitContentControl, ref spaceFillerHit);
      }

      return null;
    }

    /// <summary>
    /// The point is hit-tested relative to the window. A hit on the end-margin grid sets the
    /// section to ScrollPanelBottom and leaves hitComponent as it was. A scroll panel reports the
    /// component and section under the cursor. For a DropPanel both refs stay as passed in.
    /// </summary>
    private StateGrid DropPanelHitTest(Point point, ref VisualComponent hitComponent, ref HitSection hitSection)
    {
      hitResultsList.Clear();
      VisualTreeHelper.HitTest(this, (filterTarget) => ProcessHitTestFilter(filterTarget), result => ProcessHitTestResult(result), new PointHitTestParameters(point));

      if (hitResultsList.Count > 0)
      {
        ContentControl hitContentControl = null;
        bool spaceFillerHit = false;
        StateGrid stateGrid = GetDropPanel(hitResultsList[0], ref hitContentControl, ref spaceFillerHit);

        if (spaceFillerHit)
        {
          hitSection = HitSection.ScrollPanelBottom;
        }
        else if (stateGrid is ComponentScrollPanel)
        {
          ComponentScrollPanel panel = (ComponentScrollPanel)stateGrid;
          Point panelPoint = dragCanvas.TranslatePoint(point, panel);
          hitComponent = panel.ComponentAtCursor(panelPoint, out hitSection);
        }

        return stateGrid;
      }
      else
        return null;
    }

    public DragSource DragSource
    {
      get { return dragSource; }
    }

    private void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateLayoutScaling();
    }

    /// <summary>
    /// Hands out mood images in rotation and returns an empty string when there are none. Example:
    /// with 3 images and the index at 3, the index resets to 0, image 0 is returned and the index
    /// becomes 1. The not-less-than test also copes with an array that has shrunk.
    /// </summary>
    public string GetNextMoodImage()
    {
      string nextImage = string.Empty;

      if (MoodImages != null && MoodImages.Length > 0)
      {
        if (!(moodImageIndex < MoodImages.Length))
          moodImageIndex = 0;

        nextImage = MoodImages[moodImageIndex];
        moodImageIndex++;
      }

      return nextImage;
    }
  }
}
