/*
 * Shows the license state held by a VersionManagement object in a WPF window and forwards each
 * button click back to that object. DisplayLicenseInfo first resets the controls, then branches on
 * license type and validity to set the texts and choose which buttons show. The constructor does
 * not call DisplayLicenseInfo, so the caller must call it once the form is built. Entering a
 * registration opens a modal dialog and then redraws the form, while starting or continuing a
 * trial closes the window.
 */
using LookupExtensions;
using System;
using EasyLic.Client;

namespace VisualizationExtensions.Registration
{
    /// <summary>
    /// Interaction logic for VersionManagementForm.xaml
    /// </summary>
    public partial class VersionManagementForm : System.Windows.Window
    {
        /// <summary>
        /// The single VersionManagement instance, set once in the constructor: every license value
        /// shown and every action taken goes through it.
        /// </summary>
        private VersionManagement versionManagement;

        public VersionManagementForm(VersionManagement versionManagement)
        {
            this.versionManagement = versionManagement;
            // The named controls exist only after InitializeComponent, so DisplayLicenseInfo can
            // only run once the constructor has returned.
            InitializeComponent();
        }

        public void DisplayLicenseInfo()
        {
            try
            {
                // Everything a branch below may switch is reset first, so a redisplay after a
                // registration shows no buttons left over from the previous state.
                txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Collapsed;
                btnUpgradeNow.Visibility = System.Windows.Visibility.Collapsed;
                btnStartTrial.Visibility = System.Windows.Visibility.Collapsed;
                btnContinueTrial.Visibility = System.Windows.Visibility.Collapsed;
                txtLinkToSupport.Visibility = System.Windows.Visibility.Collapsed;
                // Get Registration Data is visible by default; only the NotStarted and Active
                // trial cases of the SoftwareExpired branch hide it.
                btnGetRegistrationData.Visibility = System.Windows.Visibility.Visible;

                // Buy Now shows for any validity other than Valid. The SoftwareExpired branch
                // later hides it again in favour of Upgrade Now.
                if (versionManagement.LicenseValidity == Validity.Valid)
                {
                    btnBuyNow.Visibility = System.Windows.Visibility.Collapsed;
                    btnClose.Content = "Continue";
                }
                else
                {
                    btnBuyNow.Visibility = System.Windows.Visibility.Visible;
                    btnClose.Content = "Close";
                }

                // Three-way split: Trial, None, and everything else, which is treated as a full
                // license.
                if (versionManagement.ApLicenseType == ApLicenseType.Trial)
                {
                    txtLicenseTitle.Text = "Trial License";
                    txtLicenseExtraInfo.Text = "30 Days Trial";

                    if (versionManagement.LicenseValidity == Validity.Valid)
                    {
                        txtNote.Text = "30 Days trial license is valid.";
                        txtDescription.Text = "The ValneVel is installed as Trial version. Try the ValneVel for 30 days or register at any time to get the Full version.";
                        // When DaysLeft is null the extra line stays collapsed from the reset
                        // above, so no day count is shown.
                        if (versionManagement.DaysLeft.HasValue)
                        {
                            txtDescriptionExtraInfo.Text = string.Format("There are {0} days left before your trial license expires.", versionManagement.DaysLeft.Value);
                            txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        txtNote.Text = "30 Days trial license is expired.";
                        txtDescription.Text = "The ValneVel is installed as Trial version. Your Trial period is expired. Register (Buy Now) to get the Full version or enter registration if already have one (Enter Registration).";
                    }
                }
                else if (versionManagement.ApLicenseType == ApLicenseType.None)
                {
                    txtLicenseTitle.Text = "License Missing";
                    // Cleared explicitly so a previous display's text does not remain.
                    txtLicenseExtraInfo.Text = "";

                    txtNote.Text = "No valid license found.";
                    txtDescription.Text = "There is not valid license found for this ValneVel version.";
                    txtDescriptionExtraInfo.Text = "You have to register for current version (Buy Now) or enter registration if already have one (Enter Registration).";
                    txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // The default case catches any license type other than Personal, PersonalPlus
                    // or Commercial, so the title is never left stale.
                    switch (versionManagement.ApLicenseType)
                    {
                        case ApLicenseType.Personal:
                        case ApLicenseType.PersonalPlus:
                            txtLicenseTitle.Text = "Personal License";
                            break;
                        case ApLicenseType.Commercial:
                            txtLicenseTitle.Text = "Commercial License";
                            break;
                        default:
                            txtLicenseTitle.Text = "Unknown License";
                            break;
                    }

                    // Only the presence of an expiry date decides Limited or Unlimited, whatever
                    // the validity turns out to be below.
                    if (versionManagement.SoftwareExpiryDate.HasValue)
                        txtLicenseExtraInfo.Text = "Limited Updates";
                    else
                        txtLicenseExtraInfo.Text = "Unlimited Updates";

                    if (versionManagement.LicenseValidity == Validity.Valid)
                    {
                        txtNote.Text = "Full license is valid.";
                        if (!versionManagement.SoftwareExpiryDate.HasValue)
                        {
                            // Only Personal gets the TunesRemote demo wording. PersonalPlus falls
                            // to the generic text, even though both show the same title.
                            if (versionManagement.ApLicenseType == ApLicenseType.Personal)
                                txtDescription.Text = "The ValneVel is installed as Full version (with TunesRemote add-on as demo). You can update future versions for free.";
                            else
                                txtDescription.Text = "The ValneVel is installed as Full version. You can update future versions for free.";
                        }
                        else
                        {
                            txtDescription.Text = "The ValneVel is installed as Full version. You can update future versions until 365 days of registration date.";
                            // The expiry date is inserted with the default formatting of
                            // string.Format.
                            txtDescriptionExtraInfo.Text = string.Format("You can update versions with a release date up to {0}.", versionManagement.SoftwareExpiryDate.Value);
                            txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else if (versionManagement.LicenseValidity == Validity.SoftwareExpired)
                    {
                        txtNote.Text = "Full license is expired for current version.";
                        txtDescription.Text = "The ValneVel is installed as Full version. Your license is not valid for current installed version.";
                        txtDescriptionExtraInfo.Text = "You have to upgrade for a reduced price (Upgrade Now) or enter registration if already have one (Enter Registration).";
                        txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Visible;
                        btnBuyNow.Visibility = System.Windows.Visibility.Collapsed;
                        btnUpgradeNow.Visibility = System.Windows.Visibility.Visible;
                        txtLinkToSupport.Visibility = System.Windows.Visibility.Visible;

                        int daysLeft;
                        // daysLeft is filled by the call but read only in the Active case. Any
                        // other returned state matches no case, so Get Registration Data stays
                        // visible and both trial buttons stay hidden.
                        switch (versionManagement.CheckExpirationTrialState(out daysLeft))
                        {
                            case ExpirationTrialState.NotStarted:
                                btnGetRegistrationData.Visibility = System.Windows.Visibility.Collapsed;
                                btnStartTrial.Visibility = System.Windows.Visibility.Visible;
                                // Appended after a line break, while the Active case appends after
                                // a space; both extend the upgrade sentence set above.
                                txtDescriptionExtraInfo.Text += "\nYou can start a 30 days trial for this version.";
                                break;
                            case ExpirationTrialState.Active:
                                btnGetRegistrationData.Visibility = System.Windows.Visibility.Collapsed;
                                btnContinueTrial.Visibility = System.Windows.Visibility.Visible;
                                txtDescriptionExtraInfo.Text += " You can continue using the trial.";
                                // Example: with daysLeft of 12 the note reads "Full license is
                                // expired for current version. Trial period left is 12 days."
                                txtNote.Text += string.Format(" Trial period left is {0} days.", daysLeft);
                                break;
                        }

                        // The trailing colon leads to txtLinkToSupport, made visible above, whose
                        // MouseUp handler opens the support page.
                        txtDescriptionExtraInfo.Text += "\nFor previous versions visit the FAQ here:";
                    }
                    else
                    {
                        // Reached for any validity other than Valid or SoftwareExpired; Buy Now is
                        // already visible from the earlier check.
                        txtNote.Text = "License is expired or not valid.";
                        txtDescription.Text = "The current license is not valid to use the ValneVel.";
                        txtDescriptionExtraInfo.Text = "You have to register for current version (Buy Now) or enter registration if already have one (Enter Registration).";
                        txtDescriptionExtraInfo.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged; the bare throw then rethrows the same
                // exception with its stack trace intact to the caller.
                Log.Error(string.Format("Exception in DisplayLicenseInfo. Exception {0}", exception.Message));
                throw;
            }
        }

        private void btnEnterRegistration_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var enterRegistrationForm = new EnterRegistrationForm(versionManagement);
            enterRegistrationForm.ShowDialog();
            // Redraws after the modal dialog closes so a newly entered registration is reflected.
            // This relies on the reset at the top of DisplayLicenseInfo to clear buttons from the
            // previous state.
            DisplayLicenseInfo();
        }

        private void btnBuyNow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shown only while the license is not valid, and hidden again when an upgrade applies.
            versionManagement.GotoBuyNow();
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Its label is Continue for a valid license and Close otherwise, but it closes the
            // window either way.
            Close();
        }

        private void btnGetRegistrationData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shown by default and hidden only when a start or continue trial button takes its
            // place.
            versionManagement.GotoRegistrationData();
        }

        private void btnUpgradeNow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reachable only in the SoftwareExpired state, where it replaces Buy Now.
            versionManagement.GotoBuyNowUpgrade();
        }

        private void btnContinueTrial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The trial is already active, so continuing needs nothing from VersionManagement and
            // only closes the window.
            Close();
        }

        private void btnStartTrial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The trial is marked before the window closes; there is no redraw because the form
            // goes away right after.
            versionManagement.MarkExpirationTrial();
            Close();
        }

        private void txtLinkToSupport_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Triggered on mouse button release over the support link, which is visible only in
            // the SoftwareExpired branch.
            versionManagement.GotoSupportPage();
        }
    }
}
