/*
 * A modal window whose OK and Cancel buttons set DialogResult to true or false before closing, so
 * ShowDialog hands the user's choice back to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions.Management {
  /// <summary>
  /// Interaction logic for ConversionAnnounceDialog
  /// </summary>
  public partial class ConversionAnnounceDialog : Window {
    public ConversionAnnounceDialog() {
      InitializeComponent();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e) {
      this.DialogResult = true;
      this.Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e) {
      this.DialogResult = false;
      this.Close();
    }
  }
}
