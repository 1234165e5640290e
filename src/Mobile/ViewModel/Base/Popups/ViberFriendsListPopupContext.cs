/*
 * Drives the popup listing Viber contacts that can still be invited. Refresh builds one item per
 * note whose Has flag is false, sorts the items by name and publishes them. The full sorted list
 * is kept privately, so OnSearch can filter it by name without rebuilding. A successful invite
 * clears the search and marks the context dirty, so the next refresh rebuilds the items.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups.ViberFriendsListPopup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class ViberFriendsListPopupContext : PopupContextRefreshable
    {
        #region Public propeties
        public readonly Collection<ViberFriendsListItem> Friends = new Collection<ViberFriendsListItem>();
        public readonly StringProperty SearchString = new StringProperty();
        #endregion

        #region Private properties
        /// <summary>
        /// Keeps the full, unfiltered item list. Friends may show only a filtered subset of it.
        /// </summary>
        private readonly List<ViberFriendsListItem> _friends = new List<ViberFriendsListItem>();
        #endregion

        #region Init
        public ViberFriendsListPopupContext() { }
        #endregion

        #region Model
        protected override void Refresh(UserReadGuard user)
        {
            // Each item is recreated from the notes on every refresh, so the invite availability
            // reflects the current data.
            _friends.Clear();
            foreach (var note in AppModel.Social.Viber.Notes.Get().Where(note => !note.Has))
            {
                var listItem = new ViberFriendsListItem();
                listItem.Set(note, OnSuccessInvite, user);
                _friends.Add(listItem);
            }
            // The sort ignores case under the current culture, so "anna" and "Anna" sort together.
            _friends.Sort((left, right) => string.Compare(left.Name.Value, right.Name.Value, StringComparison.CurrentCultureIgnoreCase));
            Friends.Set(_friends);
        }
        #endregion

        #region UI Event handlers
        public void OnClose()
        {
            Close(false);
        }

        public void OnSearch()
        {
            // A null search text becomes empty, which every name contains, so the full list is
            // shown. The text and the names are both lowercased, which makes the match
            // case-insensitive.
            var search = (SearchString.Value ?? string.Empty).ToLower();
            Friends.Set(_friends.Where(friend => friend.Name.Value.ToLower().Contains(search)));
        }

        /// <summary>
        /// Clearing the search drops any filter, and marking the context dirty rebuilds the list
        /// with the invited friend's updated state.
        /// </summary>
        private void OnSuccessInvite()
        {
            SearchString.Set(null);
            MarkAsDirty();
        }
        #endregion
    }
}
