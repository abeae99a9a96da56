// Stand-in for EasyLic.Client, the licence client that asks the maker's licence server about the
// licence file in the licence directory, registers keys and answers the update check. That server
// can't be had, so this stand-in plays a server that always refuses: no licence is ever valid,
// whatever key, file, date or setting is given, no trial is granted and no update is offered.
using System;
using System.IO;

namespace EasyLic.Client
{
    public enum Validity
    {
        NotFound,
        Valid,
        Invalid,
        SoftwareExpired
    }

    /// <summary>What the licence server answered about a licence.</summary>
    public class License
    {
        internal License() { }

        public Validity Validity { get; internal set; }
        /// <summary>The licence type as the server names it ("Trial", "Personal", ...), null without a licence.</summary>
        public string Type { get; internal set; }
        /// <summary>End of a time-limited (trial) licence.</summary>
        public DateTime? ExpiryDate { get; internal set; }
        /// <summary>Last software release date the licence covers; null for unlimited updates.</summary>
        public DateTime? SoftwareExpiryDate { get; internal set; }
        /// <summary>Start of the trial granted for a version the licence no longer covers.</summary>
        public DateTime? ExpirationTrialStart { get; internal set; }
    }

    public class LicenseClient
    {
        public const string LicenseFileName = "License.lic";
        private readonly string licenseDirectory;

        public LicenseClient(string licenseDirectory)
        {
            this.licenseDirectory = licenseDirectory ?? string.Empty;
        }

        private string LicenseFile
        {
            get { return Path.Combine(licenseDirectory, LicenseFileName); }
        }

        /// <summary>Checks the licence file against the server for a build of the given date.</summary>
        public License Check(DateTime softwareDate)
        {
            if (!File.Exists(LicenseFile))
                return new License { Validity = Validity.NotFound };
            // The server refuses every licence file.
            return Refused();
        }

        /// <summary>Registers a name and key; on success the server's licence would be stored in the licence file.</summary>
        public License Register(string name, string key)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(key))
                return new License { Validity = Validity.Invalid };
            return Refused();
        }

        /// <summary>Asks the server to start the trial for a version the licence no longer covers.</summary>
        public License StartExpirationTrial(DateTime softwareDate)
        {
            // The server grants no trial: the licence stays as it is.
            return Check(softwareDate);
        }

        /// <summary>The newest version the update server offers, or null when it gives no answer.</summary>
        public Version GetLatestVersion(bool includeBeta)
        {
            return null;
        }

        private static License Refused()
        {
            return new License { Validity = Validity.Invalid };
        }
    }
}
