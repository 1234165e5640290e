/*
 * Fills the bindable properties of a building's bonus panel with the bonus at a given level and,
 * when asked for and the object can be upgraded, the bonus at the following level. Set works out
 * the optional next level and the max-level flag, then SetBonusInfo picks a fill method by scene
 * object type for both BuildingBonusContext sides. Last, the panel name is taken from whichever
 * side ended up with one.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingBonusesContext : SimpleContext
    {
        /// <summary>
        /// Current-level side is always filled; the next-level side only when a next level exists.
        /// </summary>
        public readonly BuildingBonusContext CurrLevelBonus = new BuildingBonusContext();
        public readonly BuildingBonusContext NextLevelBonus = new BuildingBonusContext();

        public readonly BoolProperty IsMaxLevelReached = new BoolProperty();

        public readonly StringProperty Name = new StringProperty();

        public readonly IntProperty BonusTypeId = new IntProperty();

        /// <summary>
        /// The next level is computed only for CurrentAndNextLevel on an upgradeable object, so
        /// level 3 gives 4; otherwise it is null and NextLevelBonus is not touched, keeping
        /// whatever it held from an earlier call.
        /// </summary>
        public void Set(UserReadGuard user, SceneObject sceneObject, int level, BuildingBonus bonus, BuildingInfoHelper.BuildingBonusType type)
        {
            var buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);
            var nextLevel = type == BuildingInfoHelper.BuildingBonusType.CurrentAndNextLevel
                            && sceneObject.IsUpgradeable
                                ? level + 1
                                : (int?)null;

            // Compares with the passed level, not the object's own level, so asking for the max
            // level yields true even for a lower built object.
            IsMaxLevelReached.Set(sceneObject.MaxLevel == level);
            SetBonusInfo(user, sceneObject, nextLevel, buildingLevelInfo, bonus);
            BonusTypeId.Set((int)type);
        }

        /// <summary>
        /// Each case fills both sides the same way, using bonus for the current level and
        /// BuildingBonus.GetBonus for the next level.
        /// </summary>
        private void SetBonusInfo(UserReadGuard user, SceneObject sceneObject, int? nextLevel, BuildingLevelInfo levelInfo, BuildingBonus bonus)
        {
            var typeInfo = sceneObject.Type.BuildingInfo;
            switch (sceneObject.TypeId)
            {
                case SceneObjectTypeId.ARTIFACT_COLDHEART:
                    CurrLevelBonus.SetFunctionalBonus(bonus);
                    if(nextLevel != null)
                        NextLevelBonus.SetFunctionalBonus(BuildingBonus.GetBonus(user, sceneObject.Type, nextLevel.Value));
                break;
                case SceneObjectTypeId.EXTRACTOR_CHAMBER:
                    CurrLevelBonus.SetExtractorRigBonus(bonus);
                    if (nextLevel != null)
                        NextLevelBonus.SetExtractorRigBonus(BuildingBonus.GetBonus(user, sceneObject.Type, nextLevel.Value));
                    break;
                case SceneObjectTypeId.BUILDING_OF_THE_JEMSTONE_CRAFT:
                    // For this type the shown value is the level's gem craft limit, not the passed
                    // bonus; a null limit leaves that side unchanged.
                    var gemCraftLevelLimit = levelInfo.GemCraftLevelLimit;
                    if (gemCraftLevelLimit != null)
                        CurrLevelBonus.SetGems(gemCraftLevelLimit.Value);
                    if(nextLevel != null)
                    {
                        // The next level's info is looked up again because levelInfo belongs to
                        // the current level only.
                        gemCraftLevelLimit = sceneObject.Type.BuildingInfo.GetLevelInfo(nextLevel.Value).GemCraftLevelLimit;
                        if (gemCraftLevelLimit != null)
                            NextLevelBonus.SetGems(gemCraftLevelLimit.Value);
                    }
                    break;
                default:
                    // The resource flag is computed once from the current level's info and reused
                    // for the next-level side.
                    var containsRes = sceneObject.Type.IsBuilding && typeInfo.IsResource && levelInfo.Resources != null;
                    CurrLevelBonus.Set(user, bonus, containsRes);
                    if (nextLevel != null)
                        NextLevelBonus.Set(user, BuildingBonus.GetBonus(user, sceneObject.Type, nextLevel.Value),containsRes);
                    break;
            }
            // Runs after both sides are filled, so the fallback below sees the new names.
            Name.Set(GetAvailableName());
        }

        /// <summary>
        /// Prefers the current-level name; if it is null or empty the next-level name is used, even
        /// if that is empty too.
        /// </summary>
        private string GetAvailableName()
        {
            return string.IsNullOrEmpty(CurrLevelBonus.Name)
                ? NextLevelBonus.Name
                : CurrLevelBonus.Name;
        }
    }
}
