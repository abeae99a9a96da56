/*
 * Shows a fading control beside a ComponentScrollPanel and turns vertical mouse drags on it into a
 * relative scroll position. Assigning the panel binds ShouldBeVisible to the panel's
 * ScrollIndicationRequested, Awake to its KineticScrollPanel's IsControlled, and the panel's
 * DesiredRelativePosition to this control's DesiredPosition. Flag changes and mouse presses run
 * CheckAppearance, which either fades in, fades out at once, or starts a one-second timer that
 * fades out if the control is still idle. Drag positions are held in a field and pushed to
 * DesiredPosition by a 100 ms timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VisualizationExtensions
{
	[System.Runtime.InteropServices.ComVisible(false)]
    public class SensePanel : Control
	{
		public bool Awake
		{
			get { return (bool)GetValue(AwakeProperty); }
			set { SetValue(AwakeProperty, value); }
		}

		public static DependencyProperty AwakeProperty = DependencyProperty.RegisterAttached("Awake",
																	   typeof(bool),
																	   typeof(SensePanel), new UIPropertyMetadata(false, new PropertyChangedCallback(OnAwakeChanged)));

		public bool ShouldBeVisible
		{
			get { return (bool)GetValue(ShouldBeVisibleProperty); }
			set { SetValue(ShouldBeVisibleProperty, value); }
		}

		public static readonly DependencyProperty ShouldBeVisibleProperty = DependencyProperty.RegisterAttached("ShouldBeVisible",
																	   typeof(bool),
																	   typeof(SensePanel), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnShouldBeVisibleChanged)));

		public double VisibilityTransistionTime
		{
			get { return (double)GetValue(VisibilityTransistionTimeProperty); }
			set { SetValue(VisibilityTransistionTimeProperty, value); }
		}

		public static readonly DependencyProperty VisibilityTransistionTimeProperty = DependencyProperty.RegisterAttached("VisibilityTransistionTime",
																	   typeof(double),
																	   typeof(SensePanel), new FrameworkPropertyMetadata(0.3));

		/// <summary>
		/// Drag position as a fraction, from 0 at the top to 1 at the lowest thumb position,
		/// written by updateTimer_Tick.
		/// </summary>
		public double DesiredPosition
		{
			get { return (double)GetValue(DesiredPositionProperty); }
			set { SetValue(DesiredPositionProperty, value); }
		}

		public static DependencyProperty DesiredPositionProperty = DependencyProperty.RegisterAttached("DesiredPosition",
																	   typeof(double),
																	   typeof(SensePanel), new UIPropertyMetadata(0.0));

		public ComponentScrollPanel ComponentScrollPanel
		{
			get { return (ComponentScrollPanel)GetValue(ComponentScrollPanelProperty); }
			set { SetValue(ComponentScrollPanelProperty, value); }
		}

		public static readonly DependencyProperty ComponentScrollPanelProperty = DependencyProperty.RegisterAttached("ComponentScrollPanel",
																	  typeof(ComponentScrollPanel),
																	  typeof(SensePanel),
																	  new UIPropertyMetadata(null, new PropertyChangedCallback(OnComponentScrollPanelChanged)));

		public double ThumbSize
		{
			get { return (double)GetValue(ThumbSizeProperty); }
			set { SetValue(ThumbSizeProperty, value); }
		}

		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.RegisterAttached("ThumbSize",
																	  typeof(double),
																	  typeof(SensePanel),
																	  new UIPropertyMetadata(0.0));


		private static void OnAwakeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			SensePanel sensePanel = target as SensePanel;
			if (sensePanel != null)
			{
				sensePanel.CheckAppearance();
			}
		}

		private static void OnShouldBeVisibleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			SensePanel sensePanel = target as SensePanel;
			if (sensePanel != null)
			{
				sensePanel.CheckAppearance();
			}
		}


		private static void OnComponentScrollPanelChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			SensePanel sensePanel = target as SensePanel;
			if (sensePanel != null)
			{
				ComponentScrollPanel csp = (ComponentScrollPanel)e.NewValue;
				if (csp != null)
				{
                    // A fresh Binding is built for each target because a Binding cannot be changed
                    // once it is in use.
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
					binding.Source = csp;
					binding.Path = new PropertyPath("ScrollIndicationRequested");

					System.Windows.Data.BindingOperations.SetBinding(sensePanel, SensePanel.ShouldBeVisibleProperty, binding);

					binding = new System.Windows.Data.Binding();
					binding.Source = csp.KineticScrollPanel;
					binding.Path = new PropertyPath("IsControlled");

					System.Windows.Data.BindingOperations.SetBinding(sensePanel, SensePanel.AwakeProperty, binding);

					binding = new System.Windows.Data.Binding();
					binding.Source = sensePanel;
					binding.Path = new PropertyPath("DesiredPosition");

					// This binding runs the other way: the scroll panel is the target and follows
					// the position this control computes while dragging.
					System.Windows.Data.BindingOperations.SetBinding(csp, VisualizationExtensions.ComponentScrollPanel.DesiredRelativePositionProperty, binding);
				}
			}
		}


		/// <summary>
		/// True while faded out or fading out; FadeIn and FadeOut check it so each starts an
		/// animation only on a real change.
		/// </summary>
		protected bool hidden = false;
		private double originalOpacity = 0.0;
		private DispatcherTimer delayedFadeOutTimer = new DispatcherTimer();
		/// <summary>
		/// Set when a fade-out finishes while ShouldBeVisible is still true. A later FadeOut on the
		/// already faded control then hides it once ShouldBeVisible is false.
		/// </summary>
		private bool delayedHide = false;

		public SensePanel()
		{
			delayedFadeOutTimer.Tick += new EventHandler(delayedFadeoutTimer_Tick);
			delayedFadeOutTimer.Interval = new TimeSpan(0,0,1); 

			updateTimer.Tick += new EventHandler(updateTimer_Tick);
			updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); 
		}


		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// The opacity set before initialization becomes the fade-in target. A control that
			// starts disallowed begins at zero opacity without animating.
			originalOpacity = Opacity;

			if (!ShouldBeVisible)
			{
				hidden = true;
				Opacity = 0.0;
			}
		}

		public void CheckAppearance()
		{
			delayedFadeOutTimer.Stop();

			// Pressing the mouse while allowed fades the control in even when it is not Awake.
			// Releasing it with Awake false reaches the last branch and schedules a fade-out one
			// second later.
			if (ShouldBeVisible && (Awake || mouseDown))
			{
				FadeIn();
			}
			else if (!ShouldBeVisible)
			{
				FadeOut();
			}
			else
			{
				// no scroller or awake
				delayedFadeOutTimer.Start();
				Visibility = Visibility.Visible;
			}
		}


		private void delayedFadeoutTimer_Tick(object sender, EventArgs e)
		{
			delayedFadeOutTimer.Stop();
			if (!Awake  && !mouseDown)
				FadeOut();
		}
		
		private void FadeIn()
		{
			delayedHide = false;
			if (hidden)
			{
				hidden = false;
                // Animates from 0 to originalOpacity. The storyboard holds its end value, so the
                // animated Opacity stays in effect after the fade.
                System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(0.0, originalOpacity, TimeSpan.FromSeconds(VisibilityTransistionTime));

                System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
				storyboard.Children.Add(animation);
				Storyboard.SetTarget(animation, this);
				Storyboard.SetTargetProperty(animation, new PropertyPath(SensePanel.OpacityProperty));
				storyboard.Begin();
				Visibility = Visibility.Visible;
			}
		}

		private void FadeOut()
		{
			if (!hidden)
			{
				hidden = true;
                System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(originalOpacity, 0.0, TimeSpan.FromSeconds(VisibilityTransistionTime));

                System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
				storyboard.Children.Add(animation);
				Storyboard.SetTarget(animation, this);
				Storyboard.SetTargetProperty(animation, new PropertyPath(SensePanel.OpacityProperty));
				storyboard.Completed += new EventHandler(StoryBoard_Completed);
				storyboard.Begin();
			}
			else
			{
				// Already faded: the hide deferred by StoryBoard_Completed is applied now if
				// ShouldBeVisible is false.
				if (delayedHide && !ShouldBeVisible)
					Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Hides the control only if it is still disallowed. An idle fade leaves it Visible at zero
		/// opacity, where it still receives mouse input and can be grabbed again.
		/// </summary>
		void StoryBoard_Completed(object sender, EventArgs e)
		{
			if (!ShouldBeVisible)
				Visibility = Visibility.Hidden;
			else
				delayedHide = true;
		}

		private bool mouseDown = false;
		/// <summary>
		/// Pending drag position in pixels from the top, written by mouse moves and read by
		/// updateTimer_Tick. The -1 sentinel in lastDesiredPosition makes the first tick of every
		/// drag publish its position.
		/// </summary>
		private double desiredPostition = -1.0;
        private double lastDesiredPosition = -1.0;


        protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
            mouseDown = true;
            CheckAppearance();
            // Capture keeps move events coming while the pointer is outside the control;
            // OnMouseMove tracks only while captured.
            CaptureMouse();
		}

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            CheckAppearance();

            if (IsMouseCaptured)
            {
                Point pos = e.GetPosition(this);

                // Example: ActualHeight 300 and ThumbSize 40 give maxPosition 260. Pointer Y 120
                // centres the thumb at 100, Y 10 clamps to 0, and Y 500 clamps to 260.
                double maxPosition = ActualHeight - ThumbSize;
                desiredPostition = pos.Y - ThumbSize / 2;
                if (desiredPostition < 0)
                    desiredPostition = 0;
                if (desiredPostition > maxPosition)
                    desiredPostition = maxPosition;

                desiredPostition = Math.Round(desiredPostition, 2);
                // Moves only enable the timer, so DesiredPosition changes at most once per 100 ms
                // tick, however fast the mouse moves.
                updateTimer.IsEnabled = true;
            }
        }

		protected override void OnMouseUp(MouseButtonEventArgs e)
        {
			base.OnMouseUp(e);
            mouseDown = false;
            CheckAppearance();
            ReleaseMouseCapture();
            lastDesiredPosition = -1.0;
        }

        private DispatcherTimer updateTimer = new DispatcherTimer();

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (desiredPostition != lastDesiredPosition)
            {
                double maxPosition = ActualHeight - ThumbSize;
                // Converts pixels to a fraction: 100 of a 260 pixel range gives about 0.385. A
                // tick that finds no change since the last publish disables the timer until the
                // next move.
                DesiredPosition = desiredPostition / maxPosition;
                lastDesiredPosition = desiredPostition;
            }
            else
            {
                updateTimer.IsEnabled = false;
            }
        }
	}
}
