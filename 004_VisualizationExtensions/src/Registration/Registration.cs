/*
 * Declares a COM-visible contract for license checks, license display and new-version checks, with
 * enums for the license kind and the trial state.
 */
using System;
using System.Runtime.InteropServices;

namespace VisualizationExtensions.Registration
{
	[Guid("F93B706D-6256-4E3D-8D3C-7ED2FA9F5762")]
	[ComVisible(true)]
	public interface IVersionManagement
	{
		ApLicenseType ApLicenseType{get;}
		Boolean CheckLicense(DateTime softwareDate, string licenseDirectory);
		void ShowLicense();                       //Shows license information
		/// <summary>
		/// The running version comes in as separate parts, with the release part as a char; the two
		/// flags are independent booleans.
		/// </summary>
		bool CheckNewVersion(int currMajorVersion, int currMinorVersion, char currReleaseVersion, int currBetaVersion, bool notifyWhenUpToDate, bool checkForBeta);
	}

	public enum ExpirationTrialState
	{ 
		NotStarted = 0,
		Active = 1,
		Expired = 2
	}

	/// <summary>
	/// Explicit values matter here because COM clients see this enum as plain integers.
	/// </summary>
	[ComVisible(true)]
	public enum ApLicenseType
	{
		None = 0,
		Trial = 1,
		Personal = 2,
		PersonalPlus = 3,
		Commercial = 4
	}
}
