using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// One item of a presentation: a text (text presentation) or a media file in the promotions
    /// folder (media presentation). Notifies so the editor's lists follow the edits.
    /// </summary>
    [ComVisible(false)]
    public class PresentationElement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        private string mediaFileName;
        /// <summary>The bare file name; the presentation's PresentationPath holds the folder.</summary>
        public string MediaFileName
        {
            get { return mediaFileName; }
            set
            {
                if (mediaFileName != value)
                {
                    mediaFileName = value;
                    NotifyPropertyChanged("MediaFileName");
                }
            }
        }

        private bool showFullLength;
        /// <summary>The media plays to its end instead of for the presentation's show time.</summary>
        public bool ShowFullLength
        {
            get { return showFullLength; }
            set
            {
                if (showFullLength != value)
                {
                    showFullLength = value;
                    NotifyPropertyChanged("ShowFullLength");
                }
            }
        }
    }
}
