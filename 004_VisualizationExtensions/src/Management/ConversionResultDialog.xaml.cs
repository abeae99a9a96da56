/*
 * A modal window that reports how many errors a database conversion produced. The constructor
 * picks one of two messages, and OK simply closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions.Management
{
  /// <summary>
  /// Interaction logic for ConversionResultDialog
  /// </summary>
  public partial class ConversionResultDialog : Window
  {
    public ConversionResultDialog(int errorCount)
    {
      InitializeComponent();
      // The cutoff is strict: 15 errors still get the message pointing to the log, while 16 or
      // more get the message suggesting contact with support.
      if (errorCount > 15)
      {
        resultText.Text = string.Format("Database copying and conversion is finished but there were {0} errors.\nProbably something basically went wrong. You can contact support@vendor.example for advise.",
            errorCount);
      } else
      {
        resultText.Text = string.Format("Database copying and conversion is finished but there were {0} errors.\nPlease check the artists or albums listed in the log which will be shown on close of this message.",
            errorCount);
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
