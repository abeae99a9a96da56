/*
 * Holds one player action's display state for the views and passes its execution on to
 * PlayerActionManager.Instance. The type is fixed when the action is created. The host attaches
 * its handle with BindAction or BindActionWithText and then pushes state in through the five
 * property setters. Each setter raises PropertyChanged only when the value really differs, so
 * bound views refresh once per actual change.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// One of the player's actions (a button, menu entry or key). The host binds it to its own
    /// action object and sets its state; the views bind to Text, Enabled, Visible, Checked and
    /// StateIndex. Executing it hands it to PlayerActionManager.Instance, which sends it on to the
    /// host.
    /// </summary>
    [Guid("CFF26383-3EAA-4A0F-A448-6638ADDE607A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class PlayerAction : IPlayerAction, INotifyPropertyChanged
    {
        private readonly PlayerActionType type;
        /// <summary>
        /// Zero until the host binds an action; this class only stores the handle and hands it
        /// back, never using it itself.
        /// </summary>
        private IntPtr cppBuilderAction = IntPtr.Zero;
        private string text;
        /// <summary>
        /// A new action starts enabled, visible and unchecked, with StateIndex 0.
        /// </summary>
        private bool enabled = true;
        private bool visible = true;
        private bool isChecked;
        private int stateIndex;

        public PlayerAction(PlayerActionType type, string text)
        {
            this.type = type;
            this.text = text;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PlayerActionType Type
        {
            get { return type; }
        }

        /// <summary>
        /// The host's own action object, passed through unchanged.
        /// </summary>
        public IntPtr CppBuilderAction
        {
            get { return cppBuilderAction; }
        }

        public void BindAction(IntPtr cppBuilderAction)
        {
            this.cppBuilderAction = cppBuilderAction;
        }

        /// <summary>
        /// The text goes through the Text setter, so binding with a new text notifies the views
        /// while binding with the same text does not.
        /// </summary>
        public void BindActionWithText(IntPtr cppBuilderAction, string actionText)
        {
            this.cppBuilderAction = cppBuilderAction;
            Text = actionText;
        }

        public string Text
        {
            get { return text; }
            set
            {
                // String inequality is ordinal, so a change of letter case alone still counts as a
                // change and notifies.
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    NotifyPropertyChanged("Enabled");
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    NotifyPropertyChanged("Checked");
                }
            }
        }

        public int StateIndex
        {
            get { return stateIndex; }
            set
            {
                if (stateIndex != value)
                {
                    stateIndex = value;
                    NotifyPropertyChanged("StateIndex");
                }
            }
        }

        /// <summary>
        /// The tag defaults to null and is passed to the manager as given, together with the
        /// sender.
        /// </summary>
        public void Execute(object sender, object tag = null)
        {
            PlayerActionManager.Instance.ExecuteAction(sender, this, tag);
        }

        /// <summary>
        /// The sender and the x and y position are handed to the manager as given.
        /// </summary>
        public void ExecuteRightClick(object sender, int x, int y)
        {
            PlayerActionManager.Instance.ExecuteRightClickAction(sender, this, x, y);
        }
    }
}
