/*
 * Fills the view state for one row of a building's per-level info list. Set stores a reference to
 * the scene object and the row's level, fills the description type, level label and current/max
 * flags, then calls the virtual SetBonuses. The base SetBonuses fills the bonus context for that
 * level. The hospital, mine and troop-production subclasses call the base first, then add extra
 * text, resource output or a storage flag. Set must run before SetBonuses, because SetBonuses
 * reads SceneObjectRef and Level.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo
{
    public class BuildingLevelInfoItemContext : SimpleContext, ISettableContext2<BuildingLevelInfoItemContext.State>
    {
        protected const BuildingInfoHelper.BuildingBonusType BonusType = BuildingInfoHelper.BuildingBonusType.CurrentLevel;

        /// <summary>
        /// Assigned in Set and read again by every SetBonuses override, so each step resolves the
        /// object through the current user guard.
        /// </summary>
        protected UserRef<SceneObject> SceneObjectRef;
        protected int Level;

        public readonly ResourcePerfomanceContext ResourcesInfo = new ResourcePerfomanceContext();

        public readonly BuildingBonusesContext Bonuses = new BuildingBonusesContext();

        public readonly IntProperty DescriptionTypeId = new IntProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly StringProperty ExtraText = new StringProperty();
        public readonly BoolProperty GlowExtraText = new BoolProperty();
        public readonly BoolProperty IsDoesNotStore = new BoolProperty();
        public readonly BoolProperty IsCurrentLevel = new BoolProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();

        public BuildingLevelInfoItemContext()
        {}

        public void Set(UserReadGuard user, State state)
        {
            SceneObjectRef = new UserRef<SceneObject>(user, state.SceneObject);
            SceneObject sceneObject = SceneObjectRef.Get(user);

            Level = state.Level;

            // A description type given in the state is used as is. When it is null, one is
            // computed from the building, the level and its state type in current-level bonus
            // mode.
            int descriptionTypeId = state.DescriptionTypeId ?? 
                (int)BuildingInfoHelper.GetBuildingDescriptionType(state.SceneObject, state.Level, false,
                    BuildingInfoHelper.BuildingBonusType.CurrentLevel,
                    BuildingInfoHelper.GetBuildingStateType(state.SceneObject));
            DescriptionTypeId.Set(descriptionTypeId);

            LevelText.Set(Level);
            IsCurrentLevel.Set(sceneObject.Level == Level);
            // Max level is flagged only when the row is not the current level. For a building at
            // level 5 with max level 5, row 5 gets IsCurrentLevel true and IsMaxLevel false.
            IsMaxLevel.Set(!IsCurrentLevel.Value && sceneObject.MaxLevel == Level);

            // Runs last because the overrides rely on SceneObjectRef and Level being assigned
            // above.
            SetBonuses(user);
        }

        public virtual void SetBonuses(UserReadGuard user)
        {
            SceneObject sceneObject = SceneObjectRef.Get(user);
            BuildingBonus currBonus = BuildingBonus.GetBonus(user, sceneObject.Type, Level);
            Bonuses.Set(user, sceneObject, Level, currBonus, BuildingInfoHelper.BuildingBonusType.CurrentLevel);
        }

        public class State
        {
            public SceneObject SceneObject;
            public int Level;
            public int? DescriptionTypeId;
        }
    }

    public class HospitalLevelInfoItemContext : BuildingLevelInfoItemContext
    {
        public HospitalLevelInfoItemContext()
        {}

        public override void SetBonuses(UserReadGuard user)
        {
            base.SetBonuses(user);

            SceneObject sceneObject = SceneObjectRef.Get(user);
            BuildingLevelInfo info = sceneObject.Type.BuildingInfo.GetLevelInfo(Level);

            // Extra text is written only when both the attack and defence resurrection percents
            // are defined; otherwise ExtraText is left untouched here.
            if(info.FreeLossesResurrectionPercentAttack != null && info.FreeLossesResurrectionPercentDefence != null)
            {
                // Reads Bonuses.CurrLevelBonus, which the base call above filled, so the base call
                // must come first.
                HospitalFormContext.HospitalBonusContext.SetBonus(info, Bonuses.CurrLevelBonus.Value, ExtraText, false);
            }
        }
    }

    public class MineLevelInfoItemContext : BuildingLevelInfoItemContext
    {
        public MineLevelInfoItemContext()
        {}

        public override void SetBonuses(UserReadGuard user)
        {
            base.SetBonuses(user);
            
            SceneObject sceneObject = SceneObjectRef.Get(user);
            BuildingLevelInfo info = sceneObject.Type.BuildingInfo.GetLevelInfo(Level);
            BuildingTypeInfo typeInfo = sceneObject.Type.BuildingInfo;

            // Resource output is shown only for a built resource building whose level info defines
            // resources.
            bool isResource = sceneObject.IsBuilt && typeInfo.IsResource && info.Resources != null;

            if(isResource)
            {
                ResourcesInfo.Set(SceneObjectRef, Level);
                // True when the level has no storage limit or an empty one.
                IsDoesNotStore.Set(info.LocalStorageLimit == null || info.LocalStorageLimit.IsEmpty());
            }
        }
    }

    public class TroopsProductionLevelInfoItemContext : BuildingLevelInfoItemContext
    {
        public TroopsProductionLevelInfoItemContext()
        {}

        public override void SetBonuses(UserReadGuard user)
        {
            base.SetBonuses(user);

            // Skips the extra text when there is no scene object reference.
            if(SceneObjectRef.IsNull)
                return;

            ExtraText.Set(BuildingBonus.GetExtraBonusText(SceneObjectRef.Get(user).Type, Level));
            // The text glows only when it is non-empty.
            GlowExtraText.Set(!string.IsNullOrEmpty(ExtraText.Value));
        }
    }
}
