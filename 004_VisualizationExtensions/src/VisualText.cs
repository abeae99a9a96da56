/*
 * A COM-visible text component whose Text and ParagraphStyle raise change notifications. It starts
 * as a header with the Title style, and changing the style recomputes the header flag.
 */
using System;
using LookupExtensions;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    [Guid("0BB2D42E-07EF-4D11-BD41-267C1206CD0A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualText : VisualComponent, IVisualText, INotifyPropertyChanged
    {
        #region Construction

        private string text;
        /// <summary>
        /// Title is not NarrowSection, so this default agrees with the true header flag passed to
        /// the base constructor.
        /// </summary>
        private ParagraphStyleType paragraphStyle = ParagraphStyleType.Title;

        public VisualText() : base(true)
        {
        }

        #endregion

        public ParagraphStyleType ParagraphStyle
        {
            get => paragraphStyle;
            set
            {
                if (paragraphStyle != value)
                {
                    paragraphStyle = value;
                    NotifyPropertyChanged("ParagraphStyle");
                    // Only NarrowSection makes the text a non-header; every other style makes it a
                    // header. This runs only when the style actually changes.
                    if (paragraphStyle == ParagraphStyleType.NarrowSection)
                        IsHeader = false;
                    else
                        IsHeader = true;
                }
            }
        }

        public string Text
        {
            get => text; set
            {
                // The string comparison means assigning an equal value raises no notification.
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }
    }
}
