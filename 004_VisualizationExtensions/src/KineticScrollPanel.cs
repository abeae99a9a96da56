/*
 * Wraps a ScrollViewer with hidden scroll bars and drives it both from mouse presses and from an
 * animated dependency property. A press records where it began and at which offset; moves past the
 * threshold choose between scrolling by hand and handing a drag to the PresentationWindow, and the
 * release either starts a glide from the measured speed or raises ComponentClicked. Programmatic
 * scrolls go through ScrollSmoothToPos, which animates AnimatedOffsetProperty; its change callback
 * moves the viewer only while isScrolling is set. IsControlled is recomputed from pressed,
 * scrollingByHand and isScrolling.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VisualizationExtensions
{
    /// <summary>
    /// The scroller of a ComponentScrollPanel. A press that moves vertically scrolls the list and
    /// keeps gliding after release; a press that moves sideways starts dragging the component when
    /// dragging is enabled; a press released in place is a click on the component under it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class KineticScrollPanel : Grid
    {
        /// <summary>
        /// Movement in pixels before a press counts as scrolling or dragging.
        /// </summary>
        private const double MoveThreshold = 10;
        /// <summary>
        /// Length of the glide after a release, and also the time factor that turns the release
        /// speed into a glide distance.
        /// </summary>
        private const double GlideMilliseconds = 800;

        /// <summary>
        /// Written only by the ScrollChanged handler, so it always follows the viewer's real
        /// offset, whether set by hand, by a jump or by an animation.
        /// </summary>
        public static readonly DependencyProperty ActualScrollPositionProperty =
            DependencyProperty.Register("ActualScrollPosition", typeof(double), typeof(KineticScrollPanel),
                new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty IsControlledProperty =
            DependencyProperty.Register("IsControlled", typeof(bool), typeof(KineticScrollPanel),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Animated stand-in for the scroll offset, which the ScrollViewer does not let animate.
        /// </summary>
        private static readonly DependencyProperty AnimatedOffsetProperty =
            DependencyProperty.Register("AnimatedOffset", typeof(double), typeof(KineticScrollPanel),
                new FrameworkPropertyMetadata(0.0, OnAnimatedOffsetChanged));

        public ScrollViewer scrollViewer;

        internal event ComponentClickedHandler ComponentClicked;

        private bool isScrolling;
        private bool pressed;
        private bool scrollingByHand;
        private MouseButton pressedButton;
        private int clickCount;
        private Point pressPoint;
        private double pressOffset;
        private VisualComponent pressedComponent;
        private bool headerAreaHit;
        private bool coverAreaHit;
        /// <summary>
        /// The last five hand-scroll positions at most, with their times, read by ReleaseVelocity;
        /// cleared at every press.
        /// </summary>
        private List<KeyValuePair<DateTime, double>> moveSamples = new List<KeyValuePair<DateTime, double>>();

        public KineticScrollPanel()
        {
            scrollViewer = new ScrollViewer();
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollViewer.Focusable = false;
            // Preview events travel down from the viewer before the item controls inside it get
            // the press, so the panel sees every press and can mark moves handled.
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            scrollViewer.PreviewMouseDown += ScrollViewer_PreviewMouseDown;
            scrollViewer.PreviewMouseMove += ScrollViewer_PreviewMouseMove;
            scrollViewer.PreviewMouseUp += ScrollViewer_PreviewMouseUp;
            scrollViewer.LostMouseCapture += (sender, e) =>
            {
                // Only the scroller's own capture ends a press; item controls capture too.
                if (e.OriginalSource == scrollViewer)
                    EndPress();
            };
            Children.Add(scrollViewer);
        }

        /// <summary>
        /// Returns null when the content is not a Panel.
        /// </summary>
        public Panel ContentPanel
        {
            get { return scrollViewer.Content as Panel; }
            set { scrollViewer.Content = value; }
        }

        /// <summary>
        /// Scroll offset as a fraction 0..1 of the scrollable range.
        /// </summary>
        public double ActualScrollPosition
        {
            get { return (double)GetValue(ActualScrollPositionProperty); }
            private set { SetValue(ActualScrollPositionProperty, value); }
        }

        /// <summary>
        /// True while the user holds the list or it is still gliding.
        /// </summary>
        public bool IsControlled
        {
            get { return (bool)GetValue(IsControlledProperty); }
            private set { SetValue(IsControlledProperty, value); }
        }

        public bool IsScrolling
        {
            get { return isScrolling || scrollingByHand; }
        }

        public double ScrollViewerActualOffset
        {
            get { return scrollViewer.VerticalOffset; }
        }

        public double ScrollViewerActualSize
        {
            get { return scrollViewer.ViewportHeight; }
        }

        public double ScrollViewerScrollableSize
        {
            get { return scrollViewer.ScrollableHeight; }
        }

        public double GetPageCount()
        {
            // With no viewport height yet, 0 pages is returned instead of dividing by zero.
            // Example: an extent of 3000 over a 600 viewport gives 5 pages.
            if (scrollViewer.ViewportHeight <= 0)
                return 0;
            return scrollViewer.ExtentHeight / scrollViewer.ViewportHeight;
        }

        /// <summary>
        /// After the content shrank, an offset past the end glides back to the end.
        /// </summary>
        public void CheckBounceBack()
        {
            // Layout is forced first, so ScrollableHeight already reflects the shrunk content when
            // it is compared.
            scrollViewer.UpdateLayout();
            if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight)
                ScrollSmoothToPos(scrollViewer.ScrollableHeight, 300);
        }

        public void ScrollSmoothToPos(double pos, int milliseconds)
        {
            // The target is clamped to 0..ScrollableHeight; the new animation starts from the
            // current offset, so an interrupted glide carries on from where it stands without a
            // jump.
            pos = Clamp(pos);
            StopAnimation();
            isScrolling = true;
            UpdateIsControlled();
            DoubleAnimation animation = new DoubleAnimation(scrollViewer.VerticalOffset, pos, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            animation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            animation.Completed += (sender, e) =>
            {
                // The identity check stops an older animation that was already replaced from
                // ending the scrolling state of the newer one.
                if (isScrolling && animation == runningAnimation)
                {
                    isScrolling = false;
                    UpdateIsControlled();
                }
            };
            runningAnimation = animation;
            BeginAnimation(AnimatedOffsetProperty, animation);
        }

        private DoubleAnimation runningAnimation;

        public void ScrollTo(double pos, bool smooth)
        {
            if (smooth)
            {
                ScrollSmoothToPos(pos, 300);
            }
            else
            {
                StopAnimation();
                scrollViewer.ScrollToVerticalOffset(Clamp(pos));
            }
        }

        public void ScrollToDesiredRelativePosition(double relativePosition)
        {
            // relativePosition is a fraction like ActualScrollPosition. Example: 0.5 of a 2000
            // pixel scrollable height jumps to 1000 without animation.
            ScrollTo(relativePosition * scrollViewer.ScrollableHeight, false);
        }

        /// <summary>
        /// A wheel delta (120 a notch) scrolls by as many pixels, upwards for a positive delta.
        /// </summary>
        public void ScrollUpDown(int delta)
        {
            // While an animation runs, the step is taken from its target rather than the live
            // offset, so quick notches add up. Example: from offset 400, two deltas of 120 in a
            // row aim at 280 and then 160.
            double from = isScrolling ? RunningTarget : scrollViewer.VerticalOffset;
            ScrollSmoothToPos(from - delta, 200);
        }

        private double RunningTarget
        {
            // Falls back to the live offset when no animation with a target exists.
            get { return runningAnimation != null && runningAnimation.To.HasValue ? runningAnimation.To.Value : scrollViewer.VerticalOffset; }
        }

        private double Clamp(double pos)
        {
            // When the content is no taller than the viewport, ScrollableHeight is 0 and every
            // position clamps to 0.
            return Math.Max(0, Math.Min(pos, scrollViewer.ScrollableHeight));
        }

        private void StopAnimation()
        {
            // isScrolling goes down first, so the released animation value is not applied.
            isScrolling = false;
            runningAnimation = null;
            BeginAnimation(AnimatedOffsetProperty, null);
            UpdateIsControlled();
        }

        private static void OnAnimatedOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            KineticScrollPanel panel = (KineticScrollPanel)target;
            // Animation frames move the viewer only while isScrolling holds, so a stopped or
            // replaced animation leaves the offset alone.
            if (panel.isScrolling)
                panel.scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        private void UpdateIsControlled()
        {
            // The property is written only when the value changes, so listeners see one
            // notification per transition.
            bool controlled = pressed || IsScrolling;
            if (IsControlled != controlled)
                IsControlled = controlled;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double scrollable = scrollViewer.ScrollableHeight;
            // Example: an offset of 300 in a 1200 scrollable height stores 0.25; content that
            // cannot scroll stores 0 instead of dividing by zero.
            ActualScrollPosition = scrollable > 0 ? scrollViewer.VerticalOffset / scrollable : 0;
        }

        private void ScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left and right buttons start a press; other buttons are left to the
            // content.
            if (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
                return;

            // A press stops any glide or smooth scroll at once, so grabbing a moving list holds it
            // where it is.
            StopAnimation();
            pressed = true;
            scrollingByHand = false;
            pressedButton = e.ChangedButton;
            clickCount = e.ClickCount;
            pressPoint = e.GetPosition(this);
            pressOffset = scrollViewer.VerticalOffset;
            moveSamples.Clear();
            // The component and its header and cover hits are fixed at press time; later moves and
            // the release act on this same component.
            pressedComponent = FindComponent(e.OriginalSource as DependencyObject, out headerAreaHit, out coverAreaHit);
            UpdateIsControlled();
        }

        private void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button press can scroll or drag; a right press can only end as a click.
            if (!pressed || pressedButton != MouseButton.Left)
                return;

            Point point = e.GetPosition(this);
            double dx = point.X - pressPoint.X;
            double dy = point.Y - pressPoint.Y;

            if (!scrollingByHand)
            {
                // A drag needs the sideways move past the threshold and larger than the vertical
                // one, a component under the press and dragging enabled; otherwise the press may
                // still become a scroll.
                if (Math.Abs(dx) > MoveThreshold && Math.Abs(dx) > Math.Abs(dy) && pressedComponent != null &&
                    PlayerActionManager.Instance.DraggingEnabled)
                {
                    StartDragging(e);
                    return;
                }
                // Within the threshold vertically nothing happens yet, so a small jitter still
                // ends as a click. Past it, the viewer captures the mouse, so moves and the
                // release reach it even outside the panel.
                if (Math.Abs(dy) <= MoveThreshold)
                    return;
                scrollingByHand = true;
                scrollViewer.CaptureMouse();
            }

            // The offset follows the pointer from where the press began: moving 50 pixels down
            // from offset 300 shows offset 250. Handled keeps the item controls from seeing the
            // move.
            scrollViewer.ScrollToVerticalOffset(Clamp(pressOffset - dy));
            moveSamples.Add(new KeyValuePair<DateTime, double>(DateTime.Now, point.Y));
            if (moveSamples.Count > 5)
                moveSamples.RemoveAt(0);
            e.Handled = true;
        }

        private void ScrollViewer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!pressed || e.ChangedButton != pressedButton)
                return;

            if (scrollingByHand)
            {
                // The speed is read before EndPress; the glide runs opposite to the pointer's
                // motion. Example: 1.5 pixels per millisecond downward from offset 1000 aims at
                // 1000 - 1.5 * 800 / 2 = 400.
                double velocity = ReleaseVelocity();
                EndPress();
                // Releasing capture raises LostMouseCapture, which calls EndPress again; that
                // second call changes nothing.
                scrollViewer.ReleaseMouseCapture();
                // Pixels per millisecond, carried on for the glide with an easing that slows down.
                if (Math.Abs(velocity) > 0.1)
                    ScrollSmoothToPos(scrollViewer.VerticalOffset - velocity * GlideMilliseconds / 2, (int)GlideMilliseconds);
                e.Handled = true;
            }
            else
            {
                // A release without hand scrolling is a click on the pressed component, and a
                // press over no component raises nothing; the click count taken at the press
                // decides the double click.
                EndPress();
                if (pressedComponent != null)
                {
                    Point point = e.GetPosition(this);
                    RaiseComponentClicked(point, pressedButton == MouseButton.Right, clickCount >= 2, false);
                }
            }
        }

        private void EndPress()
        {
            pressed = false;
            scrollingByHand = false;
            UpdateIsControlled();
        }

        /// <summary>
        /// The component is first clicked with DragProposed, so it is selected (or the selection
        /// kept) before the window builds the drag visual from it.
        /// </summary>
        private void StartDragging(MouseEventArgs e)
        {
            // The press ends before the hand-off, so this panel stops treating further moves as
            // its own; without a PresentationWindow around it, nothing more happens.
            EndPress();
            PresentationWindow presentationWindow = Window.GetWindow(this) as PresentationWindow;
            if (presentationWindow == null)
                return;
            // The press point, not the point where the sideways move was detected, is used both
            // for the click and, in window coordinates, for the drag.
            RaiseComponentClicked(pressPoint, false, false, true);
            Point windowPoint = TranslatePoint(pressPoint, presentationWindow);
            presentationWindow.StartDragging(windowPoint);
        }

        private void RaiseComponentClicked(Point point, bool rightClick, bool doubleClick, bool dragProposed)
        {
            if (ComponentClicked == null)
                return;
            ComponentActionEventArgs args = new ComponentActionEventArgs();
            args.VisualComponent = pressedComponent;
            // A header item counts as a header hit wherever it was clicked. pressedComponent is
            // never null here, because every caller checks it first.
            args.HeaderAreaHit = headerAreaHit || pressedComponent.IsHeader;
            args.CoverAreaHit = coverAreaHit;
            args.RightClick = rightClick;
            args.DoubleClick = doubleClick;
            args.DragProposed = dragProposed;
            args.PosX = point.X;
            args.PosY = point.Y;
            ComponentClicked(this, args);
        }

        private double ReleaseVelocity()
        {
            if (moveSamples.Count < 2)
                return 0;
            // Speed across the kept samples, in pixels per millisecond. Example: Y 100 and Y 160
            // taken 40 ms apart give 1.5.
            KeyValuePair<DateTime, double> first = moveSamples[0];
            KeyValuePair<DateTime, double> last = moveSamples[moveSamples.Count - 1];
            double milliseconds = (last.Key - first.Key).TotalMilliseconds;
            // A pause before the release stops the glide.
            if (milliseconds <= 0 || (DateTime.Now - last.Key).TotalMilliseconds > 100)
                return 0;
            return (last.Value - first.Value) / milliseconds;
        }

        /// <summary>
        /// Walks up from the element hit to the item view holding a component. Template elements
        /// named HeaderArea or CoverArea on the way mark the header or cover as hit.
        /// </summary>
        private static VisualComponent FindComponent(DependencyObject obj, out bool headerArea, out bool coverArea)
        {
            headerArea = false;
            coverArea = false;
            // The walk climbs the visual tree, or the logical tree for elements that are not
            // visuals, and stops at the first ScrollViewer above the hit, so it never looks past
            // its own scroller.
            while (obj != null)
            {
                FrameworkElement element = obj as FrameworkElement;
                if (element != null)
                {
                    if (element.Name == "HeaderArea") headerArea = true;
                    if (element.Name == "CoverArea") coverArea = true;
                }
                ContentControl contentControl = obj as ContentControl;
                // The first ContentControl holding a VisualComponent ends the walk, and the header
                // and cover flags gathered on the way belong to that item.
                if (contentControl != null && contentControl.Content is VisualComponent)
                    return (VisualComponent)contentControl.Content;
                if (obj is ScrollViewer)
                    return null;
                obj = (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(obj) : LogicalTreeHelper.GetParent(obj);
            }
            return null;
        }
    }
}
