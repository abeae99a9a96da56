/*
 * Strips markup tags and decodes HTML entities, and builds query strings from URL-encoded values.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace LookupExtensions
{
  public static class HttpHelper
  {
    private static Regex _htmlRegex = new Regex("<.*?>", RegexOptions.Compiled);

    public static string StripTagsAndDecode(string source)
    {
      string result = _htmlRegex.Replace(source, string.Empty);
      return HttpUtility.HtmlDecode(result);
    }

    public static void AddToQueryString(StringBuilder sb, string key, string value)
    {
      // The first pair gets "?" and later ones get "&", so "query" then "limit" give
      // "?query=...&limit=5". Keys are not encoded.
      if (sb.Length > 0) 
        sb.Append("&"); 
      else
        sb.Append("?");

      sb.Append(key);
      sb.Append("=");
      sb.Append(HttpUtility.UrlEncode(value));
    }

  }
}
