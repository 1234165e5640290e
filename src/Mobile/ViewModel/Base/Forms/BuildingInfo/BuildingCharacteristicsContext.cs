/*
 * Fills a building-info view context from one scene object. Set resolves the object through the
 * user guard and works out its level, the level info, the current bonus and the bonus type. It
 * then pushes these into child contexts for resource output, dependent objects and bonuses. It
 * also sets a numeric description type and a localized production-bonus text. The dependent-object
 * child is refreshed before the description type is chosen, because that choice reads whether any
 * dependent objects exist. The production-bonus text comes from a fixed map of scene object type
 * ids to localization keys.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingCharacteristicsContext : SimpleContext
    {
        /// <summary>
        /// Holds the last non-null reference passed to Set. It is assigned only after the null
        /// check, so a call with a null reference keeps the earlier one.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef;

        #region [ CONTEXTS ]
        /// <summary>
        /// Stores the description type chosen in Set, cast to int.
        /// </summary>
        public readonly IntProperty DescriptionTypeId = new IntProperty();

        public readonly ResourcePerfomanceContext ResourcesInfo = new ResourcePerfomanceContext();

        public readonly BuildingDependentObjContext DependentObjects = new BuildingDependentObjContext();

        public readonly BuildingBonusesContext Bonuses = new BuildingBonusesContext();

        #endregion

        /// <summary>
        /// Holds the localized production-bonus text. It is empty when the object's type id has no
        /// mapped key.
        /// </summary>
        public readonly StringProperty ProductionBonus = new StringProperty();
        
        public BuildingCharacteristicsContext()
        {    
        }

        /// <summary>
        /// Refreshes every child context and property from one scene object. The bonus is computed
        /// once and shared by the bonus-type choice and Bonuses.Set, so both see the same value.
        /// </summary>
        public void Set(UserReadGuard user, UserRef<SceneObject> objectRef, BuildingInfoHelper.BuildingStateType buildingStateType)
        {
            // A null reference ends the call before anything is written, so all child contexts
            // keep what they held from the previous call.
            if (objectRef.IsNull)
            {
                return;
            }
            _sceneObjectRef = objectRef;
            var sceneObject = _sceneObjectRef.Get(user);
            var level = BuildingInfoHelper.GetBuildingLevel(sceneObject);
            var curLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
            var curBonus = BuildingBonus.GetBonus(user, sceneObject.Type, level);
            var buildingBonusType = BuildingInfoHelper.GetBuildingBonusType(sceneObject, curBonus);            
            BuildingTypeInfo typeInfo = sceneObject.Type.BuildingInfo;

            // Resource output is refreshed only for a built resource building whose current level
            // info lists resources. Otherwise ResourcesInfo keeps its earlier contents.
            if (sceneObject.IsBuilt && typeInfo.IsResource && curLevelInfo.Resources != null)
            {
                ResourcesInfo.Set(_sceneObjectRef);
            }
            // Only the Unlocked state refreshes the dependent list. In other states the list keeps
            // its previous contents, and the DependentObjExistance read below reflects those
            // contents.
            if (buildingStateType == BuildingInfoHelper.BuildingStateType.Unlocked)
            {
                DependentObjects.Set(sceneObject.Type, sceneObject.Level, BuildingInfoHelper.GetGependentObjectsType(buildingBonusType));
            }
            // This must run after DependentObjects.Set, because it takes DependentObjExistance as
            // an input.
            var descriptionType = BuildingInfoHelper.GetBuildingDescriptionType(sceneObject, level, DependentObjects.DependentObjExistance, buildingBonusType, buildingStateType);
            DescriptionTypeId.Set((int) descriptionType);
            
            Bonuses.Set(user, sceneObject, level, curBonus, buildingBonusType);
            ProductionBonus.Set(GetProductionBonus(sceneObject));
        }
        
        /// <summary>
        /// Maps the object's type id to a fixed localization key and localizes it. A null object
        /// gives an empty string.
        /// </summary>
        private static string GetProductionBonus(SceneObject so)
        {
            if (so == null)
                return string.Empty;
            string controlKey;
            
            // Any id not listed returns an empty string at once without calling the localizer. Ids
            // 152 and 156 share a single key, so both show the same text.
            switch (so.TypeId)
            {
               case 104:
                controlKey = "controls-buildingInfo-productionBonus-building-id104";
                break;
            case 105:
                controlKey = "controls-buildingInfo-productionBonus-building-id105";
                break;
            case 102:
                controlKey = "controls-buildingInfo-productionBonus-building-id102";
                break;
            case 103:
                controlKey = "controls-buildingInfo-productionBonus-building-id103";
                break;
            case 108:
                controlKey = "controls-buildingInfo-productionBonus-building-id108";
                break;
            case 106:
                controlKey = "controls-buildingInfo-productionBonus-building-id106";
                break;
            case 107:
                controlKey = "controls-buildingInfo-productionBonus-building-id107";
                break;
            case 109:
                controlKey = "controls-buildingInfo-productionBonus-building-id109";
                break;
            case 127:
                controlKey = "controls-buildingInfo-productionBonus-building-id127";
                break;
            case 101:
                controlKey = "controls-buildingInfo-productionBonus-building-id101";
                break;
            case 110:
                controlKey = "controls-buildingInfo-productionBonus-building-id110";
                break;
            case 150:
                controlKey = "controls-buildingInfo-productionBonus-building-id150";
                break;
            case 112:
                controlKey = "controls-buildingInfo-productionBonus-building-id112";
                break;
            case 114:
                controlKey = "controls-buildingInfo-productionBonus-building-id114";
                break;
            case 116:
                controlKey = "controls-buildingInfo-productionBonus-building-id116";
                break;
            case 118:
                controlKey = "controls-buildingInfo-productionBonus-building-id118";
                break;
            case 151:
                controlKey = "controls-buildingInfo-productionBonus-building-id151";
                break;
            case 152:
            case 156:
                controlKey = "controls-buildingInfo-productionBonus-building-hospital";
                break;
            case 800:
                controlKey = "controls-buildingInfo-productionBonus-building-id800";
                break;
            case 138:
                controlKey = "controls-buildingInfo-productionBonus-building-id138";
                break;
            case 850:
                controlKey = "controls-buildingInfo-productionBonus-building-id850";
                break;
                default:
                return string.Empty;
            }
            // Only mapped keys reach this line, so the localizer is never called with an unset
            // key.
            return Localizer.Instance.Localize(controlKey);
         }
    }
}
