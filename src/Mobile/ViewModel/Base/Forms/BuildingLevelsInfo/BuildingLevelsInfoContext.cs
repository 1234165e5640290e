/*
 * Fills a form that lists every level of one upgradable building. The state supplies a title and a
 * scene object reference. Refresh computes one description type for the building, builds one item
 * state per level from 1 to MaxLevel, and hands these to an item context type chosen by building
 * kind. Subscribe and Refresh both run ValidateState first and do nothing when it fails, and the
 * form is subscribed to the building's level changes. BonusName is copied from the first level
 * item that ends up with a non-empty current-level bonus name.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class BuildingLevelsInfoContext : FormContext<BuildingLevelsInfoContext.State>
	{
		public class State
		{
			public string TitleText;
			public UserRef<SceneObject> SceneObjectRef;
		}

		public readonly IntProperty DescriptionTypeId = new IntProperty();
		public readonly ResourcesContext Resource = new ResourcesContext();
		public readonly StringProperty BonusName = new StringProperty();
		public readonly ContextList<BuildingLevelInfoItemContext> LevelsInfo = new ContextList<BuildingLevelInfoItemContext>();

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected override void Subscribe(UserReadGuard user)
		{
			if (!ValidateState(user))
				return;

			// Subscribes to the building's level-change event. ValidateState has already ruled out
			// a null state or reference before Get is called here.
			Subscriber.Enable(CurrentState.SceneObjectRef.Get(user).ConstructionInfo.Constructable.OnLevelChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!ValidateState(user))
				return;

			var sceneObject = CurrentState.SceneObjectRef.Get(user);

			var states = BuildingInfoHelper.GetBuildingStateType(sceneObject);
			// The description type is taken at the maximum level without dependent objects, so it
			// stays the same whatever the current level.
			var descriptionType = BuildingInfoHelper.GetBuildingDescriptionType(sceneObject, sceneObject.MaxLevel, dependentObjExistance : false, bonusType : BuildingInfoHelper.BuildingBonusType.CurrentLevel, stateType : states);

			// This must be set before the levels are built, because GetLevelsInfo copies
			// DescriptionTypeId.Value into each item state.
			DescriptionTypeId.Set((int) descriptionType);
			TitleText.Set(CurrentState.TitleText);
			var setLevelsInfo = GetLevelInfoSetter(sceneObject);
			// The setter is null for a military building whose slot kind is neither unset,
			// Standard nor Hospital. In that case the title and description type are still set,
			// but the level list and BonusName keep their previous values.
			if (setLevelsInfo == null)
				return;

			setLevelsInfo(user, LevelsInfo.GetSetter(GetLevelsInfo(sceneObject)));
			// This runs after the setter so it reads the freshly built items. When no item has a
			// named bonus, BonusName becomes an empty string.
			var nonEmptyLevelsContext = LevelsInfo.List.FirstOrDefault(x => !string.IsNullOrEmpty((string) x.Bonuses.CurrLevelBonus.Name));
			BonusName.Set(nonEmptyLevelsContext != null ? (string) nonEmptyLevelsContext.Bonuses.CurrLevelBonus.Name : string.Empty);
		}

		/// <summary>
		/// Chooses the item context type. Mines get MineLevelInfoItemContext. Military buildings
		/// with no slot kind or Standard get troop production items, and Hospital gets hospital
		/// items. Every other building gets the plain BuildingLevelInfoItemContext.
		/// </summary>
		private static System.Action<UserReadGuard, ContextList<BuildingLevelInfoItemContext>.SetterAs<BuildingLevelInfoItemContext.State>> GetLevelInfoSetter(SceneObject sceneObject)
		{
			System.Action<UserReadGuard, ContextList<BuildingLevelInfoItemContext>.SetterAs<BuildingLevelInfoItemContext.State>> setLevelsInfo = null;

			var buildingInfo = sceneObject.Type.BuildingInfo;
			if (buildingInfo.IsMine)
			{
				setLevelsInfo = (user, s) => s.Set<MineLevelInfoItemContext>(user);
			}
			else if (buildingInfo.IsMilitary)
			{
				var kind = buildingInfo.SlotKind;
				if (!kind.HasValue || kind == SlotKindId.Standard)
					setLevelsInfo = (user, s) => s.Set<TroopsProductionLevelInfoItemContext>(user);
				else if (kind == SlotKindId.Hospital)
					setLevelsInfo = (user, s) => s.Set<HospitalLevelInfoItemContext>(user);
			}
			else
			{
				setLevelsInfo = (user, s) => s.Set<BuildingLevelInfoItemContext>(user);
			}

			return setLevelsInfo;
		}

		private IEnumerable<BuildingLevelInfoItemContext.State> GetLevelsInfo(SceneObject sceneObject)
		{
			var levels = new List<BuildingLevelInfoItemContext.State>();
			// Levels are 1-based and inclusive, so MaxLevel 5 yields five states for levels 1 to
			// 5.
			for (var level = 1; level <= sceneObject.MaxLevel; level++)
				levels.Add(new BuildingLevelInfoItemContext.State {SceneObject = sceneObject, Level = level, DescriptionTypeId = DescriptionTypeId.Value});
			return levels;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, each logging an error. The state must
		/// exist and its reference must be set. The object must be a building with a MaxLevel other
		/// than 1 and a functional or defensive type. The title must be non-empty.
		/// </summary>
		private bool ValidateState(UserReadGuard user)
		{
			if (CurrentState == null)
			{
				Log.Error("Current State is NULL!");
				return false;
			}

			if (CurrentState.SceneObjectRef.IsNull)
			{
				Log.Error("SceneObject is NULL!");
				return false;
			}

			var sceneObject = CurrentState.SceneObjectRef.Get(user);

			if (!sceneObject.IsBuilding || sceneObject.MaxLevel == 1)
			{
				Log.Error("Context using only for upgradable buildings!");
				return false;
			}

			if (!sceneObject.Type.BuildingInfo.IsFunctional && !sceneObject.Type.BuildingInfo.IsDefensive)
			{
				Log.Error("Context using only for functional or defensive buildings!");
				return false;
			}

			if (string.IsNullOrEmpty(CurrentState.TitleText))
			{
				Log.Error("TitleText is empty!");
				return false;
			}

			return true;
		}
	}
}
