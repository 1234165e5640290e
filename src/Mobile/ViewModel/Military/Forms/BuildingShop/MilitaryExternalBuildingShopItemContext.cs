/*
 * Fills one shop list entry for an external building type. Set copies the type's name,
 * description, required level and lock state into bindable properties, plus the status, level and
 * progress of the user's building of that type when one is given. While construction is running it
 * subscribes to normalization ticks, and RefreshOnNormalized updates the remaining-time text until
 * the finish time is cleared, then recomputes status and unsubscribes. Set must run before any
 * refresh, because the refresh reads the stored building and type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Helpers;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Military.Forms.BuildingShop
{
	//------------------------------------------------------------------------------
	public class MilitaryExternalBuildingShopItemContext : RefreshableContext, ISettableContext2<MilitaryExternalBuildingShopItemContext.Data>
	{
		//------------------------------------------------------------------------------
		private ExternalBuildingType _buildingType;
		/// <summary>
		/// Null when the user has no building of this type; the refresh and progress methods
		/// dereference it, so they depend on the subscription being enabled only from the non-null
		/// branch of Set.
		/// </summary>
		private ExternalBuilding _building;
		private ExternalBuildingTypeId _buildingTypeId;

		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty LevelRequired = new IntProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly IntProperty Status = new IntProperty();
		public readonly StringProperty ProgressText = new StringProperty();
		public readonly FloatProperty ProgressPercentValue = new FloatProperty();
		public readonly FloatProperty ProgressLeftTime = new FloatProperty();

		public readonly ExternalBuildingLevelBonusContext Bonus = new ExternalBuildingLevelBonusContext();

		//------------------------------------------------------------------------------
		public MilitaryExternalBuildingShopItemContext()
		{
		}

		//------------------------------------------------------------------------------
		public struct Data
		{
			public ExternalBuildingType BuildingType;
			public ExternalBuilding Building;
		}

		//------------------------------------------------------------------------------
		public void Set(UserReadGuard user, Data value)
		{
			_buildingType = value.BuildingType;

			_buildingTypeId = _buildingType.TypeId;
			BuildingTypeId.Set((int)_buildingTypeId);
			Name.Set(_buildingType.Name);
			Description.Set(_buildingType.Description);
			// Locked only while the user's level is below the requirement: level 4 against a
			// requirement of 5 is locked, level 5 is not.
			IsLocked.Set(user.Experience.Level < _buildingType.UserLevelRequired);
			LevelRequired.Set(_buildingType.UserLevelRequired);

			// Drops any subscription from a previous Set on this context; SetActiveProgressInfo
			// turns it back on only when the new building needs ticks.
			Subscriber.DisableOnNormalized();
			_building = value.Building;
			if (_building != null)
			{
				var statusData = ExternalBuildingsHelper.UpdateStatus(_building);
				if (statusData.IsNeedSubscribe)
				{
					SetActiveProgressInfo(user);
				}

				Status.Set(statusData.Status);
				Level.Set(_building.ConstructionInfo.Level);

				// Pending progress uses the building's stored left time rather than the clock, so
				// it needs no subscription.
				if ((int)Status == (int)BuildingStatus.Pending)
				{
					SetPendingProgressInfo();
				}
			}
			else
			{
				Status.Set((int)BuildingStatus.None);
			}

			if (!(bool)IsLocked)
			{
				// Shows the bonus of the current level, level minus one, clamped at 0: no building
				// or level 0 uses entry 0, level 3 uses entry 2. When locked, Bonus is not set and
				// keeps its previous content.
				Bonus.Set(_buildingType.LevelInfos[_building == null || _building.ConstructionInfo.Level <= 0
					? 0
					: _building.ConstructionInfo.Level - 1]);
			}
		}

		//------------------------------------------------------------------------------
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (_building.ConstructionInfo.ConstructionFinishTime != null)
			{
				// Remaining time is the finish time minus the user's normalized time, formatted in
				// short form.
				var leftSeconds = (_building.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time).TotalSeconds;
				ProgressText.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(leftSeconds), DateFormatModes.Short));
			}
			else
			{
				// A cleared finish time means construction ended, so the text is emptied, status
				// is recomputed and ticks stop.
				ProgressText.Set(string.Empty);
				Status.Set(ExternalBuildingsHelper.UpdateStatus(_building).Status);
				Subscriber.DisableOnNormalized();
			}
		}

		//------------------------------------------------------------------------------
		private void SetActiveProgressInfo(UserReadGuard user)
		{
			// Both times are needed for the fraction; without them the method logs, does not
			// subscribe and leaves the progress properties unchanged.
			if (_building.ConstructionInfo.ConstructionFinishTime == null || _building.ConstructionInfo.ConstructionStartTime == null)
			{
				_log.Error("Building has no finish or start time.");
				return;
			}

			Subscriber.EnableOnNormalized();

			float max;
			float current;

			var leftTime = _building.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time;
			current = (float)leftTime.TotalSeconds;
			max = (float)(_building.ConstructionInfo.ConstructionFinishTime.Value -
			              _building.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

			// Elapsed fraction: a 600 s build with 150 s left gives 1 - 150/600 = 0.75.
			ProgressPercentValue.Set(1 - (current / max));
			ProgressLeftTime.Set(current);
			ProgressText.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(current), DateFormatModes.Short));
		}

		//------------------------------------------------------------------------------
		private void SetPendingProgressInfo()
		{
			if (_building.ConstructionLeftTime == null)
			{
				return;
			}

			var current = (float)_building.ConstructionLeftTime.Value.TotalSeconds;
			// Total duration comes from the level table at the current level, not level minus one
			// as for Bonus, in minutes converted to seconds: 10 minutes is 600 s, so 240 s left
			// gives 0.6.
			var max = (float)_buildingType.LevelInfos[_building.ConstructionInfo.Level].ConstructionMinutes * 60f;
			ProgressPercentValue.Set(1 - (current / max));

			// Shows a localized pending label instead of a time.
			ProgressText.SetLocalizedValue("forms-externalBuilding-infoTab-pendingProgress");
		}

		//------------------------------------------------------------------------------
		protected void OnOpenCallback()
		{
			// Opens the building form with the stored building and type; the building can be null
			// when none exists.
			AppViewModel.Forms.Open(FormType.ExternalBuildingForm,
				new MilitaryExternalBuildingFormContext.State
				{
					Building = _building,
					BuildingType = _buildingType
				});
		}

		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
