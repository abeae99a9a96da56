using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace VisualizationExtensions
{
    /// <summary>
    /// Loads, creates and saves the promotion layout definition file:
    /// &lt;LayoutProperties LogoFileName="..." TextColor="#AARRGGBB" TextFontSize="points" /&gt;
    /// </summary>
    [ComVisible(false)]
    public class PromoLayoutManager
    {
        private const string cDefaultTextColor = "#FFFFFFFF";
        private const int cDefaultTextFontSize = 36;

        public LayoutProperties CreateLayoutProperties(string basePath, string relFile)
        {
            LayoutProperties layoutProperties = new LayoutProperties();
            layoutProperties.TextColor = cDefaultTextColor;
            layoutProperties.TextFontSize = cDefaultTextFontSize;
            layoutProperties.BasePath = basePath;
            layoutProperties.FileName = PresentationManager.GetDefinitionFileName(basePath, relFile);
            return layoutProperties;
        }

        public LayoutProperties LoadLayoutProperties(string basePath, string relFile)
        {
            LayoutProperties layoutProperties = CreateLayoutProperties(basePath, relFile);
            XElement root = XDocument.Load(layoutProperties.FileName).Root;
            layoutProperties.LogoFileName = (string)root.Attribute("LogoFileName");
            layoutProperties.TextColor = (string)root.Attribute("TextColor") ?? cDefaultTextColor;
            layoutProperties.TextFontSize = (int?)root.Attribute("TextFontSize") ?? cDefaultTextFontSize;
            return layoutProperties;
        }

        public void SaveLayoutProperties(LayoutProperties layoutProperties)
        {
            XElement root = new XElement("LayoutProperties",
                layoutProperties.LogoFileName == null ? null : new XAttribute("LogoFileName", layoutProperties.LogoFileName),
                new XAttribute("TextColor", layoutProperties.TextColor),
                new XAttribute("TextFontSize", layoutProperties.TextFontSize));
            PresentationManager.SaveDefinition(root, layoutProperties.FileName);
        }
    }
}
