using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisualizationExtensions
{
    /// <summary>
    /// A text box the on-screen keyboard types into. It becomes the keyboard's target when it
    /// appears, is touched or gets the focus; Enter (on either keyboard) executes its Action with
    /// the text as tag. The filter field (Action FilterExecute) executes FilterFieldUpdated with
    /// the text at each change of its text.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TouchTextBox : TextBox
    {
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register("Action", typeof(PlayerActionType), typeof(TouchTextBox),
                new FrameworkPropertyMetadata(PlayerActionType.None));

        public TouchTextBox()
        {
            IsVisibleChanged += TouchTextBox_IsVisibleChanged;
        }

        public PlayerActionType Action
        {
            get { return (PlayerActionType)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        /// <summary>
        /// The box keys go to; none while the box is off screen.
        /// </summary>
        public TextBox Target
        {
            get { return IsVisible ? this : null; }
        }

        public void ExecuteAction()
        {
            if (Action != PlayerActionType.None)
                PlayerActionManager.Instance.GetAction(Action).Execute(this, Text);
        }

        private void Register()
        {
            OnScreenKeyboard.Instance.TouchedTextBox = this;
        }

        private void TouchTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Register();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            Register();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            Register();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Action == PlayerActionType.FilterExecute)
                PlayerActionManager.Instance.GetAction(PlayerActionType.FilterFieldUpdated).Execute(this, Text);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                ExecuteAction();
                e.Handled = true;
            }
        }
    }
}
