/*
 * Shows a resource building's local storage: the current amount, the storage limit at this level
 * and the next one, the fill fraction and the time left until it is full. It also lets the player
 * collect. Set marks the context dirty. Refresh does a full update and adds the limits.
 * RefreshOnNormalized fires on normalization ticks and updates only the amount-related values.
 * RefreshProperties stores the level info in _buildingLevelInfo, which Refresh then reads.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
	public class BuildingResPerfomanceContext : RefreshableContext
	{
		public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
		public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
		public readonly BoolProperty NextLevelStorageLimitVisibility = new BoolProperty();
		public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
		public readonly ResourcesContext CurrResAmount = new ResourcesContext();
		public readonly DoubleProperty StoragePercent = new DoubleProperty();
		public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
		public readonly BoolProperty IsStorageFull = new BoolProperty();
		public readonly StringProperty ProducedResources = new StringProperty();
		public readonly BoolProperty IsSteelResource = new BoolProperty();
		public readonly IntProperty ResourceId = new IntProperty();
		
		private UserRef<SceneObject> _sceneObjectRef;
		/// <summary>
		/// Last shown amount, truncated to int; a value of 0 blocks collection.
		/// </summary>
		private int _storageValue;
		private BuildingLevelInfo _buildingLevelInfo;
		
		public BuildingResPerfomanceContext()
		{
		}
		
		public void Set(UserRef<SceneObject> sceneObjectRef)
		{
			_sceneObjectRef = sceneObjectRef;
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Ticks arrive through RefreshOnNormalized until OnDisabled turns them off.
			Subscriber.EnableOnNormalized(user);
		}

		protected override void OnDisabled()
		{
			Subscriber.DisableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			SceneObject sceneObject = _sceneObjectRef.Get(user);
			RefreshProperties(sceneObject);
		}

		protected override void Refresh(UserReadGuard user)
		{
			var sceneObject = _sceneObjectRef.Get(user);
			// firstSet forces the storage values to be written even when storage is already full.
			RefreshProperties(sceneObject, true);
			
			if (sceneObject == null || _buildingLevelInfo == null || _buildingLevelInfo.LocalStorageLimit == null || _buildingLevelInfo.Resources == null)
				return;
			
			// A positive titanite limit sets the steel-resource flag.
			IsSteelResource.Set(_buildingLevelInfo.LocalStorageLimit.Titanite > 0);
			ResourceId.Set((int)user.Resources.GetResourceTypeId(_buildingLevelInfo.LocalStorageLimit));
			// The next-level limit is shown only when a next level exists (NextLevel > 0).
			NextLevelStorageLimitVisibility.Set(sceneObject.NextLevel > 0);

			if (_buildingLevelInfo == null)
				return;

			CurrLevelStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
			// A negative NextLevel means there is no next level, so only the current limit is set.
			if (sceneObject.NextLevel < 0)
				return;

			var levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(sceneObject.NextLevel);
			if (levelInfo == null)
				return;

			NextLevelStorageLimit.Set(levelInfo.LocalStorageLimit);
		}
		
		private void RefreshProperties(SceneObject sceneObject, bool firstSet = false)
		{
			if (sceneObject == null)
				return;

			// A building not yet built shows the storage of the level it is being built to.
			int level = !sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level;
			// Levels beyond the type's level table are skipped, and the previous level info is
			// kept.
			if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length)
				return;
			
			_buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
			// Once storage reaches the limit, ticks stop updating, so the display holds the full
			// state; the first refresh still writes it.
			if (_buildingLevelInfo == null
				|| sceneObject.BuildingInfo.LocalStorage == null
				|| _buildingLevelInfo.LocalStorageLimit == null
				|| (sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit) && !firstSet))
				return;

			ResStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
			CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
			ProducedResources.Set($"{(long) sceneObject.BuildingInfo.LocalStorage.GetAny()} / {_buildingLevelInfo.LocalStorageLimit.GetAny()}");
			
			TimeSpan localTimeSpan = sceneObject.GetLocalStorageFullTime();

			string timeSpanStr = FormatHelper.GetDateTimeString(localTimeSpan, DateFormatModes.Full, false, false, false);
			string localizeStr = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");

			// A zero fill time means storage is full, so the localized "full" text replaces the
			// time.
			LeftTimeToFillStorage.Set(!localTimeSpan.Equals(TimeSpan.Zero) ? timeSpanStr : localizeStr);
			IsStorageFull.Set(localTimeSpan == TimeSpan.Zero);

			// Fraction of the limit that is filled: the amount divided by the limit.
			StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / _buildingLevelInfo.LocalStorageLimit.GetAny());
			_storageValue = (int) sceneObject.BuildingInfo.LocalStorage.GetAny();
		}
	
		public void OnCollectResources()
		{
			// Nothing is collected if the last refresh saw an empty storage.
			if (_storageValue == 0)
				return;

			// Collecting changes the user, so it runs under an edit guard that is released when
			// the block ends.
			using (UserEditGuard userGuard = AppModel.EditUser())
			{
				userGuard.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(userGuard));
			}
		}
	}
}
