/*
 * Fills the description panel of a building info form from a scene object and the reading user:
 * names, level strings, type, race and description text. The main text depends on type: hospitals
 * format a resurrection discount into it and statues may get a separately localized text. Statues
 * that are built but not at max level also show the user's construction block count. The animation
 * flag comes from the app settings.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingDescriptionContext : SimpleContext
    {
        public readonly BoolProperty ShowAdditionalInfo = new BoolProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();

        public readonly StringProperty Name = new StringProperty();

        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ExtraText = new StringProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();

        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty ActualLevel = new IntProperty();

        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty RaceId = new IntProperty();

        public readonly BoolProperty Animation = new BoolProperty();

        public readonly ResourcesContext AdditionalResources = new ResourcesContext();

        /// <summary>
        /// ShowAdditionalInfo is set before its Value is read, so the block below reacts to this
        /// object, not to an earlier one.
        /// </summary>
        public void SetDescriptionInfo(UserReadGuard user, SceneObject sceneObject)
        {
            Name.Set(sceneObject.Type.Name);
            CurrentLevel.Set(BuildingInfoHelper.GetBuildingLevelString(sceneObject));
            ActualLevel.Set(sceneObject.Level);
            Text.Set(GetDescriptionText(user, sceneObject));
            Description.Set(sceneObject.Type.Description);
            ExtraText.Set(BuildingInfoHelper.GetExtraDescription(sceneObject));
            TypeId.Set(sceneObject.TypeId);
            Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(sceneObject));
            RaceId.Set(user.Character.CharacterTypeId);
            // True only for a built statue that is below its max level.
            ShowAdditionalInfo.Set(sceneObject.TypeId == SceneObjectTypeId.STATUE && sceneObject.IsBuilt
                && sceneObject.Level != sceneObject.MaxLevel);
            // When false, AdditionalInfoText and AdditionalResources keep whatever earlier calls
            // set.
            if (ShowAdditionalInfo.Value)
            {

                AdditionalInfoText.SetLocalizedValue("forms-buildingInfo-additionalInfoSpecialResourceAvailableQuantity");
                // Turning off hiding makes the block count show even when the user has zero
                // blocks.
                AdditionalResources.ConstructionBlocks.IsHideEmpty = false;
                AdditionalResources.SetConstructionBlocks(user.Invitation.ConstructionBlocks, true, string.Empty);
            }
            Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
        }

        /// <summary>
        /// Returns the type's extended description, formatted or swapped for some types.
        /// </summary>
        private static string GetDescriptionText(UserReadGuard user, SceneObject so)
        {
            switch (so.TypeId)
            {
                case SceneObjectTypeId.Hospital:
                    // The discount may be missing; it is then treated the same as a user below the
                    // global events level.
                    var resurrectionDiscount = user.GlobalEvents.StaticDiscounts.Get(StaticDiscountTypeId.Resurrection);
                    // Uses the static resurrection discount when no event discount exists or the
                    // user's level is under GlobalEventsRangeLevel, else the event discount value.
                    return string.Format(so.Type.DescriptionExteneded,
                        resurrectionDiscount == null || user.Experience.Level < AppModel.Settings.Features.GlobalEventsRangeLevel
                            ? StaticData.Current.ResurrectionData.StaticDiscount
                            : resurrectionDiscount.Value);
                case SceneObjectTypeId.STATUE:
                    // Depends on a CanUse flag read from AppViewModel; when false a fixed
                    // localized text replaces the type's description.
                    return (AppViewModel.Facebook.CanUse)
                        ? so.Type.DescriptionExteneded
                        : Localizer.Instance.Localize("building-description-id850-china");
                default:
                    return so.Type.DescriptionExteneded;
            }
        }
    }
}
