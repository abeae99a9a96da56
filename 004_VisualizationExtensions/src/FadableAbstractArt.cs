/*
 * Adds an abstract-art item to its host panel, measures it, then stores source dimensions scaled
 * to fill the panel along one axis with the aspect ratio kept; any exception is logged, not
 * rethrown.
 */
using LookupExtensions;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
    [ComVisible(false)]
    public class FadableAbstractArt : FadableControl
    {
        public FadableAbstractArt(Panel hostPanel, DataTemplate contentTemplate, double speedVariation) :
            base(hostPanel, contentTemplate, speedVariation)
        {
        }

        public void SetAbstactArt(AbstractArt abstractArt, MoveDirection moveDirection)
        {
            try
            {
                this.hostPanel.Children.Add(this);
                this.Content = abstractArt;
                // Forces a layout pass so ActualWidth and ActualHeight reflect the new content
                // before the scaling below uses them.
                this.hostPanel.UpdateLayout();

                if (moveDirection == MoveDirection.Randow || moveDirection == MoveDirection.RightToLeft)
                {
                    // Fits to panel height: a 300x200 item in a 600-high panel gives srcWidth 900
                    // and srcHeight 600.
                    this.srcWidth = this.hostPanel.ActualHeight / this.ActualHeight * this.ActualWidth;
                    this.srcHeight = this.hostPanel.ActualHeight;
                }
                else
                {
                    // Every other direction fits to panel width instead.
                    this.srcHeight = this.hostPanel.ActualWidth / this.ActualWidth * this.ActualHeight;
                    this.srcWidth = this.hostPanel.ActualWidth;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in FadableComponent.SetAbstactArt. Exception: {ex}");
            }
        }
        ~FadableAbstractArt()
        { }
    }
}
