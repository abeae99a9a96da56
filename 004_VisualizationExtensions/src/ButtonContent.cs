/*
 * View model used as an ActionButton's Content. It pairs a PlayerAction with image paths and an
 * optional text override, and raises PropertyChanged so that templates bound to it refresh. Text
 * shows the override when it is not null and the action's text otherwise.
 */
using System.ComponentModel;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ButtonContent : INotifyPropertyChanged
    {
        private PlayerAction buttonAction;
        private string defaultImage;
        private string checkedImage;
        private string overrideText;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public ButtonContent( PlayerAction buttonAction, string defaultImage, 
            string checkedImage, string overrideText )
        {
            this.buttonAction = buttonAction;
            this.defaultImage = defaultImage;
            this.checkedImage = checkedImage;
            this.overrideText = overrideText;
        }

        public PlayerAction Action
        {
            get { return buttonAction; }
            set
            {
                buttonAction = value;
                NotifyPropertyChanged("Action");
                // Text falls back to the action's text.
                NotifyPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Empty or null paths are reported as null, so bindings see no image rather than an empty
        /// path. The setter casts to string, so only strings or null can be assigned, and it
        /// notifies even when the value is unchanged.
        /// </summary>
        public object Image
        {
            get { return string.IsNullOrEmpty(defaultImage) ? null : defaultImage; }
            set
            {
                defaultImage = (string)value;
                NotifyPropertyChanged("Image");
            }
        }

        public object CheckedImage
        {
            get { return string.IsNullOrEmpty(checkedImage) ? null : checkedImage; }
            set
            {
                checkedImage = (string)value;
                NotifyPropertyChanged("CheckedImage");
            }
        }

        /// <summary>
        /// Setting null hands Text back to the action's text, while an empty string still overrides
        /// it and shows nothing. A change announces both OverrideText and Text.
        /// </summary>
        public string OverrideText
        {
            get { return overrideText; }
            set
            {
                if (overrideText != value)
                {
                    overrideText = value;
                    NotifyPropertyChanged("OverrideText");
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public string Text
        {
            // Without an override this reads buttonAction.Text, so an action must be present.
            get { return overrideText == null ? buttonAction.Text : overrideText; }
        }
    }
}
