/*
 * A Canvas that shows a thumb moving vertically to mirror a scroll position given as a fraction.
 * Setting ThumbTemplate builds the thumb from a ContentControl, and Position places it between the
 * top and the bottom of the canvas. Assigning a ComponentScrollPanel binds ShouldBeVisible to that
 * panel's ScrollIndicationRequested and Position to its KineticScrollPanel's ActualScrollPosition.
 * As a result, visibility and placement follow the panel without further calls. The thumb is
 * repositioned whenever Position changes or the canvas is resized.
 */
using VisualizationExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Data;

namespace VisualizationExtensions
{    [ComVisible(false)]
    public class ScrollIndicator : Canvas
    {
        /// <summary>
        /// The property is registered as attached but read and written through the instance wrapper
        /// below. Its callback fires only when the value actually changes.
        /// </summary>
        public static DependencyProperty ThumbTemplateProperty = DependencyProperty.RegisterAttached("ThumbTemplate", typeof(ControlTemplate), typeof(ScrollIndicator), new UIPropertyMetadata(null, OnThumbChanged));
        public ControlTemplate ThumbTemplate
        {
            get => (ControlTemplate)GetValue(ThumbTemplateProperty); set => SetValue(ThumbTemplateProperty, value);
        }
        static void OnThumbChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var e_ScrollIndicator = target as ScrollIndicator; if (e_ScrollIndicator != null)
            {
                // A null template leaves the current thumb in place. A non-null one clears the
                // canvas so that it holds only one thumb.
                if (e_ScrollIndicator.ThumbTemplate != null)
                {
                    e_ScrollIndicator.Children.Clear(); e_ScrollIndicator.thumb = new ContentControl();
                    e_ScrollIndicator.thumb.Template = e_ScrollIndicator.ThumbTemplate;
                    // A new thumb is not positioned here; it moves on the next Position change or
                    // resize.
                    e_ScrollIndicator.Children.Add(e_ScrollIndicator.thumb);
                    
                }
            }
        }
        public static DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(double), typeof(ScrollIndicator), new UIPropertyMetadata(0.0, OnPositionChanged));
        public double Position
        {
            get => (double)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }
        static void OnPositionChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var e_ScrollIndicator = target as ScrollIndicator; if (e_ScrollIndicator != null)
            {
                // Until a template has produced a thumb there is nothing to place, so Position
                // changes are ignored.
                if (e_ScrollIndicator.thumb!=null )                 
                    e_ScrollIndicator.UpdatePosition();
                
            }
        }

        /// <summary>
        /// Defaults to true, and the default does not run the callback, so the indicator starts
        /// with its normal Visible state.
        /// </summary>
        public static readonly DependencyProperty ShouldBeVisibleProperty = DependencyProperty.RegisterAttached("ShouldBeVisible", typeof(bool), typeof(ScrollIndicator), new FrameworkPropertyMetadata(true, OnShouldBeVisibleChanged));
        public bool ShouldBeVisible
        {
            get => (bool)GetValue(ShouldBeVisibleProperty);
            set => SetValue(ShouldBeVisibleProperty, value);
        }
        static void OnShouldBeVisibleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var e_ScrollIndicator = target as ScrollIndicator; if (e_ScrollIndicator != null)
            {
                // Collapsed rather than Hidden, so a hidden indicator takes up no layout space.
                var isVisible = (bool)e.NewValue;
                if (isVisible)
                    e_ScrollIndicator.Visibility = System.Windows.Visibility.Visible;
                else
                    e_ScrollIndicator.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty ComponentScrollPanelProperty = DependencyProperty.RegisterAttached("ComponentScrollPanel", typeof(ComponentScrollPanel), typeof(ScrollIndicator), new UIPropertyMetadata(null, OnComponentScrollPanelChanged));
        public ComponentScrollPanel ComponentScrollPanel
        {
            get => (ComponentScrollPanel)GetValue(ComponentScrollPanelProperty);
            set => SetValue(ComponentScrollPanelProperty, value);
        }

        static void OnComponentScrollPanelChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var e_ScrollIndicator = target as ScrollIndicator; if (e_ScrollIndicator != null)
            {
                var scrollPanel = (ComponentScrollPanel)e.NewValue;
                // A null panel leaves any earlier bindings in place. A new panel replaces them,
                // because SetBinding overwrites the binding on each target property.
                if (scrollPanel != null)
                {
                    Binding newBinding;
                    newBinding = new Binding();
                    newBinding.Source = scrollPanel; newBinding.Path = new PropertyPath("ScrollIndicationRequested");
                    BindingOperations.SetBinding(e_ScrollIndicator, ShouldBeVisibleProperty, newBinding);

                    newBinding = new Binding();
                    // The source is the KineticScrollPanel object present at this moment. A later
                    // change of that property on the panel is not followed.
                    newBinding.Source = scrollPanel.KineticScrollPanel; newBinding.Path = new PropertyPath("ActualScrollPosition");
                    BindingOperations.SetBinding(e_ScrollIndicator, PositionProperty, newBinding);
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resizing changes the track length, so the thumb must be placed again.
            SizeChanged += ScrollIndicator_SizeChanged;
        }

        private void ScrollIndicator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePosition();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
        }

        void UpdatePosition()
        {
            // Position is a fraction of the free track. With ActualHeight 200, a thumb 20 high and
            // p 0.5, the track is 180 and the thumb top is 90. Values outside 0..1 are clamped,
            // first to 0 and then to the track length. NaN or infinite positions leave the thumb
            // where it is.
            var p = Position;
            if (!double.IsNaN(p) && !double.IsInfinity(p) && thumb != null)
            {
                var maxHeight = ActualHeight - thumb.ActualHeight;
                var thumbTop = maxHeight * p;
                if (thumbTop < 0)thumbTop = 0;
                if (thumbTop > maxHeight) thumbTop = maxHeight;
                SetTop(thumb, thumbTop);
            }
        }
        /// <summary>
        /// Created by OnThumbChanged and null until a ThumbTemplate is set; UpdatePosition and
        /// OnPositionChanged check for this.
        /// </summary>
        ContentControl thumb;
    }
}
