/*
 * Static rules shared by map sector markers. They resolve a note's owner type, its teleport state
 * and the skin id to draw, and they check whether the player may open the map at all. A sector in
 * state InactiveFree or InactiveLocked is treated as a landing zone in owner type and skin. The
 * signed-in user's own sector takes its skin from live sector and experience data.
 * GetSectorFullSkinId is the entry point for skins: it chooses between the note-based and the
 * own-sector rules, and both fall back to the level-to-skin table.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Model.Gameplay.Map;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapSectorsHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region Inner

        /// <summary>
        /// Treats two notes as equal when both have a map position and the positions are equal, so
        /// notes can be de-duplicated by location.
        /// </summary>
        public class UserNoteMapPosComparer : IEqualityComparer<UserNote>
        {
            public bool Equals(UserNote note1, UserNote note2)
            {
                return note1.MapPos != null &&
                       note2.MapPos != null &&
                       note1.MapPos.Equals(note2.MapPos);
            }

            public int GetHashCode(UserNote note)
            {
                // Hashes from X xor Y, so notes at equal positions get equal hashes, consistent
                // with Equals.
                return (note.MapPos.X ^ note.MapPos.Y).GetHashCode();
            }
        }

        /// <summary>
        /// Skin ids. The level entries are chosen by GetSectorSkin(int), and LandingZone is used
        /// for inactive sectors.
        /// </summary>
        public enum SectorSkins
        {
            DemoUser = 0,
            Level01_5 = 1,
            Level05_15 = 2,
            Level15_30 = 3,
            Level30_40 = 4,
            Level40 = 5,

            LandingZone = 100
        }

        public enum SectorOwnerType
        {
            CurrentUser,
            ForeignUser,
            LandingZone,
        }


        public enum SectorTeleportationState
        {
            None,
            InProgress,
        }

        #endregion

        /// <summary>
        /// InProgress when this is the user's own sector and the user's map state is ActiveMoving.
        /// It is also InProgress when the user's pending move target equals this note's position,
        /// so the destination shows the teleport too.
        /// </summary>
        public static SectorTeleportationState GetSectorTeleportationStateId(UserReadGuard user, UserNote note)
        {
            if (note == null)
            {
                return SectorTeleportationState.None;
            }

            if((note.Id == AppModel.UserId && user.Map.StateId== MapStateId.ActiveMoving) ||
                (user.Map.ChangingToMapPos != null && user.Map.ChangingToMapPos.Equals(note.MapPos)))
            {
                return SectorTeleportationState.InProgress;
            }

            return SectorTeleportationState.None;
        }

        /// <summary>
        /// Resolution order: a null note logs an error and gets Level01_5. Inactive states get
        /// LandingZone (100), and note id 0 gets 0. An explicit SectorSkinId other than -1 is used
        /// as is, and otherwise the skin follows the note's level.
        /// </summary>
        public static int GetSectorSkin(UserNote note)
        {
            if (note == null)
            {
                Log.Error("GlobalMapSectorsHelper: requested SectorSkin for null UserNote");
                return (int)SectorSkins.Level01_5;
            }
            if (note.MapStateId == MapStateId.InactiveFree || note.MapStateId == MapStateId.InactiveLocked)
            {
                return (int)SectorSkins.LandingZone;
            }
            else if (note.Id == 0)
            {
                return 0;
            }
            else if(note.SectorSkinId != -1)
            {
                return note.SectorSkinId;
            }
            else
            {
                return GetSectorSkin(note.Level);
            }
        }

        /// <summary>
        /// Returns -1 for a null note. For the current user it takes the skin from the live sector
        /// data instead of the note.
        /// </summary>
        public static int GetSectorFullSkinId(UserReadGuard user, UserNote note)
        {
            if (note == null)
            {
                return -1;
            }
            
            if (note.MapStateId == MapStateId.InactiveFree || note.MapStateId == MapStateId.InactiveLocked)
            {
                return (int)SectorSkins.LandingZone;
            }

            var isMe = note.Id == AppModel.UserId;
            var skin = isMe ? GetMySectorSkin(user) : GetSectorSkin(note);
            
            return skin;
        }

        /// <summary>
        /// Uses the chosen skin when skin data exists and its CurrentSkinTypeId is not -1;
        /// otherwise it derives the skin from the user's experience level.
        /// </summary>
        public static int GetMySectorSkin(UserReadGuard user)
        {
            return user.Sector.SkinData != null && user.Sector.SkinData.CurrentSkinTypeId != -1
                ? user.Sector.SkinData.CurrentSkinTypeId
                : GetSectorSkin(user.Experience.Level);
        }

        /// <summary>
        /// Thresholds are checked from the top down. For example, level 22 fails &gt;= 40 and &gt;=
        /// 30 but passes &gt;= 15, giving Level15_30 (3). Level 4 falls through to Level01_5 (1),
        /// as do zero and negative levels.
        /// </summary>
        public static int GetSectorSkin(int level)
        {
            if (level >= 40)
            {
                return (int)SectorSkins.Level40;
            }
            if (level >= 30)
            {
                return (int)SectorSkins.Level30_40;
            }
            if (level >= 15)
            {
                return (int)SectorSkins.Level15_30;
            }
            if (level >= 5)
            {
                return (int)SectorSkins.Level05_15;
            }
            return (int)SectorSkins.Level01_5;
        }

        /// <summary>
        /// Null only for a null note. The current user's own sector is always CurrentUser, whatever
        /// its map state.
        /// </summary>
        public static SectorOwnerType? GetSectorOwnerType(UserNote note)
            {
                if (note == null)
                {
                    return null;
                }

                if (note.Id == AppModel.UserId)
                {
                    return SectorOwnerType.CurrentUser;
                }
                else
                {
                    return note.MapStateId == MapStateId.InactiveLocked || note.MapStateId == MapStateId.InactiveFree
                        ? SectorOwnerType.LandingZone
                        : SectorOwnerType.ForeignUser;
                }
            }

        /// <summary>
        /// The map is allowed once the user has a map position. The read guard is released when the
        /// using block ends.
        /// </summary>
        public static bool IsMapAllowed()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.MapPos != null;
        }

        /// <summary>
        /// Same check as IsMapAllowed, but a refusal also opens a localized OK message box.
        /// </summary>
        public static bool CheckIsMapAllowedWithPoup()
        {
            var isMapAllowed = IsMapAllowed();

            if (!isMapAllowed)
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("controls-messageBox-youCantGoToMapNow"), DialogResult.Ok, true);

            return isMapAllowed;
        }
    }
}
