/*
 * Drives the contacts form: a drop-down picks All, Friends or Enemies, a checkbox limits the list
 * to favorites, and a search string filters by sector name. Initialize sets the title and the
 * drop-down and restores the filter saved in the form state. OnEnabled and OnDisabled tie
 * drop-down selection to MarkAsDirty. Each Refresh rebuilds ContactsList from the favorite users
 * and, when the favorites checkbox is off, from other contacts that are not blacklisted, then
 * shows the favorite count against its limit. The checkbox and search actions only mark the form
 * dirty and leave the rebuild to the next Refresh.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts;

namespace Assets.Mobile.ViewModel.Base.Forms.MailFriends
{
    public class MailFriendsContext : FormContext<MailFriendsContext.State>
    {
        public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly StringProperty FavoriteUsersCount = new StringProperty();
        public readonly DropDownContext DropDownMenu = new DropDownContext();
        public readonly BoolProperty FavoritesFilterOn = new BoolProperty();
        public readonly BoolProperty AllianceHelpModeEnabled = new BoolProperty();

        public class State
        {
            public FriendsFilterType FilterType;
            public bool AllianceHelpModeEnabled;
        }

        public enum FriendsFilterType
        {
            All,
            Friends,
            Enemies,
        }

        /// <summary>
        /// Localization keys for the drop-down entries, in the same order as FriendsFilterType,
        /// because the selected index is used as the filter value.
        /// </summary>
        private static readonly string[] FilterListNames =
            {
                "forms-commandCenter-contactsFilterAll", 
                "forms-commandCenter-contactsFilterFriends",
                "forms-commandCenter-contactsFilterEnemies"
            };

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-commandCenter-contactsTitle");
            DropDownMenu.Set(FilterListNames, 0, true, true);
            if (CurrentState != null)
            {
                // Restores the saved filter by casting the enum to its index, for example Enemies
                // gives 2 and selects the third entry.
                DropDownMenu.SetIndex((int)CurrentState.FilterType);
            }
        }

        protected override void OnEnabled()
        {
            // Adding the handler here and removing it in OnDisabled keeps exactly one handler
            // while the form is enabled; without the removal, repeated enabling would stack
            // handlers and mark the form dirty several times per selection.
            DropDownMenu.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDownMenu.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // The favorites checkbox is reset to off on every subscription, so reopening the form
            // always starts with the full contact list.
            FavoritesFilterOn.Set(false);
            Subscriber.Enable(user.KnownUsers.OnContactsChanged);
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();
            FillContactsList(user);
            AllianceHelpModeEnabled.Set(CurrentState.AllianceHelpModeEnabled);

            // The count always uses the All filter, whatever the drop-down shows, and is displayed
            // as for example "3 / 50" when 3 favorites exist and the limit is 50.
            var allContacts = user.KnownUsers.GetFavouriteUsers(KnownUserWrapperReadOnly.ContactsFilter.All).Count();
            FavoriteUsersCount.Set(allContacts.ToString() + @" / " + user.KnownUsers.FavoriteUsersCurrentLimit);
        }

        private void FillContactsList(UserReadGuard user)
        {
            // The drop-down index is cast by number, so entry 0 maps to the contacts filter value
            // 0, entry 1 to value 1, and so on.
            var filterType = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;

            // When the favorites checkbox is on, this is null and only favorites are passed on;
            // otherwise it holds non-favorite contacts of the chosen filter that are not
            // blacklisted and match the search. Both queries are deferred, so they run when
            // ContactsList.Set enumerates them.
            var ignoredUserIds = FavoritesFilterOn ? null :
                from userId in user.KnownUsers.FilterContacts(filterType)
                where user.KnownUsers.GetFavoriteUser(userId) == null
                   && !user.Messages.BlackList.Contains(userId)
                   && CheckUserIsValid(userId, SearchText.Value)
                select userId;

            var obtainedUserIds = from favUser in user.KnownUsers.GetFavouriteUsers(filterType)
                                  where CheckUserIsValid(favUser.UserId, SearchText.Value)
                                  select favUser;
            
            ContactsList.Set(user, obtainedUserIds, ignoredUserIds);
        }

        private bool CheckUserIsValid(long userId, string filterString)
        {
            // An empty search matches every user, including those without a loaded note.
            if (string.IsNullOrEmpty(SearchText.Value))
            {
                return true;
            }
            
            var userNote = Core.Model.AppModel.UserNotes[userId];
            
            if (userNote == null)
            {
                // With a non-empty search, a user whose note is not loaded cannot be matched by
                // sector name and is left out.
                return false;
            }

            // The check is case-insensitive, and only the search text is trimmed: a search of "
            // Alpha " becomes "alpha" and matches the sector name "AlphaBeta".
            return userNote.SectorName.ToLower().Contains(filterString.ToLower().Trim());
        }

        public void OnCheckBoxClick()
        {
            FavoritesFilterOn.Set(!FavoritesFilterOn);
            MarkAsDirty();
        }

        public void SearchFriends()
        {
            MarkAsDirty();
        }
    }
}
