/*
 * Adds tappable indicators over special buildings, such as the radar, the skill point center, the
 * logistics center and building type 149, on top of the upgradeable slot context.
 * SubscribeBuilding adds a listener that depends on the building's type, so the matching user data
 * triggers refreshes. On each refresh, UpdateDetails runs the base details first. CheckType then
 * maps the type id to CurrentType, and UpdateClickers shows only the indicator for that type,
 * narrowed by that type's own conditions. The click handlers open the matching forms.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    internal class SectorBuildingSpecialClickerContext: SectorBuildingUpgradeableContext
    {
        public enum SpecialClickerType
        {
            None = 0,
            Radar = 1,
            SkillPointCenter = 2,
            LogisticCenter = 3,
            Altar = 4,
            ResearchCenter = 5,
            Hospital = 6,
            CommandCenter = 7,
            Bunker = 8,
            Gate = 9,
            Units = 10,
            Consulate = 11
        }

        public readonly BoolProperty    RadarClickerVisibility      = new BoolProperty();

        public readonly StringProperty  LocationsCount              = new StringProperty();
        public readonly StringProperty  RaidLocationsCount          = new StringProperty();

        public readonly IntProperty     ConsulateClickerId          = new IntProperty();
        public readonly BoolProperty    FBNotDisconnected           = new BoolProperty();

        public readonly BoolProperty    FreeGiftsVisiility          = new BoolProperty();
        public readonly BoolProperty    GiftsToSendVisiility        = new BoolProperty();

        public readonly BoolProperty    SkillPointVisible           = new BoolProperty();
        public readonly BoolProperty    AltarClickerVisibility      = new BoolProperty();

        protected SpecialClickerType    CurrentType;
        /// <summary>
        /// Types not listed, including 149, add nothing beyond the base subscriptions.
        /// </summary>
        protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdResearchCenter:
                    Subscriber.Enable(user.Technologies.OnChanged);
                    break;
                case BuildingTypeId.BuildingIdIndustrialRadar:
                    Subscriber.Enable(user.Raids.LocationsChanged);
                    break;
                case BuildingTypeId.BuildingIdSkillPointCenter:
                    Subscriber.Enable(user.Skills.OnChanged);
                    break;
                case BuildingTypeId.BuildingIdLogisticsCenter:
                    Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
                    Subscriber.Enable(AppModel.Social.Facebook.OnLogInOut);
                    break;
            }
        }
        protected override void UpdateDetails(UserReadGuard user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            CheckType(so);
            UpdateClickers(user, so);
        }

        /// <summary>
        /// Each of the four indicators first becomes visible only for its own type; the
        /// type-specific setter can then turn it back off. Types without a setter keep all four
        /// hidden.
        /// </summary>
        protected virtual void UpdateClickers(UserReadGuard user, SceneObject so)
        {
            RadarClickerVisibility  .Set(CurrentType == SpecialClickerType.Radar);
            SkillPointVisible       .Set(CurrentType == SpecialClickerType.SkillPointCenter);
            FreeGiftsVisiility      .Set(CurrentType == SpecialClickerType.LogisticCenter);
            AltarClickerVisibility  .Set(CurrentType == SpecialClickerType.Altar);
            switch (CurrentType)
            {
                case SpecialClickerType.Altar:
                    SetAltarClicker(user);
                    break;
                case SpecialClickerType.Radar:
                    SetRadarClickerVisibility(user, so);
                    break;
                case SpecialClickerType.SkillPointCenter:
                    SetSkillsClicker(user);
                    break;
                case SpecialClickerType.LogisticCenter:
                    SetLogisticCenterClicker(user);
                    break;
            }
        }

        /// <summary>
        /// Type 149 is matched by its raw id, the same id SetAltarClicker looks up. Ids not in the
        /// switch are checked against the gate id list; anything else stays None.
        /// </summary>
        protected virtual void CheckType(SceneObject so)
        {
            SpecialClickerType type = SpecialClickerType.None;
            switch (so.TypeId)
            {
                case 149:
                    type = SpecialClickerType.Altar;
                    break;
                case BuildingTypeId.BuildingIdBunker:
                    type = SpecialClickerType.Bunker;
                    break;
                case BuildingTypeId.BuildingIdHospital:
                    type = SpecialClickerType.Hospital;
                    break;
                case BuildingTypeId.BuildingIdIndustrialRadar:
                    type = SpecialClickerType.Radar;
                    break;
                case BuildingTypeId.BuildingIdSkillPointCenter:
                    type = SpecialClickerType.SkillPointCenter;
                    break;
                case BuildingTypeId.BuildingIdLogisticsCenter:
                    type = SpecialClickerType.LogisticCenter;
                    break;
                case BuildingTypeId.BuildingIdResearchCenter:
                    type = SpecialClickerType.ResearchCenter;
                    break;
                case BuildingTypeId.BuildingIdCommandCenter:
                    type = SpecialClickerType.CommandCenter;
                    break;
            }
            if (type == SpecialClickerType.None)
            {
                foreach (int typeGatesId in BuildingTypeId.BuildingIdsGates)
                {
                    if (so.TypeId == typeGatesId)
                        type = SpecialClickerType.Gate;
                }
            }
            CurrentType = type;
        }

        /// <summary>
        /// Visible only for a built radar with at least one raid location or mine. The counts are
        /// written only while visible, so they keep their old text when hidden. A mine count of 3
        /// shows as a backslash followed by 3, and 0 shows nothing.
        /// </summary>
        private void SetRadarClickerVisibility(UserReadGuard user, SceneObject so)
        {
            int raidCount   = LocationsHelper.GetRaidLocationsCount(user);
            int mineCount   = LocationsHelper.GetMineCount(user);
            RadarClickerVisibility.Set((raidCount + mineCount > 0) && so.IsBuilt);
            if (!RadarClickerVisibility) return;
            RaidLocationsCount.Set(raidCount);
            LocationsCount.Set(mineCount <= 0 ? string.Empty : string.Format("\\{0}", mineCount));
        }

        /// <summary>
        /// Visible when no conversion job exists or the job has no finish time, and the type 149
        /// building exists and is not in progress.
        /// </summary>
        private void SetAltarClicker(UserReadGuard user)
        {
            SceneObject altarBuilding = user.Sector.GetBuildingByType(149);
            AltarClickerVisibility.Set((user.ResourcesConversion.CurrentJob == null ||
                                        !user.ResourcesConversion.CurrentJob.ConversionFinishTime.HasValue) &&
                                       (altarBuilding != null && !altarBuilding.InProgress));
        }

        /// <summary>
        /// Requires that no skill is being researched, that at least one point is left and some
        /// skill remains, and that the skills building exists and is idle.
        /// </summary>
        private void SetSkillsClicker(UserReadGuard user)
        {
            SceneObject skillsBuilding = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdSkillPointCenter);
            SkillPointVisible.Set(!user.Skills.IsSkillResearching() &&
                                  (user.Skills.Points > 0) &&
                                  !user.Skills.AllSkillsResearched &&
                                  (skillsBuilding != null && !skillsBuilding.InProgress));
        }

        /// <summary>
        /// At most one of the three flags ends up true, by precedence. An available
        /// friend-achievement prize shows free gifts. Failing that, a connected Facebook account
        /// decides between gifts to send and free gifts. When Facebook is not connected,
        /// FBNotDisconnected shows only if the current login holds Facebook credentials.
        /// </summary>
        protected void SetLogisticCenterClicker(UserReadGuard user)
        {
            bool showFacebook = false, showGiftsToSend = false;

            bool showFreeGifts = user.Stats.Achievements.Any(a =>
                (a.TypeId == AchievementTypeId.FriendsRegistered || a.TypeId == AchievementTypeId.FriendsReached15)
                && a.IsPrizeAvailable);
            FreeGiftsVisiility.Set(showFreeGifts);

            if (!showFreeGifts)
            {
                if (AppViewModel.Facebook.IsConnected)
                {
                    // True when at least one friend entry carries a SocialId; with none, gifts to
                    // send shows only when CheckInvitationDate returns true.
                    var allFriendsSpiedGame = AppModel.Social.Facebook.Friends != null &&
                                              AppModel.Social.Facebook.Friends.Any(
                                                  note => note != null && !string.IsNullOrEmpty(note.SocialId));
                    showGiftsToSend =
                        !allFriendsSpiedGame && AppModel.Social.Facebook.CheckInvitationDate();
                    // Fallback when no invite is due: free gifts show while gifts are waiting and
                    // fewer than 10 were accepted today, for example 4 accepted with 2 waiting.
                    // Otherwise gifts to send shows if a friend has a SocialId and nothing was
                    // sent today.
                    if (!showGiftsToSend && user.Stats.FreeGifts != null)
                    {
                        showFreeGifts = user.Stats.FreeGifts.AcceptedToday < 10 && user.Stats.FreeGifts.Gifts.Count > 0;
                        showGiftsToSend = allFriendsSpiedGame && !showFreeGifts && user.Stats.FreeGifts.SentToSocialIdsToday.Count == 0;
                    }
                }
                else
                {
                    showFacebook = AppModel.Auth.GetCurrent().FacebookCredentials != null;
                }
            }
            // These final writes override what UpdateClickers set earlier, including the
            // FreeGiftsVisiility write above.
            GiftsToSendVisiility.Set(showGiftsToSend);
            FreeGiftsVisiility.Set(showFreeGifts);
            FBNotDisconnected.Set(showFacebook);
        }

        /// <summary>
        /// Opens the radar form on its raid locations tab.
        /// </summary>
        public void OnClickRadarClicker()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
        }

        public void OnSkillsClick()
        {
            AppViewModel.Forms.Open(FormType.ObeliskForm, null);
        }

        public void OnAltarClick ()
        {
            AppViewModel.Forms.Open(FormType.BioreactorForm, null);
        }

        public void OnFreeGiftsClick()
        {
            AppViewModel.Forms.Open(FormType.ViralityForm, null);
        }

        /// <summary>
        /// Opens the same form as OnFreeGiftsClick, but with a state built from true.
        /// </summary>
        public void OnFBClick()
        {
            AppViewModel.Forms.Open(FormType.ViralityForm, new Forms.Virality.ViralityContext.State(true));
        }
    }
}
