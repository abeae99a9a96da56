using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
	/// <summary>
	/// Interaction logic for SplashScreen.xaml
	/// </summary>
	public partial class SplashScreen : Window
	{
		/// <summary>
		/// Only loads the XAML. The Viewbox scales the fixed 500x300 layout.
		/// </summary>
		public SplashScreen()
		{
			InitializeComponent();
		}
	}
}
