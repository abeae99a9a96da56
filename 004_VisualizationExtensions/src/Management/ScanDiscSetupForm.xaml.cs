/*
 * A modal folder picker for the first library scan. The path is typed or chosen through Browse,
 * and OK accepts it only when it names an existing directory. Otherwise ScanPath stays null.
 */
using System;
using System.IO;
using System.Windows;

namespace VisualizationExtensions.Management
{
  /// <summary>
  /// Interaction logic for ScanDiscSetupForm
  /// </summary>
  public partial class ScanDiscSetupForm : Window
  {
    string scanPath;

    public string ScanPath => scanPath;

    public ScanDiscSetupForm()
    {
      InitializeComponent();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // An empty or missing path keeps the window open with a message so the user can correct it.
      if (!string.IsNullOrEmpty(tbxFilePath.Text) && Directory.Exists(tbxFilePath.Text)) {
        this.scanPath = tbxFilePath.Text;
        this.Close();
      } else
      {
        MessageBox.Show("The given path doesn't exist.");
      }
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void btnBrowse_Click(object sender, RoutedEventArgs e) {
      System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
      // Browsing starts in the user's Music folder, and creating new folders is not offered.
      dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
      dialog.ShowNewFolderButton = false;
      // Only a chosen folder lands in the text box.
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        tbxFilePath.Text = dialog.SelectedPath;
    }
  }
}
