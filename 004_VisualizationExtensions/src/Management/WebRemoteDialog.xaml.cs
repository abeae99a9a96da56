/*
 * Shows how a phone can reach the player's web remote. From the addresses passed in, it builds an
 * http URL with the configured port and shows it as text and as a QR code. The layout depends on
 * how many addresses there are, and picking another address in the drop-down rebuilds the URL.
 * After the dialog closes, AutoShowDisabled tells the caller whether to skip showing it
 * automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VisualizationExtensions.Management {
  /// <summary>
  /// Interaction logic for WebRemoteDialog
  /// </summary>
  public partial class WebRemoteDialog : Window {
    public WebRemoteDialog(IEnumerable<string> addresses, bool showCheckbox) {
      InitializeComponent();
      Title = PlayerInfo.Instance.Preferences.WebIdentificationTitle;

      autoShowCheckBox.Visibility = showCheckbox ? Visibility.Visible : Visibility.Collapsed;

      // There are three cases. No address hides the drop-down and LAN text and leaves only a note.
      // One address shows its URL without the drop-down. Two or more fill the drop-down and
      // preselect the first.
      if (!addresses.Any()) {
        noteText.Text = "Unfortunately no IP Address is found at which a remote web application can connect. Are you connected to a LAN, either Wifi or Cable?";
        addressComboBox.Visibility = Visibility.Collapsed;
        lanText.Visibility = Visibility.Collapsed;
      } else if (addresses.Count() == 1) {
        noteText.Text = $"You can connect your phone by using the QR-code or manually enter the given URL in your browser. If you cannot connect, a firewall might be in between. Make sure that the firewall makes it possible to connect to IP address {addresses.First()} and port {PlayerInfo.Instance.WebRemotePort}.";
        ShowUrl(addresses.First());
        addressComboBox.Visibility = Visibility.Collapsed;
      } else {
        noteText.Text = $"You can connect your phone by using the QR-code or manually enter the given URL in your browser. If you cannot connect, a firewall might be in between or you have to choose an alternative IP Address. You can change an alternative IP Address from the drop-down box here below. Make sure that a possible firewall makes it possible to connect to the given IP address and port {PlayerInfo.Instance.WebRemotePort}.";
        addressComboBox.ItemsSource = addresses;
        addressComboBox.SelectedItem = addresses.First();
        ShowUrl(addresses.First());
      }
    }

    /// <summary>
    /// True when the box is checked, and also when it was hidden, so a dialog opened with
    /// showCheckbox false always counts as opted out.
    /// </summary>
    public bool AutoShowDisabled => (autoShowCheckBox.IsChecked ?? false) || autoShowCheckBox.Visibility != Visibility.Visible;

    private void ShowUrl(string address) {
      var uri = $"http://{address}:{PlayerInfo.Instance.WebRemotePort}";
      QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
      QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(uri, QRCoder.QRCodeGenerator.ECCLevel.Q);
      QRCoder.XamlQRCode qrCode = new QRCoder.XamlQRCode(qrCodeData);
      // Level Q error correction lets the code still scan when partly obscured, and GetGraphic(20)
      // sets the pixel size of each QR module.
      qrCodeImage.Source = qrCode.GetGraphic(20);
      appUrl.Text = uri;
    }
    private void BtnOk_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }

    private void AddressComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      // Each new selection replaces both the QR image and the URL text.
      ShowUrl((string)addressComboBox.SelectedItem);
    }
  }
}
