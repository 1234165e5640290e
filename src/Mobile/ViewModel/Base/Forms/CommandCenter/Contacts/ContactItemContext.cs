/*
 * Binds one row of the contacts list to a user. The row is filled either from a plain user id or
 * from a favorite-user entry, and both paths end in BaseSet. BaseSet stores the id, binds the note
 * context and computes the friend and help-request flags from the read guard. Every action then
 * works from the stored id: the alliance attack-help popup, the note popup, the troop-sending
 * forms and the mail dialog. A Set overload must run before any action, because the actions read
 * `_userId` and `User` and do not check them.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts
{
    using Core.Model;
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Alliances.Help.Data;
    using Core.Model.Gameplay.Common;
    using Core.Model.Gameplay.Misc;
    using Core.Model.Gameplay.Troops;
    using Core.Model.Gameplay.Users.Notes;
    using Core.ViewModel;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Misc;
    using Mobile.ViewModel.Base.Controls;
    using Mobile.ViewModel.Base.Controls.DropDown;
    using Mobile.ViewModel.Base.Forms.MailDialog;
    using Mobile.ViewModel.Base.Forms.TroopsSending;
    using Mobile.ViewModel.Base.Helpers;
    using Mobile.ViewModel.Base.Helpers.TroopsHelpers;
    using Mobile.ViewModel.Base.Popups;
    using Mobile.ViewModel.Base.Popups.AllianceHelp;

    /// <summary>
    /// Implements both settable interfaces, so a list can fill items from user ids or from
    /// `FavoriteUser` entries.
    /// </summary>
    public class ContactItemContext : SimpleContext, ISettableContext2<long>, ISettableContext2<FavoriteUser>
    {
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly DropDownContext SlideMenu = new DropDownContext();
        public readonly StringProperty Comment = new StringProperty();
        public readonly BoolProperty CommentExistance = new BoolProperty();
        public readonly BoolProperty IsFavoriteUser = new BoolProperty();
        public readonly IntProperty FavUserTypeId = new IntProperty();
        public readonly BoolProperty IsFriend = new BoolProperty();
        public readonly BoolProperty CanCreateRerquest = new BoolProperty();

        /// <summary>
        /// Target of every action; it is written only in BaseSet and is 0 until a Set overload has
        /// run.
        /// </summary>
        private long _userId;

        /// <summary>
        /// Plain-contact path: it uses the icon of the `Info` favorite type, hides the comment and
        /// marks the row as not a favorite.
        /// </summary>
        public void Set(UserReadGuard user, long userId)
        {
            FavUserTypeId.Set(AvatarHelper.GetFavoriteUserIconTypeId(FavoriteUserTypeId.Info));
            CommentExistance.Set(false);
            BaseSet(user, userId, false);
        }

        /// <summary>
        /// If the entry's type has no icon (-1), it returns before touching any property, so a
        /// reused item keeps its previous contents.
        /// </summary>
        public void Set(UserReadGuard user, FavoriteUser favoriteUser)
        {
            var iconTypeId = AvatarHelper.GetFavoriteUserIconTypeId(favoriteUser.TypeId);
            if (iconTypeId == -1)
                return;

            FavUserTypeId.Set(iconTypeId);
            // Only an exactly empty string hides the comment; a null comment counts as existing
            // here.
            CommentExistance.Set(favoriteUser.Comment != string.Empty);
            Comment.Set(favoriteUser.Comment);
            BaseSet(user, favoriteUser.UserId, true);
        }

        private void BaseSet(UserReadGuard user, long userId, bool isFavoriteUser)
        {
            IsFavoriteUser.Set(isFavoriteUser);
            _userId = userId;
            // `User` is bound to the same id, and OpenNotePopup later reads it back as
            // `User.UserId`.
            User.Set(userId);

            IsFriend.Set(user.KnownUsers.IsFriend(userId));
            // Checks whether the alliance may still open a new attack-sector help request against
            // this particular user.
            CanCreateRerquest.Set(user.Alliance.Help.CanCreateNewRequest(AllianceHelpRequestTypeId.AttackSector, _userId));
        }

        public void CreateAttackRequest()
        {
            // The popup targets this contact's id, and confirming it returns to the form that was
            // open before.
            AppViewModel.Popups.Open(
                PopupType.AttackAllianceHelpPopup,
                new AllianceHelpPopupBaseContext.State(AllianceHelpRequestTypeId.AttackSector, _userId) { OnOk = AppViewModel.Forms.OpenPrevious});
        }

        public void OpenNotePopup()
        {
            // The read guard is disposed before any popup opens, because the using block ends
            // first, on both the refusal and the success path.
            using (var user = AppModel.ReadUser())
            {
                if (!user.KnownUsers.CanAddFavoriteUser(User.UserId))
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("popup-knownUsers-limitExceeded"),
                        DialogResult.Ok);
                    return;
                }
            }
            // The popup receives this row's own `UserNoteContext` instance, not a copy made here.
            AppViewModel.Popups.Open(
                PopupType.ContactsNotePopup,
                new ContactsNoteContext.State{UserNote = User});
        } 

        public void OpenTroopsSending(TroopsOrderId orderId)
        {
            // It stops silently when the player is not on the map, and the guard is released
            // before the note lookup and the form opening.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!TroopsSendingHelper.IfUserOnMap(user))
                    return;
            }
            var userNote = AppModel.UserNotes[_userId];
            // The form opens only through the callback, after the newbie check and any warning
            // have run their course.
            TroopsSendingHelper.CheckAndWarnNewbie(
                userNote,
                orderId,
                () => AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetState(orderId)));
        }

        /// <summary>
        /// Builds the troop-sending state with the current player as owner and this contact as
        /// target. All of the player's troops of every kind are listed, and nothing is preselected.
        /// </summary>
        private TroopsSendingContext.State GetState(TroopsOrderId orderId)
        {
            return new TroopsSendingContext.State
                       {
                           FilterSettings = new TroopsFilterHelper.FilterSettings()
                                                {
                                                    OwnerId = AppModel.UserId,
                                                    TargetId = _userId,
                                                },
                           Filter = new TroopsFilterHelper.Filter
                                        {
                                            CategoryFilter = TroopsFilterCategories.ThisUserAll,
                                            KindIdfilter = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
                                        },
                           OrderId = orderId,
                           SelectedSectorTroopsPayload = null,
                           SelectedBunkerTroops = null,
                       };
        }

        public void OnReinforcement()
        {
            OpenTroopsSending(TroopsOrderId.Reinforcement);
        }

        /// <summary>
        /// Robbery skips the on-map check used by OpenTroopsSending and leaves that checking to
        /// CheckAndOpenRobbery.
        /// </summary>
        public void OnRobbery()
        {
            var userNote = AppModel.UserNotes[_userId];
            TroopsSendingHelper.CheckAndOpenRobbery(userNote, GetState(TroopsOrderId.Robbery));
        }

        public void OnIntelligence()
        {
            OpenTroopsSending(TroopsOrderId.Intelligence);
        }

        public void OpenDialogWithIndex()
        {
            var userNote = AppModel.UserNotes[_userId];
            // Mail is refused when there is no note, and for every inactive map state. This relies
            // on the enum order.
            if (userNote == null || userNote.MapStateId >= Core.Model.Gameplay.Map.MapStateId.InactiveLocked)
                return;

            AppViewModel.Forms.Open(
                FormType.MailDialogForm,
                new MailDialogContext.State { UserId = _userId });
        }
    }
}
