/*
 * Builds the menus in pairs of component lists, one pair for settings and one for playlist
 * options. The section-setup methods clear a section list and add one grouped radio button per
 * section action. Each per-section method checks its own section's radio button and unchecks the
 * rest, clears the details list, titles it and adds the section's actions. Every entry is the
 * shared object from PlayerActionManager.Instance, so the checked state and texts are the actions'
 * own and any view bound to them follows.
 */
using System;

namespace VisualizationExtensions
{
    /// <summary>
    /// Fills the settings and playlist-option menus with the registered actions: a section list
    /// of radio buttons, and a details list with the section's actions (check boxes for the
    /// toggles, buttons for the rest). Choosing a section (HandleAction) fills its details.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PlayerSettingsMenu
    {
        /// <summary>
        /// This order is the order of the settings radio buttons, and FillDetails walks this same
        /// array to uncheck every section but the chosen one.
        /// </summary>
        private static readonly PlayerActionType[] settingsSections =
        {
            PlayerActionType.SettingsLibrary, PlayerActionType.SettingsPreferences, PlayerActionType.SettingsDisplay,
            PlayerActionType.SettingsLayouts, PlayerActionType.SettingsTools
        };

        /// <summary>
        /// These are the playlist-option sections, in radio button order; the SetupPlaylistOptions
        /// methods below choose one of them.
        /// </summary>
        private static readonly PlayerActionType[] playlistOptionsSections =
        {
            PlayerActionType.PlaylistOptionsPlaylist, PlayerActionType.PlaylistOptionsMenuPlayMode, PlayerActionType.PlaylistOptionsMenuSound,
            PlayerActionType.PlaylistOptionsMenuNumbering, PlayerActionType.PlaylistOptionsMenuConfiguration
        };

        /// <summary>
        /// The section list is rebuilt from scratch, so calling this again gives the same list
        /// rather than duplicates.
        /// </summary>
        public void SetupSettings()
        {
            FillSections(PlayerInfo.Instance.SettingsMenu, settingsSections);
        }

        public void SetupSettingsLibrary()
        {
            FillSettingsDetails(PlayerActionType.SettingsLibrary,
                PlayerActionType.DatabaseScanDiscForNewTrackFiles, PlayerActionType.DatabaseCollectionEditor,
                PlayerActionType.DatabaseArtistDatabase, PlayerActionType.DatabaseCategoryDatabase,
                PlayerActionType.DatabaseAudioCD, PlayerActionType.DatabaseExtractCD);
        }

        /// <summary>
        /// This shows the SettingsPreferences section, so the checked radio button and the details
        /// title both come from that action.
        /// </summary>
        public void SetupSettingsConfiguration()
        {
            FillSettingsDetails(PlayerActionType.SettingsPreferences,
                PlayerActionType.PreferencesShowAdvanced, PlayerActionType.PreferencesWebRemote,
                PlayerActionType.PreferencesLastFm, PlayerActionType.PreferencesPromotions, PlayerActionType.PreferencesCoin,
                PlayerActionType.PreferencesPartyModeToggle, PlayerActionType.PreferencesPartyModeMultipleClickToggle,
                PlayerActionType.PreferencesHideCursorToggle);
        }

        public void SetupSettingsDisplay()
        {
            FillSettingsDetails(PlayerActionType.SettingsDisplay,
                PlayerActionType.WindowFullscreenToggle, PlayerActionType.WindowScaling,
                PlayerActionType.PreferencesShowSideDisplay1, PlayerActionType.PreferencesHideSideDisplay1,
                PlayerActionType.PreferencesShowSideDisplay2, PlayerActionType.PreferencesHideSideDisplay2,
                PlayerActionType.PreferencesShowMiniDisplay, PlayerActionType.PreferencesHideMiniDisplay);
        }

        public void SetupSettingsLayouts()
        {
            FillSettingsDetails(PlayerActionType.SettingsLayouts,
                PlayerActionType.PreferencesSelectMainDisplayLayout, PlayerActionType.PreferencesSelectSideDisplay1Layout,
                PlayerActionType.PreferencesSelectSideDisplay2Layout, PlayerActionType.PreferencesSelectMiniDisplayLayout);
        }

        public void SetupSettingsTools()
        {
            FillSettingsDetails(PlayerActionType.SettingsTools,
                PlayerActionType.DatabaseTools, PlayerActionType.PreferencesHelp,
                PlayerActionType.PreferencesLicenseInfo, PlayerActionType.PreferencesAbout);
        }

        public void SetupPlaylistOptions()
        {
            FillSections(PlayerInfo.Instance.PlaylistOptionsMenu, playlistOptionsSections);
        }

        public void SetupPlaylistOptionsPlaylists()
        {
            FillPlaylistOptionsDetails(PlayerActionType.PlaylistOptionsPlaylist,
                PlayerActionType.NowPlayingPlaylistClear, PlayerActionType.NowPlayingPlaylistSave,
                PlayerActionType.NowPlayingPlaylistSaveAs, PlayerActionType.NowPlayingPlaylistImportPlaylist,
                PlayerActionType.NowPlayingPlaylistExportPlaylist, PlayerActionType.NowPlayingPlaylistAddFiles,
                PlayerActionType.NowPlayingPlaylistAddDirectory, PlayerActionType.NowPlayingPlaylistAddToDatabase,
                PlayerActionType.NowPlayingPlaylistExportFiles);
        }

        public void SetupPlaylistOptionsPlayMode()
        {
            FillPlaylistOptionsDetails(PlayerActionType.PlaylistOptionsMenuPlayMode,
                PlayerActionType.PlaylistOptionsShuffleToggle, PlayerActionType.PlaylistOptionsRepeatToggle,
                PlayerActionType.PlaylistOptionsRepeatTrackToggle, PlayerActionType.PlaylistOptionsAutoPauseToggle);
        }

        /// <summary>
        /// Here PlaylistOptionsCrossfadeToggle becomes a check box, while
        /// PlaylistOptionsCrossfadeSettings and SoundAudioSettings become buttons.
        /// </summary>
        public void SetupPlaylistOptionsSound()
        {
            FillPlaylistOptionsDetails(PlayerActionType.PlaylistOptionsMenuSound,
                PlayerActionType.PlaylistOptionsCrossfadeToggle, PlayerActionType.PlaylistOptionsCrossfadeSettings,
                PlayerActionType.SoundAudioSettings);
        }

        public void SetupPlaylistOptionsNumbering()
        {
            FillPlaylistOptionsDetails(PlayerActionType.PlaylistOptionsMenuNumbering,
                PlayerActionType.PlaylistOptionsAlbumTrackNumbers, PlayerActionType.PlaylistOptionsTrackNumbersAsc,
                PlayerActionType.PlaylistOptionsTrackNumbersDesc, PlayerActionType.PlaylistOptionsShowAlbumHeadersToggle);
        }

        public void SetupPlaylistOptionsConfiguration()
        {
            FillPlaylistOptionsDetails(PlayerActionType.PlaylistOptionsMenuConfiguration,
                PlayerActionType.PlaylistOptionsSongRequestManager, PlayerActionType.PlaylistOptionsShowAdvanced);
        }

        private static PlayerAction GetAction(PlayerActionType actionType)
        {
            return PlayerActionManager.Instance.GetAction(actionType);
        }

        /// <summary>
        /// The list is cleared first so repeated setup does not add duplicates, and
        /// NotifyCollectionChanged is raised only after the list is filled and grouped.
        /// </summary>
        private static void FillSections(ComponentList list, PlayerActionType[] sections)
        {
            list.Clear();
            foreach (PlayerActionType section in sections)
                list.AddRadioButton(GetAction(section));
            list.OrganizeToOneGroup();
            list.NotifyCollectionChanged();
        }

        /// <summary>
        /// The section should be one of settingsSections; otherwise every section radio button ends
        /// up unchecked.
        /// </summary>
        private static void FillSettingsDetails(PlayerActionType section, params PlayerActionType[] actionTypes)
        {
            FillDetails(PlayerInfo.Instance.SettingsDetailsMenu, settingsSections, section, actionTypes);
        }

        private static void FillPlaylistOptionsDetails(PlayerActionType section, params PlayerActionType[] actionTypes)
        {
            FillDetails(PlayerInfo.Instance.PlaylistOptionsDetailsMenu, playlistOptionsSections, section, actionTypes);
        }

        /// <summary>
        /// The chosen section is the checked radio button; its text titles the details list.
        /// </summary>
        private static void FillDetails(ComponentList details, PlayerActionType[] sections, PlayerActionType section, PlayerActionType[] actionTypes)
        {
            // Every section is written, so with section in the array exactly one radio button is
            // checked afterwards.
            foreach (PlayerActionType sectionType in sections)
                GetAction(sectionType).Checked = sectionType == section;

            details.Clear();
            // The title is copied at fill time, so a later Text change on the section action does
            // not retitle an already filled list.
            details.ContentTitle = GetAction(section).Text;
            foreach (PlayerActionType actionType in actionTypes)
            {
                // The control is chosen by the enum member's name: PlaylistOptionsShuffleToggle
                // ends in Toggle and gets a check box, DatabaseTools gets a button. Renaming a
                // member therefore changes its control.
                if (actionType.ToString().EndsWith("Toggle", StringComparison.Ordinal))
                    details.AddCheckBox(GetAction(actionType));
                else
                    details.AddButton(GetAction(actionType));
            }
            details.OrganizeToOneGroup();
            details.NotifyCollectionChanged();
        }
    }
}
