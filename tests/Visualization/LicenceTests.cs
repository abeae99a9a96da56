/*
 * Checks that the licence check fails in every case tried: a licence file holding arbitrary text,
 * no folder at all, after a registration is entered, and after the expiration trial is marked. The
 * licence type stays None throughout. Logging is set up first through the shared helper, so that
 * any logging during the checks has a folder to write to.
 */
using System;
using System.IO;
using EasyLic.Client;
using VisualizationExtensions.Registration;
using Xunit;

namespace Tests.Visualization {
    public class LicenceTests {
        [Fact]
        public void NoLicenceIsEverValid() {
            Tests.Lookups.LookupTestSupport.EnsureLogging();
            var versionManagement = new VersionManagement();
            // A far-future date keeps an expiry date from being the reason the check fails.
            var date = new DateTime(9999, 12, 31);
            var dir = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, LicenseClient.LicenseFileName), "any licence");

            Assert.False(versionManagement.CheckLicense(date, dir));
            Assert.False(versionManagement.CheckLicense(date, null));
            Assert.Equal(ApLicenseType.None, versionManagement.ApLicenseType);
            Assert.NotEqual(Validity.Valid, versionManagement.LicenseValidity);

            // Neither a registration nor the expiration trial lets the check pass afterwards.
            Assert.NotEqual(Validity.Valid, versionManagement.EnterRegistration("Some Name", "any key"));
            versionManagement.MarkExpirationTrial();
            int daysLeft;
            // The trial still reports NotStarted after MarkExpirationTrial, and daysLeft is not
            // checked.
            Assert.Equal(ExpirationTrialState.NotStarted, versionManagement.CheckExpirationTrialState(out daysLeft));
            Assert.False(versionManagement.CheckLicense(date, dir));
            Assert.Equal(ApLicenseType.None, versionManagement.ApLicenseType);
        }
    }
}
