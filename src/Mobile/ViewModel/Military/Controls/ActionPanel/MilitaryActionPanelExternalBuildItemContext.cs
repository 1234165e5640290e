/*
 * Drives an action-panel item for the external building under construction that finishes soonest.
 * Refresh reruns whenever the user's external buildings change; it selects the building and sets
 * its status and name, or clears the panel when none qualifies. When the status needs live
 * updates, the normalized refresh updates the timer, the progress and the boost state. The click
 * handlers and the boost command use the building and boost cost stored by these refreshes. A
 * finished boost marks the context dirty, so the item is rebuilt with the next building.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	using Core.Model;
	using Core.Model.Common;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common;
	using Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Core.Model.Gameplay.Shop.Commands;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Base.Forms.Boost;
	using Base.Forms.BuildingShop;
	using Base.Helpers;
	using Helpers;
	using Forms.ExternalBuildings;
	using System.Linq;
	using Assets.Core.ViewModel.Common.Misc;
	using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

	public class MilitaryActionPanelExternalBuildItemContext : RefreshableContext
	{
		public readonly IntProperty			Status				= new IntProperty();
		public readonly StringProperty		Name				= new StringProperty();
		public readonly IntProperty			BuildingTypeId		= new IntProperty();
		public readonly BoolProperty		IsBuilderAvailable	= new BoolProperty();
		public readonly BoolProperty		IsBuilderBusy		= new BoolProperty();
		public readonly StringProperty		TimeLeft			= new StringProperty();
		public readonly FloatProperty		Progress			= new FloatProperty();
		public readonly IntProperty			BoostType			= new IntProperty();
		public readonly IntProperty			RequiredUserLevel	= new IntProperty();
		public readonly BoolProperty		BoostsEnabled		= new BoolProperty();
		public readonly StringProperty		BoostText			= new StringProperty();
		public readonly BoolProperty		FreeBoost			= new BoolProperty();
		public readonly BoolProperty		ForceBoost			= new BoolProperty();
		public readonly StringProperty		BoostCost			= new StringProperty();

		private ExternalBuilding			_building;
		private Resources					_boostCost;

		//---------------------------------------------------------------------------
		protected override void	Initialize(UserReadGuard user)
		{
			// RequiredUserLevel is set only when buildings are enabled, to the first slot unlock
			// level; otherwise it keeps its default for the builder check in Refresh.
			if (AppModel.Settings.Features.ExternalSlots.BuildingsEnabled)
				RequiredUserLevel.Set(AppModel.Settings.Features.ExternalSlots.SlotUnlockLevels.First());
			BoostsEnabled.Set(AppModel.Settings.Features.ExternalSlots.ExternalBuildingInstantEnabled);
		}
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!AppModel.Settings.Features.ExternalSlots.BuildingsEnabled)
				return;

			var buildings = user.ExternalBuildings.GetAllBuildings();
			if (buildings == null)
				return;

			// Buildings are sorted by time left, and the first one that is not broken, not
			// deploying and has a finish time is taken. With constructing buildings at 5 and 2
			// minutes left, the 2-minute one is chosen.
			_building = buildings.OrderBy(b => b.ConstructionInfo.LeftTime)
					.FirstOrDefault(b => !b.IsBroken && !b.IsDeploying && b.ConstructionInfo.ConstructionFinishTime.HasValue);
			IsBuilderAvailable.Set(user.Experience.Level >= RequiredUserLevel);
			BoostType.Set((int)BoostTypeId.InstantBuilding);
			if (_building != null)
			{
				var statusData = ExternalBuildingsHelper.UpdateStatus(_building);
				Status.Set(statusData.Status);
				IsBuilderBusy.Set(statusData.IsNeedSubscribe);
				BuildingTypeId.Set((int)_building.TypeId);
				// At level 1 or higher the localized name includes the current level and the level
				// count, for example 2 of 5 when LevelInfos has five entries; at level 0 only the
				// plain type name is shown.
				if (_building.ConstructionInfo.Level > 0)
					Name.SetLocalizedValue("controls-actionPanel-build-buildingName", _building.Type.Name, 
						_building.ConstructionInfo.Level, _building.Type.LevelInfos.Count);
				else
					Name.Set(_building.Type.Name);
				// The per-tick normalized refresh is enabled only when the status reports that it
				// needs live updates.
				if (statusData.IsNeedSubscribe)
					Subscriber.EnableOnNormalized(user);
			}
			else
			{
				// With no qualifying building, the item resets to an empty state and stops
				// per-tick updates.
				Status.Set((int)BuildingStatus.None);
				Subscriber.DisableOnNormalized();
				Name.Set(string.Empty);
				IsBuilderBusy.Set(false);
				Progress.Set(0.0f);
				TimeLeft.Set(string.Empty);
			}
		}

		protected override void	RefreshOnNormalized(UserReadGuard user)
		{
			// A missing finish time means construction is no longer running, so the context is
			// marked dirty for Refresh to reselect, and the timer is left unchanged.
			var constructionFinishTime = _building.ConstructionInfo.ConstructionFinishTime;
			if (constructionFinishTime == null)
			{
				MarkAsDirty();
				return;
			}
			// Time left is the finish time minus the normalized game time; for example, a finish
			// at 12:10 with a game time of 12:07 shows as three minutes in short format.
			var leftTime = _building.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time;
			TimeLeft.Set(FormatHelper.GetDateTimeString(new System.TimeSpan(leftTime.Ticks), DateFormatModes.Short));
			var progress = _building.ConstructionInfo.Progress;
			// Progress is held as a percentage and shown as a fraction, so 45 becomes 0.45.
			if (progress != null)
				Progress.Set(progress.Value / 100.0f);

			if (!BoostsEnabled)
				return;

			// The instant price is required from here on; a null price throws instead of showing a
			// boost.
			_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantExternalBuilding, _building.Id);
			if (_boostCost == null)
				throw new System.ArgumentNullException(string.Format("GetInstantObjectPrice returned null for external building id: {0}.", _building.Id));

			// A gold price of zero or less counts as a free boost.
			FreeBoost.Set(_boostCost.GoldMoney <= 0.0);
			if (!FreeBoost)
			{
				// A paid gold boost is forced only when the building is not broken and the user
				// has no time-boost items; otherwise the generic boost text is shown and the click
				// opens the boost form.
				ForceBoost.Set(!_building.IsBroken && !BoostsHelper.HasTimeBoostItems(user));
				if (ForceBoost)
				{
					_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantExternalBuilding, _building.Id);
					BoostCost.Set(_boostCost.GoldMoney);
				}
				else
					BoostText.SetLocalizedValue("forms-techInfo-boost");
			}
			else
				BoostText.SetLocalizedValue("forms-techInfo-freeBoost");
		}

		protected void			OnWorkerClick()
		{
			AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State 
			{
				TabToOpen = BuildingShopContext.Tabs.OutsideBuildings
			});
		}

		protected void			OnBuildingClick()
		{
			AppViewModel.Forms.Open(FormType.ExternalBuildingForm, new MilitaryExternalBuildingFormContext.State
			{
				TabToOpen		= MilitaryExternalBuildingFormContext.Tab.Info,
				Building		= _building
			});
		}

		protected void			OnBoostButtonClick()
		{
			// A free boost runs at once, a forced boost first validates the gold purchase and runs
			// the command on confirmation, and any other case opens the boost form for the
			// building.
			if (FreeBoost)
				ExecuteBoostCmd();
			else if (ForceBoost)
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price			= _boostCost,
					OnOkCallback	= ExecuteBoostCmd
				});
			else
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_building.Id));
		}

		private void				ExecuteBoostCmd()
		{
			var cmd = new BuyExternalBuildingBoostCmd(_building.Id, false);
			// Marking the context dirty when the command finishes makes Refresh pick the next
			// building in construction.
			cmd.IfFinished(MarkAsDirty);
			cmd.Execute();
		}
	}
}
