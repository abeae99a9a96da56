using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
    /// <summary>
    /// Cell size and item views of one component type in a ComponentScrollPanel. Views of rows
    /// scrolled out of sight are handed back and reused for rows coming into sight.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class VisualTypeInfo
    {
        private DataTemplate template;
        private Stack<ContentControl> freeControls = new Stack<ContentControl>();

        public VisualTypeInfo(DataTemplate template)
        {
            this.template = template;
        }

        public double CellWidth { get; set; }

        public double CellHeight { get; set; }

        public ContentControl GetContentControl()
        {
            if (freeControls.Count > 0)
                return freeControls.Pop();

            ContentControl contentControl = new ContentControl();
            contentControl.ContentTemplate = template;
            contentControl.HorizontalAlignment = HorizontalAlignment.Left;
            contentControl.VerticalAlignment = VerticalAlignment.Top;
            return contentControl;
        }

        /// <summary>
        /// The view leaves its panel, because the panel rebuilds its type list (and with it this
        /// pool) on every collection change; a view left in the panel would stay there for good.
        /// </summary>
        public void ReturnContentControl(ContentControl contentControl)
        {
            Panel panel = contentControl.Parent as Panel;
            if (panel != null)
                panel.Children.Remove(contentControl);
            contentControl.Content = null;
            freeControls.Push(contentControl);
        }
    }
}
