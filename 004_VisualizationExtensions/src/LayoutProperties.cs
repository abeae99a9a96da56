using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// How the promotions look: the logo image (a file in the promotions folder) and the colour
    /// and size of the promotion text. Loaded and saved by PromoLayoutManager, edited in
    /// PromoLayoutEditor, bound by a layout.
    /// </summary>
    [ComVisible(false)]
    public class LayoutProperties
    {
        public string LogoFileName { get; set; }
        /// <summary>A colour as "#AARRGGBB" or "#RRGGBB".</summary>
        public string TextColor { get; set; }
        public int TextFontSize { get; set; }

        /// <summary>The promotions folder the logo lies in, ending with a separator.</summary>
        public string BasePath { get; set; }
        /// <summary>
        /// The logo's full path (BasePath and LogoFileName), null without a logo. A layout binds
        /// it, TextColor and TextFontSize through PlayerInfo's PromoInfo.PromoLayoutProperties,
        /// which PromoInfo replaces (and announces) when the Layout Editor's OK or Cancel reloads it.
        /// </summary>
        public string LogoPath
        {
            get { return LogoFileName == null ? null : BasePath + LogoFileName; }
        }
        /// <summary>The definition file the properties are saved to.</summary>
        public string FileName { get; set; }
    }
}
