using System;
using System.Windows;
using System.Windows.Media;
using LookupExtensions;
using Microsoft.Win32;

namespace VisualizationExtensions
{
	/// <summary>
	/// Edits the promotion layout properties in place, like PresentationEditor does the
	/// presentations: OK saves them, Cancel or close reloads them from disk and hides the window.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class PromoLayoutEditor : Window
	{
		private bool readBusy = false;

		public PromoLayoutEditor()
		{
			InitializeComponent();
		}

		public void LoadAll()
		{
			readBusy = true;
			LayoutProperties layoutProperties = PlayerInfo.Instance.PromoInfo.PromoLayoutProperties;
			tbxLogoFileName.Text = layoutProperties.LogoFileName;
			tbxTextColor.Text = layoutProperties.TextColor;
			iudTextFontSize.Value = layoutProperties.TextFontSize;
			readBusy = false;
		}

		private void ApplyValues()
		{
			if (readBusy)
				return;
			LayoutProperties layoutProperties = PlayerInfo.Instance.PromoInfo.PromoLayoutProperties;
			layoutProperties.LogoFileName = string.IsNullOrEmpty(tbxLogoFileName.Text) ? null : tbxLogoFileName.Text;
			try
			{
				ColorConverter.ConvertFromString(tbxTextColor.Text);
				layoutProperties.TextColor = tbxTextColor.Text;
			}
			catch (FormatException)
			{
				// Not a colour: the box shows the stored one again.
				tbxTextColor.Text = layoutProperties.TextColor;
			}
			if (iudTextFontSize.Value.HasValue && iudTextFontSize.Value.Value > 0)
				layoutProperties.TextFontSize = iudTextFontSize.Value.Value;
		}

		private void FieldUpdated(object sender, RoutedEventArgs e)
		{
			ApplyValues();
		}

		private void SelectedValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			ApplyValues();
		}

		private void btnLogoBrowse_Click(object sender, RoutedEventArgs e)
		{
			string promotionsFolder = PlayerInfo.Instance.PromoInfo.PromotionsPath;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = promotionsFolder;
			openFileDialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*";
			openFileDialog.CheckFileExists = true;
			if (openFileDialog.ShowDialog() != true)
				return;
			// Like the media files, the logo must lie in the promotions folder itself; only its
			// name is stored.
			string filePath = CyroTra.MakeFullPath(System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(openFileDialog.FileName)));
			if (String.Compare(filePath, System.IO.Path.GetFullPath(promotionsFolder), StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				System.Windows.MessageBox.Show("It is only allowed to add an image file from the default Promotions folder.");
				return;
			}
			tbxLogoFileName.Text = System.IO.Path.GetFileName(openFileDialog.FileName);
			ApplyValues();
		}

		private void btnLogoClear_Click(object sender, RoutedEventArgs e)
		{
			tbxLogoFileName.Text = string.Empty;
			ApplyValues();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			ApplyValues();
			PlayerInfo.Instance.PromoInfo.SaveLayoutData();
			// Closing reloads what was saved, so a layout's bindings show it.
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Reloading drops the unsaved edits and replaces PromoLayoutProperties, which tells the
			// layout's bindings; the window is kept for the next opening.
			PlayerInfo.Instance.PromoInfo.LoadLayoutData();
			e.Cancel = true;
			Hide();
		}
	}
}
