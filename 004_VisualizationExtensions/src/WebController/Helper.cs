using System.Web;

namespace VisualizationExtensions.WebController
{
    public static class Helper
    {
        /// <summary>
        /// This returns URL encoding, not JavaScript escaping: a space becomes "+", so the reader
        /// must decode it the same way.
        /// </summary>
        public static string JsStringEncode(string s)
        {
            return HttpUtility.UrlEncode(s);
        }
    }
}
