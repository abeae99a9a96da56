using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Linq;
using System.Net.Sockets;
using System.Globalization;
using System.IO;

namespace LookupExtensions
{
  [ComVisible(true)]
  [Guid("5E44BFDC-E3B5-46AA-A001-A656F80EF701")]
  [ClassInterface(ClassInterfaceType.None)]
  public class CyroTra : ICyroTra
  {
    public static String UppercaseFirst(String s)
    {
      //Check for empty string.
      if (String.IsNullOrEmpty(s))
      {
        return String.Empty;
      }
      //Return char and concat string.
      var chars = s.ToCharArray();
      // Only the first character changes; the rest keeps its case, e.g. "abc DEF" becomes "Abc
      // DEF".
      chars[0] = char.ToUpper(chars[0]);
      return new String(chars);
    }

    public static string GetFirstMacAddress()
    {
      string strMacAddress = String.Empty;

      // Takes whatever interface the system lists first, which may not be the active network card;
      // empty when there is none.
      NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();
      if (nic != null)
      {
        strMacAddress = nic.GetPhysicalAddress().ToString();
      }
      return strMacAddress;
    }

    public static IEnumerable<string> GetHostIpAddresses()
    {
      NetworkInterface[] nics =
          NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
      ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
      && ni.GetIPProperties().DnsAddresses.Count > 0).ToArray();

      NetworkInterface nic = nics.FirstOrDefault();
      // Returns null, not an empty list, when no interface is up with DNS servers, so callers must
      // check for null.
      if (nic == null) return null;

      // Only IPv4 addresses of the first matching interface are returned.
      var ipAddressList = (from ip in nic.GetIPProperties().UnicastAddresses where ip.Address.AddressFamily == AddressFamily.InterNetwork
                           select ip.Address.ToString()).ToList();
      return ipAddressList;
    }

    /// <summary>
    /// Cleans up a given string by removing unwanted characters (i.e. characters that will cause problems
    /// when doing a general text search)
    /// </summary>
    /// <param name="name"></param>
    /// <example>E.S. Posthumus -> E S Posthumus</example>
    /// <example>S.T.U.D.I.O. -> S T U D I O</example>
    public static string CleanUpNameForSearch(string name)
    {
      // A null name throws here; callers must pass a string.
      name = name.Replace('_', ' ');
      name = name.Replace('.', ' ');
      name = name.Replace('/', ' ');
      name = name.Replace('\\', ' ');
      name = name.Replace(';', ' ');
      name = name.Replace('*', ' ');

      return name.Trim(); // Remove the leading and trailing spaces after replacing
    }

    /// <summary>
    /// Ends a folder path with a separator, the form the program keeps its folders in, e.g.
    /// "C:\Promotions" becomes "C:\Promotions\".
    /// </summary>
    public static string MakeFullPath(string path)
    {
      if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        return path;
      return path + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Makes a name usable as a file or folder name by replacing each character the file system
    /// refuses with '_', e.g. "AC/DC" becomes "AC_DC".
    /// </summary>
    public static string ReplaceInvalidChars(string name)
    {
      return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
    }

    private static Random random = new Random();

    /// <summary>
    /// Puts the list in a random order, in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
      for (int i = list.Count - 1; i > 0; i--)
      {
        int j = random.Next(i + 1);
        T item = list[i];
        list[i] = list[j];
        list[j] = item;
      }
    }

    private string ToTitleCase(string s)
    {
      var textInfo = CultureInfo.InvariantCulture.TextInfo;

      var titleCase = textInfo.ToTitleCase(s.Trim());
      // Title casing turns "artist's" into "Artist'S", so the final S is lowered back, giving
      // "Artist's".
      if (titleCase.EndsWith("'S"))
        titleCase = titleCase.Substring(0, titleCase.Length - 1) + "s";

      return titleCase;
    }

    public string SanitizeCategoryString(string src, bool allowMultipleItems)
    {
      string res = string.Empty;

      if (!string.IsNullOrEmpty(src))
      {
        // Items split on commas or semicolons are title cased before Distinct, so "rock, Rock"
        // collapses to one "Rock"; whitespace-only items become empty strings and are kept.
        string[] items = src.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => ToTitleCase(s)).Distinct().ToArray();

        if (allowMultipleItems)
          res = string.Join(",", items);
        else
          res = items.FirstOrDefault();
      }

      return res;
    }
  }
}
