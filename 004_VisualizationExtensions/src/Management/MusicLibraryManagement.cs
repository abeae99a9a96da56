/*
 * A COM-visible entry point that opens the library-management dialogs for unmanaged callers and
 * returns their results. Conversion errors collect in a static list shared by all instances until
 * ShowConversionResultDialog writes them to a log file named with the current date. That method
 * then shows the error count, empties the list and opens the file. The web-remote dialog's
 * auto-show choice is also kept in a static field, read through AutoShowWebRemoteDialogDisabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using LookupExtensions;

namespace VisualizationExtensions.Management {
  [ComVisible(true)]
  [Guid("F84DE461-3E7C-4107-B5FD-59D860E67059")]
  [ClassInterface(ClassInterfaceType.None)]

  public class MusicLibraryManagement : IMusicLibraryManagement {

    /// <summary>
    /// This list is static, so errors logged through any instance add up until the result of the
    /// conversion is shown.
    /// </summary>
    static private List<string> _conversionLog = new List<string>();
    static private bool _autoShowWebRemoteDialogDisabled = false;

    public MusicLibraryManagement() { }

    public bool ShowConversionAnnounceDialog() {
      ConversionAnnounceDialog dialog = new ConversionAnnounceDialog();
      // A dialog closed without DialogResult being set yields null, which counts as declined.
      return dialog.ShowDialog() ?? false;
    }

    public string GetFirstTimeScanLocation() {
      ScanDiscSetupForm dialog = new ScanDiscSetupForm();
      dialog.ShowDialog();
      // Stays null when the form is cancelled or closed without a valid folder.
      return dialog.ScanPath;
    }

    public void LogConversionError(string message) {
      _conversionLog.Add(message);
    }

    public bool ShowConversionResultDialog() {

      // With no logged errors nothing is written or shown, and the method returns true either way.
      if (_conversionLog.Any()) {
        string filePath = Path.Combine(Log.logDirectory, string.Format("Conversion {0:yyyy-MM-dd}.log", DateTime.Now));
        File.WriteAllLines(filePath, _conversionLog);
        ConversionResultDialog dialog = new ConversionResultDialog(_conversionLog.Count);
        // The count has already been taken, so clearing here means a second call with no new
        // errors does nothing.
        _conversionLog.Clear();
        dialog.ShowDialog();
        Process.Start(filePath);
      }
      return true;
    }
    public void ShowWebRemoteDialog(bool showCheckBox) {
      // No interface up gives null, which the dialog shows as "no IP Address".
      WebRemoteDialog dialog = new WebRemoteDialog(CyroTra.GetHostIpAddresses() ?? Enumerable.Empty<string>(), showCheckBox);
      dialog.ShowDialog();
      _autoShowWebRemoteDialogDisabled = dialog.AutoShowDisabled;
    }

    public bool AutoShowWebRemoteDialogDisabled => _autoShowWebRemoteDialogDisabled;
  }
}
