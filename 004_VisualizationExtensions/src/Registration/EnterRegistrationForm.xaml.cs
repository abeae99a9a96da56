using EasyLic.Client;

namespace VisualizationExtensions.Registration
{
    /// <summary>
    /// Takes a name and registration key and hands them to the licence server. The window closes
    /// only on a valid registration; otherwise it says why and stays open.
    /// </summary>
    public partial class EnterRegistrationForm : System.Windows.Window
    {
        private VersionManagement versionManagement;

        public EnterRegistrationForm(VersionManagement versionManagement)
        {
            this.versionManagement = versionManagement;
            InitializeComponent();
        }

        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Validity validity = versionManagement.EnterRegistration(tbxName.Text.Trim(), tbxKey.Text.Trim());
            if (validity == Validity.Valid)
            {
                DialogResult = true;
                return;
            }
            txtResult.Text = validity == Validity.SoftwareExpired
                ? "This registration is not valid for the installed version."
                : "The registration is not valid. Please check the name and key.";
            txtResult.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
