using System;
using System.IO;
using EasyLic.Client;
using VisualizationExtensions.Registration;
using Xunit;

namespace Tests.Visualization {
    public class LicenceTests {
        static string NewDir(bool withLicenceFile) {
            var dir = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (withLicenceFile) File.WriteAllText(Path.Combine(dir, LicenseClient.LicenseFileName), "any licence");
            return dir;
        }

        [Theory]
        [InlineData("0001-01-01", false)]
        [InlineData("9999-12-31", true)]
        public void NoLicenceIsEverValid(string softwareDate, bool withLicenceFile) {
            Tests.Lookups.LookupTestSupport.EnsureLogging();
            var versionManagement = new VersionManagement();
            var date = DateTime.Parse(softwareDate, System.Globalization.CultureInfo.InvariantCulture);

            Assert.False(versionManagement.CheckLicense(date, NewDir(withLicenceFile)));
            Assert.False(versionManagement.CheckLicense(date, null));
            Assert.Equal(ApLicenseType.None, versionManagement.ApLicenseType);
            Assert.NotEqual(Validity.Valid, versionManagement.LicenseValidity);

            // Neither a registration nor the expiration trial lets the check pass afterwards.
            Assert.NotEqual(Validity.Valid, versionManagement.EnterRegistration("Some Name", "any key"));
            versionManagement.MarkExpirationTrial();
            int daysLeft;
            Assert.Equal(ExpirationTrialState.NotStarted, versionManagement.CheckExpirationTrialState(out daysLeft));
            Assert.False(versionManagement.CheckLicense(date, NewDir(withLicenceFile)));
            Assert.Equal(ApLicenseType.None, versionManagement.ApLicenseType);
        }
    }
}
