/*
 * Drives the contacts list of the command center from a filter drop-down (all, friends, enemies)
 * and a favorites-only checkbox. Initialize fills the drop-down, and OnEnabled and OnDisabled
 * attach and detach MarkAsDirty on selection. Subscribe resets the checkbox and listens for
 * changes to contacts and favorites, while Refresh rebuilds the list. A selection change or a
 * checkbox toggle only marks the context dirty, and the rebuild happens in Refresh.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts
{
    using System.Linq;
    using Core.Dependencies.Utility;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Misc;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Misc;
    using Mobile.ViewModel.Base.Controls.DropDown;

    public class ContactsContext : RefreshableContext
    {
        public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly DropDownContext DropDownMenu = new DropDownContext();
        public readonly BoolProperty FavoritesFilterOn = new BoolProperty();
        
        /// <summary>
        /// These are localization keys, and their position becomes the drop-down index that Refresh
        /// casts straight to `ContactsFilter`.
        /// </summary>
        private static readonly string[] FilterListNames =
            {
                "forms-commandCenter-contactsFilterAll",
                "forms-commandCenter-contactsFilterFriends",
                "forms-commandCenter-contactsFilterEnemies"
            };

        protected override void Initialize(UserReadGuard user)
        {
            // Starts on index 0, the first key ("all").
            DropDownMenu.Set((SmartIEnumerable<string>)FilterListNames, 0);
        }

        protected override void OnEnabled()
        {
            // Attached only while enabled, so selections made while disabled do not trigger a
            // rebuild.
            DropDownMenu.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDownMenu.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // The favorites-only checkbox is switched off again each time subscriptions are set
            // up.
            FavoritesFilterOn.Set(false);
            Subscriber.Enable(user.KnownUsers.OnContactsChanged);
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The cast maps drop-down position to enum value directly, e.g. the second key gives
            // the enum value 1.
            var filter = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;

            // With favorites-only on, no plain contacts are passed. Otherwise favorites are
            // removed from the plain contacts so that no user appears twice.
            var contacts = FavoritesFilterOn.Value
                               ? null
                               : user.KnownUsers.FilterContacts(filter)
                               .Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null);
            
            var favoriteUsers = user.KnownUsers.GetFavouriteUsers(filter);

            // Plain ids and favorite entries go in separately, matching the two settable
            // interfaces of ContactItemContext.
            ContactsList.Set(user, contacts, favoriteUsers);

            IsEmpty.Set(ContactsList.Count == 0);
        }

        public void OnCheckBoxClick()
        {
            // Toggling only marks the context dirty; the list changes on the next Refresh.
            FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
            MarkAsDirty();
        }
    }
}
