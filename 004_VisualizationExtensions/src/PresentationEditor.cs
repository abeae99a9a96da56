/*
 * Edits the text and media presentations held by PlayerInfo.Instance.PromoInfo. LoadAll binds both
 * element lists and copies interval and show time into the up-down fields, and every later control
 * change writes straight back into those shared Presentation objects. Element lists are edited in
 * place through add, delete and move buttons, and the detail controls mirror the selected element.
 * OK persists through SavePresentationData and hides the window. Cancel or closing reloads stored
 * data with LoadPresentationData, which discards the in-place edits, and hides instead of closing
 * so the same instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Forms.Integration;
using Xceed.Wpf.Toolkit;
using LookupExtensions;
namespace VisualizationExtensions
{
	/// <summary>
	/// Interaction logic for PresentationEditor.xaml
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class PresentationEditor : Window
	{
		/// <summary>
		/// Created only by EnableLayoutEditor and null otherwise, while the button that uses it
		/// stays hidden.
		/// </summary>
		PromoLayoutEditor promoLayoutEditor;
		/// <summary>
		/// True while ReadPresentations fills the up-down controls, so the change events they raise
		/// do not write half-loaded values back.
		/// </summary>
		private bool readBusy = false;
		public PresentationEditor()
		{
			// Lets keyboard input reach this WPF window when it is shown modeless from a Windows
			// Forms host.
			ElementHost.EnableModelessKeyboardInterop(this);
			InitializeComponent();
			// Hidden until EnableLayoutEditor creates the editor this button opens, so a click can
			// never reach a null editor.
			btnLayoutEditor.Visibility = Visibility.Hidden;
		}

		public void EnableLayoutEditor()
		{
			promoLayoutEditor = new PromoLayoutEditor();
			btnLayoutEditor.Visibility = Visibility.Visible;
		}

		public void LoadAll()
		{
			// Reads first so the list boxes hold the current element lists before the detail
			// controls are refreshed from their selection.
			ReadPresentations();
			UpdateMediaPresentationDetails();
			UpdateTextPresentationDetails();
		}

		private void ReadPresentations()
		{
			// Setting the up-down values raises change events that end in ApplyPresentations.
			// Without this flag, the media fields would still show old values while the text ones
			// load, and those old values would be written into the media presentation before being
			// read.
			readBusy = true;
			Presentation presentation = PlayerInfo.Instance.PromoInfo.TextPresentation;
			lbxTextPresentation.ItemsSource = presentation.ElementList;
			// Values are truncated to whole seconds, e.g. an interval of 12.7 s shows as 12.
			iudTextPresentationInterval.Value = (int)presentation.Interval.TotalSeconds;
			iudTextPresentationShowTime.Value = (int)presentation.ShowTime.TotalSeconds;
			presentation = PlayerInfo.Instance.PromoInfo.MediaPresentation;
			lbxMediaPresentation.ItemsSource = presentation.ElementList;
			iudMediaPresentationInterval.Value = (int)presentation.Interval.TotalSeconds;
			iudMediaPresentationShowTime.Value = (int)presentation.ShowTime.TotalSeconds;
			readBusy = false;
		}

		private void ApplyPresentations()
		{
			// Skips the write-back while ReadPresentations is filling the controls.
			if (readBusy)
				return;
			Presentation presentation = PlayerInfo.Instance.PromoInfo.TextPresentation;
			// Upper and lower controls are written together, so one changed field re-applies all
			// four values. A cleared field keeps its stored value.
			presentation.Interval = TimeSpan.FromSeconds(iudTextPresentationInterval.Value ?? presentation.Interval.TotalSeconds);
			presentation.ShowTime = TimeSpan.FromSeconds(iudTextPresentationShowTime.Value ?? presentation.ShowTime.TotalSeconds);
			presentation = PlayerInfo.Instance.PromoInfo.MediaPresentation;
			presentation.Interval = TimeSpan.FromSeconds(iudMediaPresentationInterval.Value ?? presentation.Interval.TotalSeconds);
			presentation.ShowTime = TimeSpan.FromSeconds(iudMediaPresentationShowTime.Value ?? presentation.ShowTime.TotalSeconds);
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Edits were already written into the shared presentations, so saving needs no apply
			// step first. The window is hidden rather than closed so it can be reused.
			PlayerInfo.Instance.PromoInfo.SavePresentationData();
			Hide();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Goes through Window_Closing, which discards unsaved edits and keeps the window
			// alive.
			Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Reloading the stored data undoes every edit made in place since the last save.
			PlayerInfo.Instance.PromoInfo.LoadPresentationData();
			// Cancelling the close keeps this instance alive so it can be shown again later.
			e.Cancel = true;
			Hide();
		}

		private void CheckNumericInput(object sender, TextCompositionEventArgs e)
		{
			// Matches any run of characters other than digits, '.' and '-'. Marking the event
			// handled blocks that input, so "5" passes and "a" is rejected.
			Regex regex = new Regex("[^0-9.-]+");
			e.Handled = regex.IsMatch(e.Text);
		}

		private void FieldUpdated(object sender, RoutedEventArgs e)
		{
			// All four change handlers below funnel into ApplyValues, which only applies the
			// presentation timings.
			ApplyValues();
		}

		private void SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ApplyValues();
		}

		private void SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
		{
			ApplyValues();
		}
		private void SelectedValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			ApplyValues();
		}

		private void ApplyValues()
		{
			ApplyPresentations();
		}

		private void btnMediaDelete_Click(object sender, RoutedEventArgs e)
		{
			PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
			// Without a selection the button does nothing; removing from ElementList updates the
			// bound list box.
			if (lbxMediaPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxMediaPresentation.SelectedItem;
				promoInfo.MediaPresentation.ElementList.Remove(presentationElement);
			}
		}

		private void btnMediaAdd_Click(object sender, RoutedEventArgs e)
		{
			PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = promoInfo.PromotionsPath;
			openFileDialog.Multiselect = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.CheckFileExists = true;
			var dialogResult = openFileDialog.ShowDialog();
			var promotionsFolder = promoInfo.PromotionsPath;
			var oldCount = lbxMediaPresentation.Items.Count;
			bool somethingAdded = false;
			// Each chosen file is checked on its own: each rejected one shows its own message,
			// while accepted ones are still added.
			if (dialogResult == true)
			{
				foreach (var fileName in openFileDialog.FileNames)
				{
					var fileWithoutPath = System.IO.Path.GetFileName(fileName);
					// The file's folder, normalised through GetFullPath and CyroTra.MakeFullPath,
					// must equal the promotions folder ignoring case; only the bare file name is
					// stored in the element.
					var filePath = CyroTra.MakeFullPath(System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(fileName)));
					if (String.Compare(filePath, System.IO.Path.GetFullPath(promotionsFolder), StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						PresentationElement presentationElement = new PresentationElement();
						presentationElement.MediaFileName = fileWithoutPath;
						promoInfo.MediaPresentation.ElementList.Add(presentationElement);
						somethingAdded = true;
					}
					else
					{
						System.Windows.MessageBox.Show("It is only allowed to add media files from the default Promotions folder.");
					}
				}
			}
			if (somethingAdded)
			{
				// New elements are appended, so oldCount is the index of the first one added, e.g.
				// 3 existing items plus 2 added selects index 3.
				lbxMediaPresentation.SelectedIndex = oldCount;
				// Focus moves to the full-length checkbox so the new item's option can be set at
				// once.
				Keyboard.Focus(chkMediaItemPlayFullLength);
			}
		}

		private void btnMediaUp_Click(object sender, RoutedEventArgs e)
		{
			int idx = lbxMediaPresentation.SelectedIndex;
			// Index 0 cannot move up and -1 means no selection, so both are skipped.
			if (idx > 0)
			{
				// The cast holds because ReadPresentations binds ItemsSource to the ElementList
				// itself.
				var items = (ObservableCollection<PresentationElement>)lbxMediaPresentation.ItemsSource;
				items.Move(idx, idx - 1);
			}
		}

		private void btnMediaDown_Click(object sender, RoutedEventArgs e)
		{
			int idx = lbxMediaPresentation.SelectedIndex;
			// Needs a selection that is not the last item, e.g. with 5 items, index 4 stays where
			// it is.
			if ((idx != -1) && (idx < lbxMediaPresentation.Items.Count - 1))
			{
				var items = (ObservableCollection<PresentationElement>)lbxMediaPresentation.ItemsSource;
				items.Move(idx, idx + 1);
			}
		}

		private void chkMediaItemPlayFullLength_CheckedChanged(object sender, RoutedEventArgs e)
		{
			if (lbxMediaPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxMediaPresentation.SelectedItem;
				// Writes straight into the selected element, which Cancel later undoes through
				// LoadPresentationData.
				presentationElement.ShowFullLength = (bool)chkMediaItemPlayFullLength.IsChecked;
			}
		}

		private void lbxMediaPresentation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateMediaPresentationDetails();
		}

		private void UpdateMediaPresentationDetails()
		{
			// With no selection the checkbox is cleared and disabled so it cannot edit anything.
			if (lbxMediaPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxMediaPresentation.SelectedItem;
				chkMediaItemPlayFullLength.IsChecked = presentationElement.ShowFullLength;
				chkMediaItemPlayFullLength.IsEnabled = true;
			}
			else
			{
				chkMediaItemPlayFullLength.IsChecked = false;
				chkMediaItemPlayFullLength.IsEnabled = false;
			}
		}

		private void btnTextDelete_Click(object sender, RoutedEventArgs e)
		{
			PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
			if (lbxTextPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxTextPresentation.SelectedItem;
				promoInfo.TextPresentation.ElementList.Remove(presentationElement);
			}
		}

		private void btnTextAdd_Click(object sender, RoutedEventArgs e)
		{
			PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
			PresentationElement presentationElement = new PresentationElement();
			// Placeholder text for the new element, selected below so that typing replaces it.
			presentationElement.Text = "New Text";
			int oldCount = lbxTextPresentation.Items.Count;
			promoInfo.TextPresentation.ElementList.Add(presentationElement);
			// Selecting the appended element at index oldCount makes it the target of the text
			// edits that follow.
			lbxTextPresentation.SelectedIndex = oldCount;
			tbxTextItemText.SelectAll();
			Keyboard.Focus(tbxTextItemText);
		}

		private void btnTextUp_Click(object sender, RoutedEventArgs e)
		{
			int idx = lbxTextPresentation.SelectedIndex;
			if (idx > 0)
			{
				var items = (ObservableCollection<PresentationElement>)lbxTextPresentation.ItemsSource;
				items.Move(idx, idx - 1);
			}
		}

		private void btnTextDown_Click(object sender, RoutedEventArgs e)
		{
			int idx = lbxTextPresentation.SelectedIndex;
			// Same bounds as the media list: a missing selection and the last item are skipped.
			if ((idx != -1) && (idx < lbxTextPresentation.Items.Count - 1))
			{
				var items = (ObservableCollection<PresentationElement>)lbxTextPresentation.ItemsSource;
				items.Move(idx, idx + 1);
			}
		}

		private void tbxTextItemText_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Each change goes straight into the selected element's Text; with no selection the
			// typed text is ignored.
			if (lbxTextPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxTextPresentation.SelectedItem;
				presentationElement.Text = tbxTextItemText.Text;
			}
		}

		private void lbxTextPresentation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateTextPresentationDetails();
		}

		private void UpdateTextPresentationDetails()
		{
			if (lbxTextPresentation.SelectedItem != null)
			{
				PresentationElement presentationElement = (PresentationElement)lbxTextPresentation.SelectedItem;
				tbxTextItemText.Text = presentationElement.Text;
				tbxTextItemText.IsEnabled = true;
			}
			else
			{
				tbxTextItemText.Text = string.Empty;
				tbxTextItemText.IsEnabled = false;
			}
		}

		private string browseFileName()
		{
			// Stays empty if the dialog is cancelled or the file lies outside the promotions
			// folder, so callers must treat an empty result as no choice.
			string result = string.Empty;
			PromoInfo promoInfo = PlayerInfo.Instance.PromoInfo;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = promoInfo.PromotionsPath;
			openFileDialog.Multiselect = false;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.CheckFileExists = true;
			var dialogResult = openFileDialog.ShowDialog();
			var promotionsFolder = promoInfo.PromotionsPath;
			var oldCount = lbxMediaPresentation.Items.Count;
			if (dialogResult == true)
			{
				var fileName = openFileDialog.FileName;
				var fileWithoutPath = System.IO.Path.GetFileName(fileName);
				var filePath = CyroTra.MakeFullPath(System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(fileName)));
				// Same folder rule as btnMediaAdd_Click, returning only the bare file name.
				if (String.Compare(filePath, System.IO.Path.GetFullPath(promotionsFolder), StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					result = fileWithoutPath;
				}
				else
				{
					System.Windows.MessageBox.Show("It is only allowed to add an image file from the default Promotions folder.");
				}
			}
			return result;
		}

		public System.Windows.Forms.Screen GetScreen()
		{
			// Windows Forms picks the monitor that holds the largest part of the window, found
			// from its native handle.
			return System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The working area leaves out the taskbar.
			var workingArea = GetScreen().WorkingArea;
			var rightPos = this.Left + this.Width;
			// Only a window running past the right edge is moved: it snaps to the area's left edge
			// and is narrowed if still too wide. For example, Left 1500 and Width 800 on a
			// 1920-wide area give a right edge of 2300, so Left becomes the area's left.
			if (rightPos > workingArea.Right)
			{
				this.Left = workingArea.Left;
				if (this.Width > workingArea.Width)
					this.Width = workingArea.Width;
			}
		}
		private void btnLayoutEditor_Click(object sender, RoutedEventArgs e)
		{
			// Reloads and shows the layout editor only when it is not already visible, so open
			// edits there are not overwritten; Activate then brings it to the front either way.
			if (promoLayoutEditor.Visibility != Visibility.Visible)
			{
				promoLayoutEditor.LoadAll();
				promoLayoutEditor.Show();
			}
			promoLayoutEditor.Activate();
		}
	}

}
