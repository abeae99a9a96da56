using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// A list of elements shown one after another, each for ShowTime, with Interval between them.
    /// Loaded and saved by PresentationManager, played by PresentationPlayer.
    /// </summary>
    [ComVisible(false)]
    public class Presentation
    {
        private readonly ObservableCollection<PresentationElement> elementList = new ObservableCollection<PresentationElement>();
        public ObservableCollection<PresentationElement> ElementList
        {
            get { return elementList; }
        }

        public TimeSpan Interval { get; set; }
        public TimeSpan ShowTime { get; set; }

        /// <summary>The folder of the media files, ending with a separator.</summary>
        public string PresentationPath { get; set; }

        /// <summary>The definition file the presentation is saved to.</summary>
        public string FileName { get; set; }
    }
}
