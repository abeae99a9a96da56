/*
 * Button that takes its look and behavior from the PlayerAction chosen by its Action property.
 * Setting Action looks the action up in PlayerActionManager. It then wraps the action, together
 * with the Image, CheckedImage and Text values, in a ButtonContent that becomes the button's
 * Content, and binds Text to the action's Text. Later changes to Image, CheckedImage or Text reach
 * that ButtonContent through their change callbacks. A left click runs the action with the
 * button's Tag, and a right press followed by a release runs the action's right-click handler at
 * the pointer position in the presentation window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VisualizationExtensions
{
    /// <summary>
    /// <p>Defines how <see cref="ActionButton.Action"/> and 
    /// <see cref="ActionButton.Text"/> are bound, functions that are defined 
    /// in <see cref="ActionButton"/>.</p>
    /// <table>
    /// <tr>
    /// <th><see cref="ActionButton.Action"/> Value</th>
    /// <th><see cref="ActionButton.Text"/> Value</th>
    /// <th><see cref="ActionButton.Content"/> Value</th>
    /// <th><see cref="PlayerAction.Text"/> and <see cref="ActionButton.Text"/> Synchronization</th>
    /// </tr>
    /// <tr>
    /// <td><see cref="PlayerActionType.None"/></td>
    /// <td>none</td>
    /// <td>none</td>
    /// <td>none</td>
    /// </tr>
    /// <tr>
    /// <td>not none</td>
    /// <td>none</td>
    /// <td>defined by <see cref="ActionButton.Action"/></td>
    /// <td>set <see cref="ActionButton.Text"/> to value 
    /// of <see cref="PlayerAction.Text"/>, then both properties are synchronized</td>
    /// </tr>
    /// <tr>
    /// <td>not none</td>
    /// <td>not none</td>
    /// <td>defined by <see cref="ActionButton.Action"/></td>
    /// <td>set <see cref="ActionButton.Text"/> to value defined in XAML, 
    /// and override <see cref="PlayerAction.Text"/>; 
    /// then both properties are synchronized</td>
    /// </tr>
    /// </table>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ActionButton : Button
    {
        /// <summary>
        /// Selects the PlayerAction the button represents. The default None leaves the button
        /// without content. Every change goes through OnActionChanged.
        /// </summary>
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.RegisterAttached(
                "Action",
                typeof(PlayerActionType),
                typeof(ActionButton),
                new FrameworkPropertyMetadata(
                    PlayerActionType.None,
                    new PropertyChangedCallback(OnActionChanged)));

        /// <summary>
        /// Image and CheckedImage are kept as strings and copied into the ButtonContent. Values set
        /// before Action only take effect once OnActionChanged builds the content.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached(
                "Image",
                typeof(string),
                typeof(ActionButton),
                new FrameworkPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnImageChanged)));

        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.RegisterAttached(
                "CheckedImage",
                typeof(string),
                typeof(ActionButton),
                new FrameworkPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnCheckedImageChanged)));

        /// <summary>
        /// Once Action is set, a binding to the action's Text drives this value, and OnTextChanged
        /// copies each new value into ButtonContent.OverrideText.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(ActionButton),
                new FrameworkPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnTextChanged)));

        public PlayerActionType Action
        {
            get { return (PlayerActionType)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string CheckedImage
        {
            get { return (string)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnActionChanged( DependencyObject target, DependencyPropertyChangedEventArgs e )
        {
            ActionButton actionButton = target as ActionButton;

            // In the designer no action lookup or binding happens, so the button keeps whatever
            // content it was given.
            if ( DesignerProperties.GetIsInDesignMode( actionButton ) )
                return;

            if (actionButton != null)
            {
                if (actionButton.Action != PlayerActionType.None)
                {
                    // The content is built before the binding is set, so it captures the Image,
                    // CheckedImage and Text values held at this moment.
                    PlayerAction action = PlayerActionManager.Instance.GetAction( actionButton.Action );
                    if(action != null)
                        actionButton.Content = new ButtonContent(action, actionButton.Image, actionButton.CheckedImage, actionButton.Text);

                    // The binding makes later changes of the action's Text reach this button's
                    // Text property, which OnTextChanged then forwards into the content.
                    Binding b = new Binding();
                    b.Source = action;
                    b.Path = new PropertyPath("Text");

                    BindingOperations.SetBinding(actionButton, TextProperty, b);
                }
                else
                {
                    // Going back to None drops both the binding and the content, so clicks and
                    // right clicks do nothing afterwards, since both handlers require a
                    // ButtonContent.
                    BindingOperations.ClearBinding(actionButton, TextProperty);
                    actionButton.Content = null;
                }
            }
        }

        /// <summary>
        /// Forwards a new Image into the existing ButtonContent. If there is none yet, the value
        /// waits until OnActionChanged builds one.
        /// </summary>
        private static void OnImageChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ActionButton actionButton = target as ActionButton;
            if (actionButton.Content != null && actionButton.Content is ButtonContent)
            {
                ButtonContent buttonContent = (ButtonContent)actionButton.Content;
                buttonContent.Image = actionButton.Image;
            }
        }

        /// <summary>
        /// Same forwarding as OnImageChanged, for the checked-state image.
        /// </summary>
        private static void OnCheckedImageChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ActionButton actionButton = target as ActionButton;
            if (actionButton.Content != null && actionButton.Content is ButtonContent)
            {
                ButtonContent buttonContent = (ButtonContent)actionButton.Content;
                buttonContent.CheckedImage = actionButton.CheckedImage;
            }
        }

        /// <summary>
        /// Because Text is bound to the action once Action is set, this runs on each change of the
        /// action's text as well as on direct assignments, and either way the value ends up as
        /// OverrideText.
        /// </summary>
        private static void OnTextChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ActionButton actionButton = target as ActionButton;
            if (actionButton.Content != null && actionButton.Content is ButtonContent)
            {
                ButtonContent buttonContent = (ButtonContent)actionButton.Content;
                buttonContent.OverrideText = actionButton.Text;
            }
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized(e);
            // The button never takes keyboard focus, so clicking it leaves focus where it was.
            Focusable = false;
        }

        protected override void OnClick()
        {
            // base.OnClick is not called, so Click handlers and any Command on the button are not
            // run. Instead, the action receives the button and its Tag.
            if (Content != null && Content is ButtonContent)
            {
                PlayerAction action = ((ButtonContent)Content).Action;
                action.Execute(this, Tag);
            }
        }

        protected override void OnMouseRightButtonDown( MouseButtonEventArgs e )
        {
            base.OnMouseRightButtonDown(e);
            // Capturing the mouse on the right press makes sure the matching release reaches this
            // button even if the pointer has left it.
            CaptureMouse();
        }

        protected override void OnMouseRightButtonUp( MouseButtonEventArgs e )
        {
            base.OnMouseRightButtonUp(e);

            // Only a release that follows this button's own right press, and so finds the capture,
            // runs the right-click action. Coordinates are relative to the presentation window and
            // truncated, so 120.7 becomes 120.
            if (IsMouseCaptured)
            {
                Point mousePos = e.GetPosition(PresentationWindow.GetPresentationWindow(this));
                if (Content != null && Content is ButtonContent)
                {
                    PlayerAction action = ((ButtonContent)Content).Action;
                    action.ExecuteRightClick(this, (int)mousePos.X, (int)mousePos.Y);
                }
                ReleaseMouseCapture();
            }
        }
    }
}
