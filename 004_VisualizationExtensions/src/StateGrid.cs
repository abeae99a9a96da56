using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VisualizationExtensions
{
    /// <summary>
    /// Base of the layout panels. Layout calls Init once, then Update for every update reason and
    /// UpdateVisibility after each update. The panel is shown while its dependencies hold:
    /// each list entry is an element whose Tag names a value, e.g.
    /// &lt;FrameworkElement Tag="CollectionMenu"/&gt; in ViewDependencies. A non-empty list must
    /// contain the current view (ViewType), an active overlay (OverlayType), the current mode
    /// (ModeType) or the selection (SelectionType); any HidingOnType entry that
    /// applies hides the panel.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StateGrid : Grid, IHideableElement
    {
        public static readonly DependencyProperty ContentSourceProperty =
            DependencyProperty.Register("ContentSource", typeof(ContentSourceType), typeof(StateGrid),
                new FrameworkPropertyMetadata(ContentSourceType.None));

        public static readonly DependencyProperty HiddenProperty =
            DependencyProperty.Register("Hidden", typeof(bool), typeof(StateGrid),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty UseAspectRatioProperty =
            DependencyProperty.Register("UseAspectRatio", typeof(AspectRatio), typeof(StateGrid),
                new FrameworkPropertyMetadata(AspectRatio.Parent, OnAlignmentChanged));

        public static readonly DependencyProperty DesignWidthProperty =
            DependencyProperty.Register("DesignWidth", typeof(double), typeof(StateGrid),
                new FrameworkPropertyMetadata(1920.0, OnAlignmentChanged));

        public static readonly DependencyProperty DesignHeightProperty =
            DependencyProperty.Register("DesignHeight", typeof(double), typeof(StateGrid),
                new FrameworkPropertyMetadata(1080.0, OnAlignmentChanged));

        public static readonly DependencyProperty ShouldBeVisibleProperty =
            DependencyProperty.Register("ShouldBeVisible", typeof(bool), typeof(StateGrid),
                new FrameworkPropertyMetadata(true, OnShouldBeVisibleChanged));

        public static readonly DependencyProperty VisibilityTransistionTimeProperty =
            DependencyProperty.Register("VisibilityTransistionTime", typeof(Duration), typeof(StateGrid),
                new FrameworkPropertyMetadata(new Duration(TimeSpan.FromSeconds(0.3))));

        protected PresentationWindow presentationWindow;

        public StateGrid()
        {
            ViewDependencies = new List<FrameworkElement>();
            OverlayDependencies = new List<FrameworkElement>();
            ModeDependencies = new List<FrameworkElement>();
            SelectionDependencies = new List<FrameworkElement>();
            HidingOnDependencies = new List<FrameworkElement>();
        }

        public ContentSourceType ContentSource
        {
            get { return (ContentSourceType)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        /// <summary>
        /// True while the panel is hidden by its dependencies; hidden panels load no media.
        /// </summary>
        public bool Hidden
        {
            get { return (bool)GetValue(HiddenProperty); }
            set { SetValue(HiddenProperty, value); }
        }

        public AspectRatio UseAspectRatio
        {
            get { return (AspectRatio)GetValue(UseAspectRatioProperty); }
            set { SetValue(UseAspectRatioProperty, value); }
        }

        public double DesignWidth
        {
            get { return (double)GetValue(DesignWidthProperty); }
            set { SetValue(DesignWidthProperty, value); }
        }

        public double DesignHeight
        {
            get { return (double)GetValue(DesignHeightProperty); }
            set { SetValue(DesignHeightProperty, value); }
        }

        public bool ShouldBeVisible
        {
            get { return (bool)GetValue(ShouldBeVisibleProperty); }
            set { SetValue(ShouldBeVisibleProperty, value); }
        }

        public Duration VisibilityTransistionTime
        {
            get { return (Duration)GetValue(VisibilityTransistionTimeProperty); }
            set { SetValue(VisibilityTransistionTimeProperty, value); }
        }

        public List<FrameworkElement> ViewDependencies { get; set; }

        public List<FrameworkElement> OverlayDependencies { get; set; }

        public List<FrameworkElement> ModeDependencies { get; set; }

        public List<FrameworkElement> SelectionDependencies { get; set; }

        public List<FrameworkElement> HidingOnDependencies { get; set; }

        private static void OnAlignmentChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            StateGrid stateGrid = target as StateGrid;
            if (stateGrid != null)
                stateGrid.Align();
        }

        private static void OnShouldBeVisibleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            StateGrid stateGrid = target as StateGrid;
            if (stateGrid != null)
            {
                if ((bool)e.NewValue)
                    stateGrid.Show();
                else
                    stateGrid.Hide();
            }
        }

        public virtual void Init(PresentationWindow presentationWindow)
        {
            this.presentationWindow = presentationWindow;
        }

        public virtual void Update(UpdateReason updateReason)
        {
        }

        public virtual bool AcceptsDropComponent(VisualComponent component)
        {
            return false;
        }

        /// <summary>
        /// Sizes the content to the panel; panels with aspect-ratio content override it.
        /// </summary>
        protected virtual void Align()
        {
        }

        protected virtual void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;
        }

        public void UpdateVisibility()
        {
            bool visible = Matches(ViewDependencies, ViewStateManager.Instance.View) &&
                Matches(ModeDependencies, ViewStateManager.Instance.Mode) &&
                Matches(SelectionDependencies, ViewStateManager.Instance.Selection);

            if (visible && OverlayDependencies.Count > 0)
            {
                visible = false;
                foreach (FrameworkElement dependency in OverlayDependencies)
                {
                    OverlayType overlay;
                    if (TryParse(dependency, out overlay) && IsOverlayActive(overlay))
                        visible = true;
                }
            }

            foreach (FrameworkElement dependency in HidingOnDependencies)
            {
                HidingOnType hidingOn;
                if (TryParse(dependency, out hidingOn) && IsHidingConditionMet(hidingOn))
                    visible = false;
            }

            ShouldBeVisible = visible;
        }

        public void Show()
        {
            if (!Hidden)
                return;
            Hidden = false;
            // Panels skip updates while hidden, so they catch up now: a media fader loads the clip
            // announced meanwhile, which SetVisibility then plays.
            Update(UpdateReason.UnHidden);
            SetVisibility(Visibility.Visible);
            BeginAnimation(OpacityProperty, new DoubleAnimation(1.0, VisibilityTransistionTime));
        }

        public void Hide()
        {
            if (Hidden)
                return;
            Hidden = true;
            DoubleAnimation animation = new DoubleAnimation(0.0, VisibilityTransistionTime);
            animation.Completed += (sender, e) =>
            {
                if (Hidden)
                    SetVisibility(Visibility.Hidden);
            };
            BeginAnimation(OpacityProperty, animation);
        }

        private static bool TryParse<T>(FrameworkElement dependency, out T value) where T : struct
        {
            value = default(T);
            return dependency.Tag != null && Enum.TryParse(dependency.Tag.ToString(), out value);
        }

        private static bool Matches<T>(List<FrameworkElement> dependencies, T current) where T : struct
        {
            if (dependencies.Count == 0)
                return true;
            foreach (FrameworkElement dependency in dependencies)
            {
                T value;
                if (TryParse(dependency, out value) && value.Equals(current))
                    return true;
            }
            return false;
        }

        private bool IsOverlayActive(OverlayType overlay)
        {
            PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
            switch (overlay)
            {
                case OverlayType.PromoScheduledMedia: return promoInfo != null && promoInfo.ScheduledMediaVisible;
                case OverlayType.PromoText: return promoInfo != null && promoInfo.TextVisible;
                case OverlayType.PromoLogoImage: return promoInfo != null && promoInfo.LogoImageVisible;
                default: return ViewStateManager.Instance.IsOverlayActive(overlay);
            }
        }

        private bool IsHidingConditionMet(HidingOnType hidingOn)
        {
            switch (hidingOn)
            {
                case HidingOnType.VideoIsPlaying: return presentationWindow != null && presentationWindow.IsVideoActive;
                case HidingOnType.MediaPromotionIsPlaying: return presentationWindow != null && presentationWindow.IsMediaPromoActive;
                case HidingOnType.ViewIsNowPlayingAsleep: return ViewStateManager.Instance.View == ViewType.NowPlayingAsleep;
                case HidingOnType.ViewIsSettings: return ViewStateManager.Instance.View == ViewType.Settings;
                case HidingOnType.ArtistImageFullScreen: return ViewStateManager.Instance.View == ViewType.ArtistPictures;
                case HidingOnType.AlbumImageFullScreen: return ViewStateManager.Instance.View == ViewType.AlbumPictures;
                case HidingOnType.VideoFullScreen: return IsOverlayActive(OverlayType.VideoFullScreen);
                case HidingOnType.SongTransition: return IsOverlayActive(OverlayType.SongTransition);
                case HidingOnType.SongAnnouncement: return IsOverlayActive(OverlayType.SongAnnouncement);
                case HidingOnType.VideoPanel: return IsOverlayActive(OverlayType.VideoPanel);
                case HidingOnType.OverlayIsNowPlayingRating: return IsOverlayActive(OverlayType.NowPlayingRating);
                default: return false;
            }
        }
    }
}
