using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// A menu item that shows a radio button for its action; a click executes the action with Tag.
    /// </summary>
    [ComVisible(false)]
    public class VisualRadioButton : VisualComponent
    {
        public VisualRadioButton(PlayerAction action) : base(false)
        {
            Action = action;
        }

        public PlayerAction Action { get; }

        public object Tag { get; set; }
    }
}
