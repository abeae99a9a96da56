/*
 * Lets the user adjust a presentation window's main and cover scales with two sliders, with each
 * slider move pushed to that window at once as a live preview. The baseline values that Cancel
 * restores are captured when the window becomes visible and again on each Apply. Closing is
 * intercepted and turned into a hide, so one instance can be shown again and again. While the
 * window is visible, a half-second timer redraws the indicators that show how far each slider may
 * usefully go.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ScalingWindow : Window
    {
        /// <summary>
        /// Ticks only between the window being shown and being closed, and refreshes the max
        /// indicators each time.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = new System.Windows.Threading.DispatcherTimer();

        public ScalingWindow()
        {
            InitializeComponent();
            this.updateTimer.Tick += UpdateTimer_Tick;  
            this.updateTimer.Interval = TimeSpan.FromMilliseconds(500);
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            this.UpdateMaxIndicators();
        }

        private void UpdateMaxIndicators()
        {
            if (this.presentationWindow != null)
            {
                // Indicator width shrinks as the maximum moves right within the slider range; for
                // Minimum 0, Maximum 2 and MaxMainScale 1.5 the width is 275 - 275 * 0.75 = 68.75.
                this.maxMainScaleIndicator.Width = 275 - 275 * (presentationWindow.MaxMainScale - this.mainSlider.Minimum) / (this.mainSlider.Maximum - this.mainSlider.Minimum);
                this.maxCoverScaleIndicator.Width = 275 - 275 * (presentationWindow.MaxCoverScale - this.coverSlider.Minimum) / (this.coverSlider.Maximum - this.coverSlider.Minimum);
            }
        }

        PresentationWindow presentationWindow;
        /// <summary>
        /// Values that Cancel puts back. They are captured when the window becomes visible and
        /// replaced on every Apply.
        /// </summary>
        double orgMainScale, orgCoverScale;
        public void ConnectToPresentationWindow(PresentationWindow presentationWindow)
        {
            this.presentationWindow = presentationWindow;
            // The window is stored first so the ValueChanged handlers fired by these assignments
            // already have a target and write the same values back.
            this.mainSlider.Value = presentationWindow.DesiredMainScale;
            this.coverSlider.Value = presentationWindow.DesiredCoverScale;
        }

        private void mainSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.presentationWindow != null)
            {
                // Only the desired scale changes here; UpdateThumbnailSize runs only through
                // Apply.
                this.presentationWindow.DesiredMainScale = this.mainSlider.Value;
            }
        }

        private void coverSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.presentationWindow != null)
            {
                this.presentationWindow.DesiredCoverScale = this.coverSlider.Value;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting the sliders fires their ValueChanged handlers, which also revert the
            // presentation window's desired scales.
            this.mainSlider.Value = orgMainScale;
            this.coverSlider.Value = orgCoverScale;
            Close();
        }
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Apply();
            Close();
        }

        private void Apply()
        {
            // Applied values become the new baseline, so a later Cancel returns to them rather
            // than to the values from when the window opened.
            this.orgMainScale = this.mainSlider.Value;
            this.orgCoverScale = this.coverSlider.Value;

            if (this.presentationWindow != null)
            {
                this.presentationWindow.UpdateThumbnailSize();
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The handlers pass these values on as desired scales, but nothing is applied until
            // Apply or OK.
            this.mainSlider.Value = 1;
            this.coverSlider.Value = 1;
        }

        private void ScalingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled and the window only hidden, so it can be shown again, and the
            // timer stops while it is not visible.
            e.Cancel = true;
            updateTimer.Stop();
            this.Hide();
        }

        private void LayoutScalingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler runs on both show and hide; only showing captures the baseline and
            // restarts the timer, and the direct update avoids waiting for the first tick.
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                orgMainScale = mainSlider.Value;
                orgCoverScale = coverSlider.Value;
                updateTimer.Start();
                this.UpdateMaxIndicators();
            }
        }
    }
}
