// Stand-in for Austin.HttpApi.UrlReservation, the wrapper over the URL ACLs of Windows' HTTP Server
// API (HTTP.sys, httpapi.dll). HTTP.sys is part of Windows; on Linux a process may listen on any
// port without a reservation, so Create() only refuses what HTTP.sys refuses and otherwise succeeds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace Austin.HttpApi {
    public class UrlReservation {
        const int ErrorInvalidParameter = 87;
        static readonly Regex Prefix = new Regex(@"^https?://[^/:]+:(\d{1,5})/([^?#]*/)?$", RegexOptions.IgnoreCase);

        readonly string url;
        readonly List<SecurityIdentifier> identifiers = new List<SecurityIdentifier>();

        public UrlReservation(string url) {
            this.url = url;
        }

        public void AddSecurityIdentifier(SecurityIdentifier sid) {
            identifiers.Add(sid);
        }

        public void Create() {
            var match = url == null ? null : Prefix.Match(url);
            if (match == null || !match.Success || !int.TryParse(match.Groups[1].Value, out int port) || port < 1 || port > 65535)
                throw new Win32Exception(ErrorInvalidParameter, "The parameter is incorrect");
            if (identifiers.Count == 0)
                throw new Win32Exception(ErrorInvalidParameter, "The parameter is incorrect");
        }
    }
}
