/*
 * Canvas that hosts a single panel and keeps it centered by setting the panel's Canvas.Left and
 * Canvas.Top. Assigning PanelToCenter replaces all children with the new panel and moves the
 * size-change subscription from the old panel to the new one. The container recenters whenever
 * either its own size or the panel's size changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CenteredPanelContainer : Canvas
    {
        public static readonly DependencyProperty PanelToCenterProperty =
            DependencyProperty.RegisterAttached(
                "PanelToCenter",
                typeof( Panel ),
                typeof(CenteredPanelContainer),
                new FrameworkPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnPanelToCenterChanged)));

        public Panel PanelToCenter
        {
            get { return (Panel)GetValue(PanelToCenterProperty); }
            set { SetValue(PanelToCenterProperty, value); }
        }

        private static void OnPanelToCenterChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            CenteredPanelContainer container = target as CenteredPanelContainer;

            if (container != null)
            {
                Panel oldPanel = (Panel)e.OldValue;
                if (oldPanel != null)
                    oldPanel.SizeChanged -= new SizeChangedEventHandler(ChildPanel_SizeChanged);
                Panel panel = (Panel)e.NewValue;
                // Any other children are dropped, so the chosen panel becomes the only child.
                container.Children.Clear();

                if (panel != null)
                {
                    container.Children.Add(panel);
                    panel.SizeChanged += new SizeChangedEventHandler(ChildPanel_SizeChanged);
                }
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            SizeChanged += new SizeChangedEventHandler(CenteredPanelContainer_SizeChanged);
        }

        private void CenteredPanelContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CenterPanel(PanelToCenter, this);
        }

        private static void ChildPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The container is found through the panel's Parent, which the Children.Add in
            // OnPanelToCenterChanged makes this container.
            Panel panelToCenter = (Panel)e.Source;
            CenteredPanelContainer container = (CenteredPanelContainer)panelToCenter.Parent;
            CenterPanel(panelToCenter, container);
        }

        private static void CenterPanel(Panel panelToCenter, CenteredPanelContainer container)
        {
            if (panelToCenter != null && container != null)
            {
                // The cast applies to the difference, then integer division follows: a container
                // 801 wide and a panel 300 wide give 501 / 2 = 250. A panel larger than the
                // container gets a negative offset and overhangs both sides equally.
                int left = (int)(container.ActualWidth - panelToCenter.ActualWidth) / 2;
                int top = (int)(container.ActualHeight - panelToCenter.ActualHeight) / 2;

                Canvas.SetLeft(panelToCenter, left);
                Canvas.SetTop(panelToCenter, top);
            }
        }
    }
}
