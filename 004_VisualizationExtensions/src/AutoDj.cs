/*
 * Static helpers for the Auto DJ artist selection, moving artists between the source list of
 * artists and the destination list. The destination is kept sorted by SortName in a single group
 * without duplicate entries. Adding an artist pins the source item with the same Name, and
 * removing it unpins that item. AddSimilarArtists asks last.fm for artists similar to the chosen
 * destination entries and adds those that also appear in the source list. Message boxes report
 * empty selections, exceeded limits and failed lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LookupExtensions;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class AutoDj
    {
        /// <summary>
        /// Each selected source item is inserted by name. After the loop the list is reorganized
        /// and notified once more, and the source selection is cleared.
        /// </summary>
        public static void AddSelected()
        {
            foreach (VisualListItem listItem in PlayerInfo.Instance.AutoDjSelectionsSource.Components)
            {
                if (listItem.Selected)
                {
                    // The artist is added by Name, which the pinning and the similar-artist
                    // lookup match on; it also becomes the new item's SortName.
                    string artist = listItem.Name;
                    AddItemToAutoDjList(artist);
                }
            }

            PlayerInfo.Instance.AutoDjSelectionsDestination.OrganizeToOneGroup();
            PlayerInfo.Instance.AutoDjSelectionsDestination.NotifyCollectionChanged();
            PlayerInfo.Instance.AutoDjSelectionsSource.ClearSelections();
        }

        public static void RemoveSelected()
        {
            var source = PlayerInfo.Instance.AutoDjSelectionsDestination.Components;
            // The selected items are copied into an array first, so that removals do not happen
            // while the Where query is still walking the same collection.
            var arrayOfListItems = source
                .Where(item => item.Selected)
                .ToArray();

            foreach (VisualComponent item in arrayOfListItems)
            {
                source.Remove(item);
                // Unpins the first source item whose Name matches exactly, including case.
                VisualComponent matchingItem = PlayerInfo.Instance.AutoDjSelectionsSource.Components.FirstOrDefault(sourceItem => sourceItem.Name == item.Name);
                if (matchingItem != null)
                    ((VisualListItem)matchingItem).IsPinned = false;
            }

            PlayerInfo.Instance.AutoDjSelectionsDestination.OrganizeToOneGroup();
            PlayerInfo.Instance.AutoDjSelectionsDestination.NotifyCollectionChanged();
            PlayerInfo.Instance.AutoDjSelectionsDestination.ClearSelections();
        }

        public static void DeselectSourceList()
        {
            PlayerInfo.Instance.AutoDjSelectionsSource.ClearSelections();
        }

        public static void DeselectDestinationList()
        {
            PlayerInfo.Instance.AutoDjSelectionsDestination.ClearSelections();
        }

        public static void SelectAllSourceList()
        {
            PlayerInfo.Instance.AutoDjSelectionsSource.SetAllSelected();
        }

        public static void SelectAllDestinationList()
        {
            PlayerInfo.Instance.AutoDjSelectionsDestination.SetAllSelected();
        }


        /// <summary>
        /// Linear insertion that keeps the destination ordered by culture-sensitive string.Compare
        /// against SortName. Example: with Abba, Queen in the list, adding Muse compares &gt;0 with
        /// Abba and &lt;0 with Queen, so it is inserted at index 1. Adding Zappa never compares
        /// &lt;=0, so add stays positive and Zappa is appended. Adding Queen hits 0 and inserts
        /// nothing. An empty list skips the loop and appends.
        /// </summary>
        public static void AddItemToAutoDjList(string itemTextToAdd)
        {
            // Single visual list group means no duplicates. Text search ...
            int add = 1; // Assumes > 0 = no match, 0 = match, < 0 = before insert pos
            var collection = PlayerInfo.Instance.AutoDjSelectionsDestination.Components;
            for (int i = 0; i < collection.Count(); i++) // Count() for ObservableCollection is fast ...
            {
                VisualListItem vitem = (VisualListItem)collection[i];
                add = string.Compare(itemTextToAdd, vitem.SortName);
                if (add == 0)
                {
                    break;
                }
                else if (add < 0)
                {
                    // Insert here:
                    var vliNew = PlayerInfo.Instance.AutoDjSelectionsDestination.InsertListItem(i, false, false);
                    vliNew.Name = itemTextToAdd;
                    vliNew.SortName = itemTextToAdd;

                    break;
                }
            }

            if (add > 0)
            {
                // Append at end of list:
                var vliNew = PlayerInfo.Instance.AutoDjSelectionsDestination.AddListItem(false, false);
                vliNew.Name = itemTextToAdd;
                vliNew.SortName = itemTextToAdd;
            }

            // Runs on every call, so callers that add several artists reorganize once per artist.
            // The source item with the same Name, if any, is pinned even when no entry was
            // inserted.
            PlayerInfo.Instance.AutoDjSelectionsDestination.OrganizeToOneGroup();
            PlayerInfo.Instance.AutoDjSelectionsDestination.NotifyCollectionChanged();
            VisualComponent vcItem = PlayerInfo.Instance.AutoDjSelectionsSource.Components.FirstOrDefault(sourceItem => sourceItem.Name == itemTextToAdd);
            if (vcItem != null)
                ((VisualListItem)vcItem).IsPinned = true;
        }

        /// <summary>
        /// Sets up the shared message box to show only the OK button, then opens it.
        /// </summary>
        private static void ShowMessage(string text)
        {
            PlayerInfo.Instance.MessageBoxTitle = "Auto DJ";
            PlayerInfo.Instance.MessageBoxText = text;
            PlayerActionManager.Instance.GetAction(PlayerActionType.MessageBoxButtonYes).Visible = false;
            PlayerActionManager.Instance.GetAction(PlayerActionType.MessageBoxButtonNo).Visible = false;
            PlayerActionManager.Instance.GetAction(PlayerActionType.MessageBoxButtonOk).Visible = true;
            PlayerActionManager.Instance.GetAction(PlayerActionType.MessageBoxButtonCancel).Visible = false;
            PlayerActionManager.Instance.ShowMessageBox();
        }

        public static void AddSimilarArtists()
        {
            Preferences prefs = PlayerInfo.Instance.Preferences;

            // With an empty destination there is nothing to base the lookup on, so only a message
            // is shown.
            if (PlayerInfo.Instance.AutoDjSelectionsDestination.Count == 0)
            {
                ShowMessage("No artists are selected to find similar artists for.");
                return;
            }

            List<VisualListItem> selectedItems;
            // When nothing in the destination is selected, every destination artist is used.
            if (PlayerInfo.Instance.AutoDjSelectionsDestination.SelectCount == 0)
                selectedItems = PlayerInfo.Instance.AutoDjSelectionsDestination.Components.Select(item => (VisualListItem)item).ToList();
            else
                selectedItems = PlayerInfo.Instance.AutoDjSelectionsDestination.Components.Where(item => item.Selected).Select(item => (VisualListItem)item).ToList();

            // Checked before any network call. For example, a limit of 10 with 12 artists chosen
            // shows the message and stops.
            if (selectedItems.Count > prefs.AutoDjMaxArtistsToFindSimilarArtists)
            {
                ShowMessage(string.Format("The number of artist to find similar artists for is {0}, this exceeds the limit of {1}.", selectedItems.Count, prefs.AutoDjMaxArtistsToFindSimilarArtists));
                return;
            }


            // Names are joined with ';', the same separator the result is split on below.
            string selectedArtists = string.Join(";", selectedItems.Select(item => item.Name));

            int numberOfArtistFound = 0;

            LastFmArtistLookup artistLookup = new LastFmArtistLookup();
            LastFmArtistLookupResult lookupResult = LastFmArtistLookupResult.Error;
            // EndBusyView sits after the try/catch, so the busy view ends whether or not the
            // lookup throws.
            ViewStateManager.Instance.StartBusyView();
            try
            {
                artistLookup.Init(prefs.ProxyIpAddress, prefs.ProxyPort, prefs.ProxyUser, prefs.ProxyPassword);
                lookupResult = artistLookup.LookupSimilarArtists(selectedArtists, prefs.AutoDjMaxSimilarArtistsToLookup);
            }
            catch (Exception exception)
            {
                ShowMessage("Error occured finding similar artists at last.fm");
                Log.Error(string.Format("AutoDj::AddSimilarArtists error occured. Exception: {0}", exception.StackTrace));
            }

            ViewStateManager.Instance.EndBusyView();

            string similarArtists = artistLookup.SimilarArtists;
            // A thrown lookup leaves lookupResult at Error, so this message follows the
            // error message.
            if (lookupResult != LastFmArtistLookupResult.Success || string.IsNullOrEmpty(similarArtists))
            {
                ShowMessage("No similar artists found at last.fm");
                return;
            }

            // Keys are lower-cased so that names from last.fm match regardless of case. Values
            // keep the original spelling for adding.
            // Names that differ only in case keep the first spelling.
            Dictionary<string, string> existingArtists = PlayerInfo.Instance.AutoDjSelectionsSource.Components.GroupBy(item => item.Name.ToLower()).ToDictionary(group => group.Key, group => group.First().Name);

            string[] similarArtistArray = similarArtists.Split(';');

            // Each match adds the source list's own spelling, so the name equals that item's Name
            // exactly and pins it. Artists already in the destination still count as found,
            // although AddItemToAutoDjList adds nothing for them.
            foreach (string similarArtist in similarArtistArray)
            {
                string lowListItem = similarArtist.ToLower();
                if (existingArtists.ContainsKey(lowListItem))
                {
                    numberOfArtistFound++;
                    AddItemToAutoDjList(existingArtists[lowListItem]);
                }
            }

            // The message quotes how many names last.fm returned, counted after splitting on ';'.
            if (numberOfArtistFound == 0)
            {
                ShowMessage(string.Format("{0} similar artists found at last.fm, but not any of those artists are found in the database.", similarArtistArray.Length));
                return;
            }
        }
    }
}
