/*
 * Turns presentation definition files into Presentation objects and back. CreatePresentation
 * builds an empty presentation with default timings (60 s interval, 10 s show time) and resolves
 * the file name under basePath without touching the disk. LoadPresentation starts from that object
 * and overwrites timings and elements with what the file holds. SavePresentation writes the same
 * layout back to the presentation's FileName. Instance exposes one shared manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace VisualizationExtensions
{
    /// <summary>
    /// Loads, creates and saves presentation definition files:
    /// &lt;Presentation Interval="seconds" ShowTime="seconds"&gt;
    ///   &lt;Element Text="..." MediaFileName="..." ShowFullLength="true|false" /&gt; ...
    /// &lt;/Presentation&gt;
    /// The media files lie in basePath, the promotions folder the definitions are under.
    /// </summary>
    [ComVisible(false)]
    public class PresentationManager
    {
        private static readonly PresentationManager instance = new PresentationManager();
        public static PresentationManager Instance
        {
            get { return instance; }
        }

        private static readonly TimeSpan cDefaultInterval = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan cDefaultShowTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The full name of a definition file. The relative names are written with '\', so they
        /// are turned into this system's separator.
        /// </summary>
        internal static string GetDefinitionFileName(string basePath, string relFile)
        {
            // Example: on a system whose separator is '/', relFile "shows\a.xml" becomes
            // "shows/a.xml" before it is joined to basePath; a rooted relFile makes Path.Combine
            // return it alone.
            return Path.Combine(basePath, relFile.Replace('\\', Path.DirectorySeparatorChar));
        }

        internal static void SaveDefinition(XElement root, string fileName)
        {
            // Creating the folder first lets a presentation in a new subfolder be saved; an
            // existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            new XDocument(root).Save(fileName);
        }

        public Presentation CreatePresentation(string basePath, string relFile)
        {
            Presentation presentation = new Presentation();
            presentation.Interval = cDefaultInterval;
            presentation.ShowTime = cDefaultShowTime;
            presentation.PresentationPath = basePath;
            presentation.FileName = GetDefinitionFileName(basePath, relFile);
            return presentation;
        }

        public Presentation LoadPresentation(string basePath, string relFile)
        {
            Presentation presentation = CreatePresentation(basePath, relFile);
            XElement root = XDocument.Load(presentation.FileName).Root;
            // A missing attribute casts to null, so the default seconds are used. A value that is
            // not a number throws a FormatException.
            presentation.Interval = TimeSpan.FromSeconds((double?)root.Attribute("Interval") ?? cDefaultInterval.TotalSeconds);
            presentation.ShowTime = TimeSpan.FromSeconds((double?)root.Attribute("ShowTime") ?? cDefaultShowTime.TotalSeconds);
            foreach (XElement element in root.Elements("Element"))
            {
                // Text and MediaFileName stay null when their attributes are absent, and
                // ShowFullLength falls back to false.
                presentation.ElementList.Add(new PresentationElement
                {
                    Text = (string)element.Attribute("Text"),
                    MediaFileName = (string)element.Attribute("MediaFileName"),
                    ShowFullLength = (bool?)element.Attribute("ShowFullLength") ?? false
                });
            }
            return presentation;
        }

        public void SavePresentation(Presentation presentation)
        {
            // A null Text or MediaFileName writes no attribute, which loading reads back as null.
            // Times are written as seconds, so 90 s becomes "90".
            XElement root = new XElement("Presentation",
                new XAttribute("Interval", presentation.Interval.TotalSeconds),
                new XAttribute("ShowTime", presentation.ShowTime.TotalSeconds),
                presentation.ElementList.Select(element => new XElement("Element",
                    element.Text == null ? null : new XAttribute("Text", element.Text),
                    element.MediaFileName == null ? null : new XAttribute("MediaFileName", element.MediaFileName),
                    new XAttribute("ShowFullLength", element.ShowFullLength))));
            // Any existing file at FileName is overwritten.
            SaveDefinition(root, presentation.FileName);
        }
    }
}
