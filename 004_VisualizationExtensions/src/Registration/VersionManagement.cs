using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EasyLic.Client;
using LookupExtensions;

namespace VisualizationExtensions.Registration
{
    /// <summary>
    /// The licence gate and version check behind IVersionManagement. The licence client answers
    /// validity, type and dates; this class only reads them. WPF is touched only by ShowLicense and
    /// CheckNewVersion, so CheckLicense runs without it.
    /// </summary>
    [ComVisible(true)]
    [Guid("257130BB-3978-4C8A-8993-3ED7EE8298CD")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VersionManagement : IVersionManagement
    {
        public const int cExpirationTrialDays = 30;
        private const string cWebSite = "http://www.media-player.example/";

        private LicenseClient licenseClient = new LicenseClient(null);
        private License license;
        private DateTime softwareDate;

        public Validity LicenseValidity
        {
            get { return license == null ? Validity.NotFound : license.Validity; }
        }

        public ApLicenseType ApLicenseType
        {
            get
            {
                ApLicenseType licenseType;
                if (license == null || license.Type == null || !Enum.TryParse(license.Type, true, out licenseType)
                    || !Enum.IsDefined(typeof(ApLicenseType), licenseType))
                    return ApLicenseType.None;
                return licenseType;
            }
        }

        /// <summary>Days until a time-limited licence ends; null when it has no end.</summary>
        public int? DaysLeft
        {
            get
            {
                if (license == null || !license.ExpiryDate.HasValue)
                    return null;
                return Math.Max(0, (int)Math.Ceiling((license.ExpiryDate.Value - DateTime.Now).TotalDays));
            }
        }

        public DateTime? SoftwareExpiryDate
        {
            get { return license == null ? null : license.SoftwareExpiryDate; }
        }

        public bool CheckLicense(DateTime softwareDate, string licenseDirectory)
        {
            try
            {
                this.softwareDate = softwareDate;
                licenseClient = new LicenseClient(licenseDirectory);
                license = licenseClient.Check(softwareDate);
                int daysLeft;
                // A paid licence that does not cover this build still runs during its expiration trial.
                bool result = license.Validity == Validity.Valid
                    || (license.Validity == Validity.SoftwareExpired && CheckExpirationTrialState(out daysLeft) == ExpirationTrialState.Active);
                Log.Info(string.Format("VersionManagement::CheckLicense. Validity: {0}, License type: {1}, Result: {2}", license.Validity, ApLicenseType, result));
                return result;
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("Exception in CheckLicense. Exception {0}", exception.Message));
                license = null;
                return false;
            }
        }

        public ExpirationTrialState CheckExpirationTrialState(out int daysLeft)
        {
            daysLeft = 0;
            if (license == null || !license.ExpirationTrialStart.HasValue)
                return ExpirationTrialState.NotStarted;
            daysLeft = cExpirationTrialDays - (int)(DateTime.Now - license.ExpirationTrialStart.Value).TotalDays;
            if (daysLeft > 0)
                return ExpirationTrialState.Active;
            daysLeft = 0;
            return ExpirationTrialState.Expired;
        }

        public void MarkExpirationTrial()
        {
            license = licenseClient.StartExpirationTrial(softwareDate);
            Log.Info(string.Format("VersionManagement::MarkExpirationTrial. Validity: {0}", license.Validity));
        }

        /// <summary>
        /// Sends a registration to the licence server. Only a valid answer replaces the licence in
        /// use, so a refused key leaves the shown state as it was.
        /// </summary>
        public Validity EnterRegistration(string name, string key)
        {
            License registered = licenseClient.Register(name, key);
            Log.Info(string.Format("VersionManagement::EnterRegistration. Validity: {0}", registered.Validity));
            if (registered.Validity == Validity.Valid)
                license = registered;
            return registered.Validity;
        }

        public void ShowLicense()
        {
            VersionManagementForm versionManagementForm = new VersionManagementForm(this);
            versionManagementForm.DisplayLicenseInfo();
            versionManagementForm.ShowDialog();
        }

        public bool CheckNewVersion(int currMajorVersion, int currMinorVersion, char currReleaseVersion, int currBetaVersion, bool notifyWhenUpToDate, bool checkForBeta)
        {
            // The server's version carries the release letter as Build and the beta number as
            // Revision, 0 being the final release, which sorts after its betas.
            Version latest = licenseClient.GetLatestVersion(checkForBeta);
            if (latest == null)
            {
                Log.Info("VersionManagement::CheckNewVersion. The update server gave no answer.");
                if (notifyWhenUpToDate)
                    System.Windows.MessageBox.Show("The update server could not be reached. Please try again later.");
                return false;
            }
            Version current = new Version(currMajorVersion, currMinorVersion, currReleaseVersion, currBetaVersion == 0 ? int.MaxValue : currBetaVersion);
            if (latest.Revision == 0)
                latest = new Version(latest.Major, latest.Minor, latest.Build, int.MaxValue);
            Log.Info(string.Format("VersionManagement::CheckNewVersion. Current: {0}, Latest: {1}", current, latest));
            if (latest > current)
            {
                if (System.Windows.MessageBox.Show(string.Format("A new version {0}.{1}{2} is available. Open the download page?", latest.Major, latest.Minor, (char)latest.Build),
                    "New version", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                    OpenPage("download");
                return true;
            }
            if (notifyWhenUpToDate)
                System.Windows.MessageBox.Show("You have the latest version.");
            return false;
        }

        public void GotoBuyNow()
        {
            OpenPage("buynow");
        }

        public void GotoBuyNowUpgrade()
        {
            OpenPage("upgrade");
        }

        public void GotoRegistrationData()
        {
            OpenPage("registrationdata");
        }

        public void GotoSupportPage()
        {
            OpenPage("support");
        }

        private static void OpenPage(string page)
        {
            try
            {
                Process.Start(cWebSite + page);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("Exception in OpenPage {0}. Exception {1}", page, exception.Message));
            }
        }
    }
}
