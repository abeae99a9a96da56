/*
 * Turns a VisualizerLayout XML element into one window's screen. The constructor reads size and
 * scale attributes, falling back to defaults when they are missing or unparsable. It parses the
 * first child element as XAML resolved against the base path and adds the result, hidden, to the
 * window's main grid. It then gathers every StateGrid found in the parsed tree. Afterwards the
 * host drives the layout through Update, UpdateVisibility and the two scale setters, which act on
 * those collected panels; Update also feeds new backgrounds and mood images to the MediaFader
 * panels. FadeIn shows the screen, and FadeOutAndDispose ends all further updates and removes the
 * screen from the grid once its fade has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using LookupExtensions;

namespace VisualizationExtensions
{
    /// <summary>
    /// A layout set by the host: the attributes of the VisualizerLayout element give its figures,
    /// and its one child element is the XAML of the screen, built from the StateGrid panels
    /// (ComponentScrollPanel, DropPanel, MediaFader) and any WPF elements. Relative paths in the
    /// XAML and in the attributes are taken from the base path. The README describes the format.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Layout
    {
        /// <summary>
        /// These three namespaces are mapped in the constructor to the default prefix, x and vx, so
        /// the layout's XAML can use these prefixes without declaring them itself.
        /// </summary>
        public const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        public const string OwnNamespace = "clr-namespace:VisualizationExtensions;assembly=VisualizationExtensions";

        private PresentationWindow presentationWindow;
        private Grid mainGrid;
        private FrameworkElement root;
        /// <summary>
        /// This is the single transform set as the root's LayoutTransform; SetMainScale changes its
        /// factors in place, so the root never needs a new transform.
        /// </summary>
        private ScaleTransform scaleTransform = new ScaleTransform(1, 1);
        /// <summary>
        /// Every StateGrid found in the parsed tree, in depth-first logical order; Init, Update,
        /// UpdateVisibility and the fade-out all walk this list in that order.
        /// </summary>
        private List<StateGrid> stateGrids = new List<StateGrid>();
        private double mainScale = 1;
        /// <summary>
        /// Kept only so SetCoverScale can tell a real change from a repeated value; it starts at 1.
        /// </summary>
        private double coverScale = 1;
        /// <summary>
        /// The factors GetCoverScaleFactor returns for Small, Normal and Large covers.
        /// </summary>
        private double smallCoverScale;
        private double normalCoverScale;
        private double largeCoverScale;
        /// <summary>
        /// Set by FadeOutAndDispose; from then on Update and UpdateVisibility return without
        /// touching the panels.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// MinValue makes the first timed mood image check pass at once.
        /// </summary>
        private DateTime lastImageChange = DateTime.MinValue;

        /// <summary>
        /// The masks of the main window's layout; the thumbnail manager serves every window with them.
        /// </summary>
        public static ImageSource CoverOpacityMaskImage { get; private set; }
        public static ImageSource CategoryOpacityMaskImage { get; private set; }
        public static ImageSource ArtistOpacityMaskImage { get; private set; }

        /// <summary>
        /// Throws ArgumentException when layoutNode is null or holds no child element;
        /// presentationWindow and mainGrid are used without checks.
        /// </summary>
        public Layout(PresentationWindow presentationWindow, Grid mainGrid, XmlNode layoutNode, string basePath)
        {
            if (layoutNode == null)
                throw new ArgumentException("The layout has no VisualizerLayout element.");

            this.presentationWindow = presentationWindow;
            this.mainGrid = mainGrid;

            // ReadDouble parses with the invariant culture, so "1.25" reads the same under any
            // system locale, while a value such as "abc" falls back to the default given here.
            MinWidth = ReadDouble(layoutNode, "MinWidth", 800);
            MinHeight = ReadDouble(layoutNode, "MinHeight", 600);
            // The cast truncates, so an attribute of "199.9" gives a width of 199.
            DefaultCoverImageWidth = (int)ReadDouble(layoutNode, "DefaultCoverImageWidth", 200);
            DefaultCoverImageHeight = (int)ReadDouble(layoutNode, "DefaultCoverImageHeight", 200);
            DefaultArtistImageWidth = (int)ReadDouble(layoutNode, "DefaultArtistImageWidth", 270);
            DefaultArtistImageHeight = (int)ReadDouble(layoutNode, "DefaultArtistImageHeight", 270);
            DefaultCategoryImageWidth = (int)ReadDouble(layoutNode, "DefaultCategoryImageWidth", 200);
            DefaultCategoryImageHeight = (int)ReadDouble(layoutNode, "DefaultCategoryImageHeight", 200);
            smallCoverScale = ReadDouble(layoutNode, "SmallCoverScale", 0.75);
            normalCoverScale = ReadDouble(layoutNode, "NormalCoverScale", 1.0);
            largeCoverScale = ReadDouble(layoutNode, "LargeCoverScale", 1.25);
            // Only the text true, in any letter case, turns the mode on; a missing attribute
            // yields null and therefore false.
            IsNowPlayingModeSupported = string.Equals(ReadAttribute(layoutNode, "NowPlayingModeSupported"), "true", StringComparison.OrdinalIgnoreCase);
            // The masks are static, so only the main window writes them; a later main-window
            // layout replaces all three, leaving null wherever its attribute is absent.
            if (presentationWindow.IsMainWindow)
            {
                CoverOpacityMaskImage = ReadImage(layoutNode, "CoverOpacityMaskImage", basePath);
                CategoryOpacityMaskImage = ReadImage(layoutNode, "CategoryOpacityMaskImage", basePath);
                ArtistOpacityMaskImage = ReadImage(layoutNode, "ArtistOpacityMaskImage", basePath);
            }

            // The folder is taken relative to basePath; a folder that does not exist yields an
            // empty list, while an absent attribute leaves the window's mood images as they were.
            string moodImagesFolder = ReadAttribute(layoutNode, "MoodImagesFolder");
            if (!string.IsNullOrEmpty(moodImagesFolder))
                presentationWindow.MoodImages = ReadImageFiles(Path.Combine(basePath, moodImagesFolder));

            // The first child element is the XAML root; text and comment nodes before it and any
            // later elements are ignored.
            XmlElement content = null;
            foreach (XmlNode child in layoutNode.ChildNodes)
            {
                if (child is XmlElement)
                {
                    content = (XmlElement)child;
                    break;
                }
            }
            if (content == null)
                throw new ArgumentException("The VisualizerLayout element holds no XAML content.");

            ParserContext parserContext = new ParserContext();
            // The base URI must end in a separator so that relative paths resolve inside basePath:
            // with basePath Layouts\Dark, Image.png resolves to Layouts\Dark\Image.png, whereas
            // without the separator it would replace Dark.
            parserContext.BaseUri = new Uri(Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            parserContext.XmlnsDictionary.Add("", PresentationNamespace);
            parserContext.XmlnsDictionary.Add("x", XamlNamespace);
            parserContext.XmlnsDictionary.Add("vx", OwnNamespace);

            // Malformed XAML, or a root element that is not a FrameworkElement, makes the
            // constructor throw.
            root = (FrameworkElement)XamlReader.Parse(content.OuterXml, parserContext);
            // The screen starts fully transparent and only appears through FadeIn; the shared
            // transform scales the whole tree.
            root.Opacity = 0;
            root.LayoutTransform = scaleTransform;
            mainGrid.Children.Add(root);

            // Panels must be collected after parsing and before Init, which hands each one the
            // window.
            CollectStateGrids(root);
            foreach (StateGrid stateGrid in stateGrids)
                stateGrid.Init(presentationWindow);

            // This subscription keeps the layout reachable from the singleton until
            // FadeOutAndDispose removes it.
            ViewStateManager.Instance.ViewStateChanged += ViewStateManager_ViewStateChanged;

            Log.Info(string.Format("Layout created with {0} panels from {1}", stateGrids.Count, basePath));
        }

        public double MinWidth { get; private set; }
        public double MinHeight { get; private set; }
        public int DefaultCoverImageWidth { get; private set; }
        public int DefaultCoverImageHeight { get; private set; }
        public int DefaultArtistImageWidth { get; private set; }
        public int DefaultArtistImageHeight { get; private set; }
        public int DefaultCategoryImageWidth { get; private set; }
        public int DefaultCategoryImageHeight { get; private set; }
        public bool IsNowPlayingModeSupported { get; private set; }

        /// <summary>
        /// Any value other than Small or Large, including one outside the enum, gets the normal
        /// factor.
        /// </summary>
        public double GetCoverScaleFactor(CoverScaleType coverScaleType)
        {
            switch (coverScaleType)
            {
                case CoverScaleType.Small: return smallCoverScale;
                case CoverScaleType.Large: return largeCoverScale;
                default: return normalCoverScale;
            }
        }

        /// <summary>
        /// The whole screen is laid out at the window size divided by the scale, then enlarged.
        /// </summary>
        public void SetMainScale(double scale, ref bool scalingChanged)
        {
            // The comparison is exact, so passing the current scale again reports nothing;
            // scalingChanged is only ever set to true, never cleared, so one flag can be passed
            // through both setters and the caller acts once if either changed.
            if (mainScale != scale)
            {
                mainScale = scale;
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
                scalingChanged = true;
            }
        }

        /// <summary>
        /// Cover lists read the cover scale from the window when they rebuild on ScalingChanged.
        /// </summary>
        public void SetCoverScale(double scale, ref bool scalingChanged)
        {
            // The same flag rule as in SetMainScale applies: an equal value leaves scalingChanged
            // untouched.
            if (coverScale != scale)
            {
                coverScale = scale;
                scalingChanged = true;
            }
        }

        /// <summary>
        /// Each panel updates in its own try block, so a failing panel is logged and the panels
        /// after it still update.
        /// </summary>
        public void Update(UpdateReason updateReason)
        {
            if (disposed)
                return;

            foreach (StateGrid stateGrid in stateGrids)
            {
                try
                {
                    stateGrid.Update(updateReason);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Layout Update {0} of {1} Error: {2}", updateReason, stateGrid.Name, ex));
                }
            }

            // Mood images change with the background, or every ImageDuration seconds when it is set.
            bool background = updateReason == UpdateReason.BackgroundChange || updateReason == UpdateReason.Start;
            double imageDuration = PlayerInfo.Instance.Preferences.ImageDuration;
            // With ImageDuration 10, an update 9 s after the last change keeps the current mood
            // image and one 10 s after changes it; at 0 or below, mood images change only on Start
            // and background changes.
            bool moodImage = imageDuration > 0 ? updateReason == UpdateReason.Start || DateTime.Now >= lastImageChange.AddSeconds(imageDuration) : background;
            if (background || moodImage)
                ChangeBackgrounds(background, moodImage);

            // Here visibility is refreshed only for ViewChanged; view-state events reach
            // UpdateVisibility through the handler below.
            if (updateReason == UpdateReason.ViewChanged)
                UpdateVisibility();
        }

        private void ViewStateManager_ViewStateChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
        }

        public void UpdateVisibility()
        {
            if (disposed)
                return;

            foreach (StateGrid stateGrid in stateGrids)
                stateGrid.UpdateVisibility();
        }

        /// <summary>
        /// The animation runs from 0 to 1 over LayoutFadeDuration seconds and holds its end value,
        /// so the screen stays opaque.
        /// </summary>
        public void FadeIn()
        {
            root.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, FadeDuration()));
        }

        /// <summary>
        /// Running media fade out with the layout, which then leaves the window.
        /// </summary>
        public void FadeOutAndDispose()
        {
            // The flag is set first so that updates arriving during the fade-out no longer reach
            // the panels.
            disposed = true;
            ViewStateManager.Instance.ViewStateChanged -= ViewStateManager_ViewStateChanged;
            Duration duration = FadeDuration();
            foreach (StateGrid stateGrid in stateGrids)
            {
                // Only MediaFader panels are given the duration, so their running media end
                // together with the layout's fade.
                if (stateGrid is MediaFader)
                    ((MediaFader)stateGrid).FinishRunningMedia(duration.TimeSpan);
            }

            // With no start value the animation fades from the current opacity, so a fade-out
            // begun during a fade-in does not jump; the root leaves the grid only when the
            // animation completes.
            DoubleAnimation animation = new DoubleAnimation(0, duration);
            animation.Completed += (sender, e) => mainGrid.Children.Remove(root);
            root.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Background faders get the window's next background (stretched as the BackgroundManager
        /// says), mood faders its next mood image; the first ones come with the layout's start.
        /// </summary>
        private void ChangeBackgrounds(bool background, bool moodImage)
        {
            // The timer restarts whenever mood images are due, even if no fader takes a new one.
            if (moodImage)
                lastImageChange = DateTime.Now;
            foreach (StateGrid stateGrid in stateGrids)
            {
                MediaFader mediaFader = stateGrid as MediaFader;
                // Hidden faders and panels that are not MediaFaders receive no new media.
                if (mediaFader == null || mediaFader.Hidden)
                    continue;

                string fileName = null;
                // Each fader takes only its own kind: a background fader ignores a mood-image-only
                // call, and a mood fader ignores a background-only call.
                if (mediaFader.ContentSource == ContentSourceType.Background && background)
                    fileName = presentationWindow.BackgroundManager.GetNextBackground();
                else if (mediaFader.ContentSource == ContentSourceType.MoodImage && moodImage)
                    fileName = presentationWindow.GetNextMoodImage();

                // When there is no file, the fader keeps its current media.
                if (string.IsNullOrEmpty(fileName))
                    continue;
                mediaFader.SetMedia(fileName, 0, true, null);

                // The new container is the fader's last child; its element exists once it runs.
                MediaContainer mediaContainer = mediaFader.Children[mediaFader.Children.Count - 1] as MediaContainer;
                if (mediaContainer != null && mediaFader.ContentSource == ContentSourceType.Background)
                {
                    // The BackgroundManager's stretch is converted by member name into a WPF
                    // Stretch, and Enum.Parse throws for a name that Stretch lacks.
                    Stretch stretch = (Stretch)Enum.Parse(typeof(Stretch), presentationWindow.BackgroundManager.Stretch.ToString());
                    mediaContainer.Running += (sender, e) => mediaContainer.SetStretch(stretch);
                }
            }
        }

        /// <summary>
        /// The preference is read on each call, so a changed value applies to the next fade.
        /// </summary>
        private Duration FadeDuration()
        {
            return new Duration(TimeSpan.FromSeconds(PlayerInfo.Instance.Preferences.LayoutFadeDuration));
        }

        /// <summary>
        /// The walk goes depth first through the logical tree, so panels nested inside other panels
        /// are found and listed after their parent; children that are not DependencyObjects, such
        /// as strings, end the walk at that point.
        /// </summary>
        private void CollectStateGrids(object element)
        {
            if (element is StateGrid)
                stateGrids.Add((StateGrid)element);

            DependencyObject dependencyObject = element as DependencyObject;
            if (dependencyObject != null)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(dependencyObject))
                    CollectStateGrids(child);
            }
        }

        private static string ReadAttribute(XmlNode node, string name)
        {
            // Values are trimmed, so " 800 " reads as 800; a missing attribute gives null.
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value.Trim();
        }

        private static double ReadDouble(XmlNode node, string name, double defaultValue)
        {
            double value;
            string text = ReadAttribute(node, name);
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Only files directly in the folder are listed, not those in subfolders; extensions match
        /// in any letter case, and the full paths are returned.
        /// </summary>
        private static string[] ReadImageFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return new string[0];
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(folder))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".bmp")
                    files.Add(Path.GetFullPath(file));
            }
            // The sort is ordinal and ignores case, so a.png, B.png and c.png keep that order
            // whatever the system culture.
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return files.ToArray();
        }

        /// <summary>
        /// Returns null for an empty or missing attribute; the bitmap is frozen so that every
        /// window and thread can share it.
        /// </summary>
        private static ImageSource ReadImage(XmlNode node, string name, string basePath)
        {
            string path = ReadAttribute(node, name);
            if (string.IsNullOrEmpty(path))
                return null;
            BitmapImage image = new BitmapImage(new Uri(Path.GetFullPath(Path.Combine(basePath, path))));
            image.Freeze();
            return image;
        }
    }
}
