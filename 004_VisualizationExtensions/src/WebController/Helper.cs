using System.Web;

namespace VisualizationExtensions.WebController
{
    public static class Helper
    {
        /// <summary>
        /// This returns URL encoding: a space becomes "+", so the reader must decode it the same
        /// way.
        /// </summary>
        public static string UrlEncode(string s)
        {
            return HttpUtility.UrlEncode(s);
        }
    }
}
