using Nancy;

namespace VisualizationExtensions.WebController
{
    /// <summary>
    /// The web remote's page at "/", the address the web-remote dialog's QR code opens; the view
    /// is found through the Bootstrapper's view location (WebController/Views/Index).
    /// </summary>
    public class IndexModule : NancyModule
    {
        public IndexModule()
        {
            Get["/"] = _ => View["Index"];
        }
    }
}
