/*
 * Declares a COM-visible contract for library conversion dialogs, logging of conversion errors,
 * the web remote dialog and the first-time scan location.
 */
using System;
using System.Runtime.InteropServices;

namespace VisualizationExtensions.Management
{
	[Guid("84E73CFB-5430-4BEC-AC58-4C73A00A6CA9")]
	[ComVisible(true)]
	public interface IMusicLibraryManagement
	{
		bool ShowConversionAnnounceDialog();
		void LogConversionError(String message);
		bool ShowConversionResultDialog();
		void ShowWebRemoteDialog(bool showCheckBox);
		bool AutoShowWebRemoteDialogDisabled{ get; }
		String GetFirstTimeScanLocation();
	}
}
