/*
 * Declares the contract, identified for COM by a fixed Guid, for a component that starts with Init
 * and stops with Shutdown. It is configured through replacement strings, boolean flags and
 * per-device play-control permissions, and reports its state through read-only string properties.
 */
using System;
using System.Runtime.InteropServices;

namespace RemoteExtensions
{
	/// <summary>
	/// The explicit Guid keeps the interface identity stable for COM clients across rebuilds.
	/// </summary>
	[GuidAttribute("B7508CE6-F720-4234-82AB-AB2C24A0B8AA")]
	public interface IAPTunesInterface
	{
		void Init(IntPtr wHandle, string logFile, string code);
		void Shutdown();

		string ComposerReplacer { get; set; }
		string MusicVideoReplacer { get; set; }
		string MoviesReplacer { get; set; }
		string RentalsReplacer { get; set; }
		string AudioBooksReplacer { get; set; }
		string ITunesUReplacer { get; set; }
		string PodCastsReplacer { get; set; }

		Boolean OnlyAdditionsToRequestList { get; set;}
		Boolean HidePlaylists { get; set; }
		Boolean DisablePlaylistDelete { get; set; }

		/// <summary>
		/// Takes one of the three Permission values together with a device string.
		/// </summary>
		void SetPlayControlPermissions(Permission permission, string device);
		void HandleNotification(string receivedXmlString);

		void StartPairing(string serviceName);

		// read-only properties
		string CurrentCommand { get; }
		string PairingDeviceList { get; }
		string ConnectedDeviceList { get; }
		string Status { get; }
	}

	public enum Permission
	{
		Everyone,
		One,
		Nobody
	}
}
