/*
 * Turns one player's sector note into the bindable state of a global-map sector marker: owner
 * type, teleport state, skin, alliance membership, novice dome, shield, VIP badge, favorite-note
 * icon and a timed "fire" flag after a robbery. The GlobalMapItemContext base drives it. Subscribe
 * picks which model events should re-run OnRefresh, and OnRefresh rebuilds every property from the
 * note. For the player's own sector, skin, VIP, protection and novice state come from the live
 * user model instead of the note. The fire flag turns on a periodic normalized refresh, which
 * RefreshOnNormalized turns off once the fire has expired.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// Map marker context for a user sector; Note is the UserNote this marker shows.
    /// </summary>
    public class GlobalMapSectorContext : GlobalMapItemContext<UserNote>
    {
        #region Properties

        public readonly UserNoteContext User = new UserNoteContext();
        
        public readonly StringProperty SectorName = new StringProperty();
        
        public readonly BoolProperty IsInAlliance = new BoolProperty();
        public readonly BoolProperty ShowNotesIcon = new BoolProperty();
        public readonly BoolProperty ShowNoviceDome = new BoolProperty();
        

        public readonly BoolProperty FireEnabled = new BoolProperty();

        
        public readonly BoolProperty HasVIP = new BoolProperty();
        /// <summary>
        /// Starts at -1, the same value GlobalMapSectorsHelper.GetSectorFullSkinId returns for a
        /// null note.
        /// </summary>
        public readonly IntProperty SectorSkinId = new IntProperty(-1);
        
        public readonly IntProperty NotesTypeId = new IntProperty();
        public readonly IntProperty SectorOwnerTypeId = new IntProperty();
        public readonly IntProperty SectorTeleportationStateId = new IntProperty();

        public readonly IntProperty VIPLevel = new IntProperty();
        public readonly BoolProperty Shield = new BoolProperty();
        public readonly IntProperty ShieldIcon = new IntProperty();

        #endregion

        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// True only when a note is loaded and its id is the signed-in user's id; many refresh
        /// branches read live user state instead of the note when this holds.
        /// </summary>
        private bool IsMe
        {
            get { return Note != null && Note.Id == AppModel.UserId; }
        }

        /// <summary>
        /// The note only counts as equal when the base check passes and all of these fields match;
        /// they are the fields OnRefresh derives display state from. EffectItems is compared with
        /// ==.
        /// </summary>
        protected override bool CheckEquals(UserNote value)
        {
            return base.CheckEquals(value) &&
                   Note.Level == value.Level &&
                   Note.SectorSkinId == value.SectorSkinId &&
                   Note.MapPos.Equals(value.MapPos) &&
                   Note.LastSectorRobberyDate == value.LastSectorRobberyDate &&
                   Note.MapStateId == value.MapStateId &&
                   Note.ActiveVipLevel == value.ActiveVipLevel &&
                   Note.AllianceId == value.AllianceId &&
                   Note.AllianceRankId == value.AllianceRankId &&
                   Note.SectorName == value.SectorName &&
                   Note.EffectItems == value.EffectItems;
        }

        /// <summary>
        /// The first three subscriptions apply to every sector. Favorites changes drive the notes
        /// icon, and note changes are filtered to this marker's entity id. Changes to the pending
        /// move target drive the teleport state.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
            Subscriber.Enable<long>(AppModel.UserNotes.NoteChanged, id => MapId.EntityId == id);
            Subscriber.Enable(user.Map.OnChangingToMapPos);

            // Foreign sectors take their data from the note, so they need none of the user-model
            // events below.
            if (!IsMe)
            {
                return;
            }

            // Experience, skin and effects feed the own-sector branches: novice protection and
            // level-based skin, the chosen skin, and shield effects.
            Subscriber.Enable(user.Experience.OnChanged);
            
            Subscriber.Enable(user.Sector.OnSkinChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
        }

        protected override void OnRefresh(UserReadGuard user)
        {
            // Null only for a null note. In that case SectorOwnerTypeId keeps its previous value.
            var sectorOwnerType = GlobalMapSectorsHelper.GetSectorOwnerType(Note);
            
            if (sectorOwnerType != null)
            {
                SectorOwnerTypeId.Set((int) sectorOwnerType.Value);
            }

            SectorTeleportationStateId.Set((int)GlobalMapSectorsHelper.GetSectorTeleportationStateId(user, Note));

            User.Set(Note);
            SectorName.Set(TeleportHelper.GetSectorName(Note));
            // Relies on the declared order of MapStateId: states up to ActiveMoving count as
            // placed on the map.
            IsInAlliance.Set(Note.AllianceId.HasValue && Note.MapStateId <= MapStateId.ActiveMoving);
            Position.Set(new MapPosStruct(Note.MapPos));
            var fullSkinId = GlobalMapSectorsHelper.GetSectorFullSkinId(user, Note);
            SectorSkinId.Set(fullSkinId);

            // Runs after User.Set(Note), because RefreshNoticeButton looks up the favorite entry
            // by User.UserId.
            RefreshNoticeButton(user, sectorOwnerType);

            RefreshShield(user);
            
            // Landing zones never show VIP. For others the VIP feature must be enabled for this
            // user. A foreign sector also needs an ActiveVipLevel on its note, and the own sector
            // needs an active VIP state.
            HasVIP.Set(
                (sectorOwnerType != GlobalMapSectorsHelper.SectorOwnerType.LandingZone || sectorOwnerType == null) &&
                AppModel.Settings.Features.Vip.IsEnabled(user)
                && (!IsMe
                    ? Note.ActiveVipLevel != null
                    : user.Vip.ActiveState != null));

            // VIPLevel is only written while HasVIP is true; otherwise it keeps its last value.
            if (HasVIP.Value)
            {
                VIPLevel.Set(!IsMe ? Note.ActiveVipLevel.Value : user.Vip.VipLevel);
            }

            // Fire is shown only for a robbed sector that is Active or ActiveMoving. The null
            // check makes fireAge.Value below non-null.
            if (Note.LastSectorRobberyDate != null
                && (Note.MapStateId == MapStateId.Active ||
                    Note.MapStateId == MapStateId.ActiveMoving))
            {
                var fireAge =
                    AppModel.ServerTime.UtcNow - Note.LastSectorRobberyDate;
                // Example: MapFireTimeMinutes 30, robbed 10 minutes ago, so 10 <= 30 and the fire
                // shows. Enabling the normalized refresh makes RefreshOnNormalized run again later
                // and clear the flag once the age passes 30 minutes.
                if (fireAge.Value.TotalMinutes <=
                    AppModel.Settings.Features.MapFireTimeMinutes)
                {
                    FireEnabled.Set(true);
                    Subscriber.EnableOnNormalized();
                }
                else
                {
                    FireEnabled.Set(false);
                }
            }
            else
            {
                FireEnabled.Set(false);
            }
        }

        /// <summary>
        /// Sets the novice dome and the favorite-note icon. The note icon needs a favorite entry
        /// for User.UserId and a sector that is not a landing zone.
        /// </summary>
        private void RefreshNoticeButton(UserReadGuard user, GlobalMapSectorsHelper.SectorOwnerType? sectorOwnerType)
        {
            var favoriteUser = user.KnownUsers.GetFavoriteUser(User.UserId);
            // Own protection is read from live experience data; other players' protection comes
            // from the note through AppModel.UserNotes.
            var isUserVip = IsMe ? user.Experience.IsUserUnderNoviceProtection() : AppModel.UserNotes.IsUserUnderNoviceProtection(Note);
            ShowNoviceDome.Set(isUserVip && Note.MapStateId <= MapStateId.ActiveMoving);

            if (favoriteUser != null && 
                (sectorOwnerType != GlobalMapSectorsHelper.SectorOwnerType.LandingZone || sectorOwnerType == null))
            {
                SetNoteButton(favoriteUser.TypeId);
            }
            else
            {
                ShowNotesIcon.Set(false);
            }
        }

        /// <summary>
        /// Own protection comes from the current user's active effects; other sectors check the
        /// note's effect items against server time.
        /// </summary>
        private void RefreshShield(UserReadGuard user)
        {
            var isFullProtected = false;
            var isIntProtected = false;

            if (IsMe)
            {
                isFullProtected = user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserFullProtection);
                isIntProtected = user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserProtectionIntelligence);
            }
            else
            {
                // With no effect items on the note, the method returns before touching Shield or
                // ShieldIcon.
                if(Note.EffectItems == null)
                    return;
                var now = AppModel.ServerTime.UtcNow;
                if (Note.HasEffect(EffectTypeId.UserFullProtection, now)) isFullProtected = true;
                if (Note.HasEffect(EffectTypeId.UserProtectionIntelligence, now)) isIntProtected = true;
            }

            // Full protection takes priority: icon 0 for full protection, 1 for intelligence
            // protection only. With neither, the icon is left as is and only Shield turns false.
            if (isFullProtected) ShieldIcon.Set(0);
            else if (isIntProtected) ShieldIcon.Set(1);

            Shield.Set((isFullProtected || isIntProtected));
        }

        /// <summary>
        /// Periodic check started by OnRefresh. It clears the fire and stops further normalized
        /// refreshes once the robbery date is gone or older than MapFireTimeMinutes. It does not
        /// re-check the map state.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            TimeSpan? fireAge =
                AppModel.ServerTime.UtcNow - Note.LastSectorRobberyDate;
            if (!fireAge.HasValue || fireAge.Value.TotalMinutes > AppModel.Settings.Features.MapFireTimeMinutes)
            {
                FireEnabled.Set(false);
                Subscriber.DisableOnNormalized();
            }

            base.RefreshOnNormalized(user);
        }

        public override void OpenMenu()
        {
            if (IsMe || User.UserId == 0)  //UserId == 0 - LZ
            {
                return;
            }
            else if(Note != null && (Note.MapStateId == MapStateId.InactiveFree || Note.MapStateId == MapStateId.InactiveLocked))
            {
                AppViewModel.Popups.Open(PopupType.GlobalMapTeleportPopup, new GlobalMapTeleportPopupContext.State{Note = Note});
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.GlobalMapSectorMenuPopup, Note);
            }
        }

        /// <summary>
        /// AvatarHelper maps the favorite type to an icon id; -1 means no icon. NotesTypeId is only
        /// overwritten when an icon will be shown.
        /// </summary>
        protected void SetNoteButton(FavoriteUserTypeId typeId)
        {
            var typeIdVal = AvatarHelper.GetFavoriteUserIconTypeId(typeId);

            ShowNotesIcon.Set(typeIdVal != -1);
            if (typeIdVal != -1)
                NotesTypeId.Set(typeIdVal);
        }

        protected void RemoveNote()
        {
            ShowNotesIcon.Set(false);
        }

        #region Handlers

        /// <summary>
        /// The popup gets callbacks, so saving a note updates the icon through SetNoteButton and
        /// removing it hides the icon. It works directly on the User context.
        /// </summary>
        public void OnOpenNotes()
        {
            AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State
            {
                OnNoteSaved = SetNoteButton,
                OnNoteRemoved = () => RemoveNote(),
                UserNote = User
            });
        }

        #endregion

        #endregion
    }
}
