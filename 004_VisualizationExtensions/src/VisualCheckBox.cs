using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// A menu item that shows a check box for its action; a click executes the action with Tag.
    /// </summary>
    [ComVisible(false)]
    public class VisualCheckBox : VisualComponent
    {
        public VisualCheckBox(PlayerAction action) : base(false)
        {
            Action = action;
        }

        public PlayerAction Action { get; }

        public object Tag { get; set; }
    }
}
