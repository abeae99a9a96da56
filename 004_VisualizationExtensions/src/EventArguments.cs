using System;

namespace VisualizationExtensions
{
    /// <summary>
    /// Why PlayerInfo.Updated fired.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(UpdateReason reason)
        {
            Reason = reason;
        }

        public UpdateReason Reason { get; }
    }

    /// <summary>
    /// A list asks its panel to scroll to an absolute position.
    /// </summary>
    public class ScrollEventArgs : EventArgs
    {
        public ScrollEventArgs(double position, bool smooth)
        {
            Position = position;
            Smooth = smooth;
        }

        public double Position { get; }
        public bool Smooth { get; }
    }

    /// <summary>
    /// A list asks its panel to bring one item into view, optionally centred.
    /// </summary>
    public class ScrollIntoViewArgs : EventArgs
    {
        public ScrollIntoViewArgs(VisualComponent component, bool center)
        {
            Component = component;
            Center = center;
        }

        public VisualComponent Component { get; }
        public bool Center { get; }
    }

    /// <summary>
    /// A click on an item of a scroll panel, with where it hit and how.
    /// </summary>
    public class ComponentActionEventArgs : EventArgs
    {
        public VisualComponent VisualComponent { get; set; }
        public bool HeaderAreaHit { get; set; }
        public bool CoverAreaHit { get; set; }
        public bool RightClick { get; set; }
        public bool DoubleClick { get; set; }
        public bool DragProposed { get; set; }
        public double PosX { get; set; }
        public double PosY { get; set; }
    }
}
