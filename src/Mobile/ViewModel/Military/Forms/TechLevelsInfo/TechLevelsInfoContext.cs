/*
 * Form listing every level of a technology for the scene object passed in State. It refreshes on
 * changes to the user's technologies and picks simple or extended mode from the first level's
 * data. It then fills the matching list with one row per level and copies the first row's bonus
 * name into BonusName. Only the list for the current mode is filled on each refresh, while the
 * other keeps its earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Military.Forms.TechInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.TechLevelsInfo
{
	public class TechLevelsInfoContext : FormContext<TechLevelsInfoContext.State>
	{
        public enum InfoModes
        {
            Simple = 0,
            Extended = 1
        }

        #region Data

        public readonly StringProperty BonusName = new StringProperty();
        public readonly ContextList<TechLevelInfoItemBaseContext> Levels = new ContextList<TechLevelInfoItemBaseContext>();
        public readonly ContextList<TechLevelInfoItemExtendedContext> ExtendedLevels = new ContextList<TechLevelInfoItemExtendedContext>();
        public readonly BoolProperty IsExtendedMode = new BoolProperty();

        #endregion

        public class State
        {
            public UserRef<SceneObject> SceneObjectRef;
        }

        #region Overrides from UserContext

        protected override void Subscribe(UserReadGuard user)
        {
            // Refresh runs again whenever the technologies collection reports a change.
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();

            var sceneObject = CurrentState.SceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                // A missing scene object is treated as a broken form state and throws, instead of
                // showing an empty form.
                throw new InvalidOperationException("TechLevelsInfoContext. CurrentState.SceneObjectRef is null.");
            }

            TitleText.Set(sceneObject.Type.Name);

            InfoModes mode = GetMode(sceneObject);

            IsExtendedMode.Set(mode == InfoModes.Extended);

            // Both lists receive the same Params; the list's row type decides whether one bonus or
            // all bonuses appear per level.
            if (IsExtendedMode)
            {
                ExtendedLevels.Set(GetItems(sceneObject));
                if (ExtendedLevels.Count != 0)
                {
                    BonusName.Set(ExtendedLevels.List[0].BonusName);
                }
            }
            else
            {
                Levels.Set(GetItems(sceneObject));
                if (Levels.Count != 0)
                {
                    BonusName.Set(Levels.List[0].BonusName);
                }
            }
        }

        #endregion

        #region Private

        private IEnumerable<TechLevelInfoItemBaseContext.Params> GetItems(SceneObject so)
        {
            // Levels run from 1 to the number of level entries, so 5 entries give rows 1 to 5.
            // IsCurrentLevel marks the row equal to the object's level, so at level 0 no row is
            // current.
            for (int i = 1; i <= so.Type.TechnologyInfo.LevelInfos.Length; ++i)
            {
                yield return new TechLevelInfoItemBaseContext.Params()
                {
                    IsCurrentLevel = so.Level == i,
                    IsLastLevel = i == so.MaxLevel,
                    Level = i,
                    LevelInfo = so.Type.TechnologyInfo.GetLevelInfo(i)
                };
            }
        }

        public static InfoModes GetMode(SceneObject so)
        {
            // Only the first level entry is inspected. An empty LevelInfos array throws here.
            var levelInfo = so.Type.TechnologyInfo.LevelInfos[0];

            // Extended mode is chosen when the first level has a unit count limit bonus or
            // per-resource mining speeds.
            if (levelInfo.UnitCountLimitBonus != null || levelInfo.DynamicResourceMiningSpeedPerHour != null)
            {
                return InfoModes.Extended;
            }

            return InfoModes.Simple;
        }
        #endregion
    }
}
