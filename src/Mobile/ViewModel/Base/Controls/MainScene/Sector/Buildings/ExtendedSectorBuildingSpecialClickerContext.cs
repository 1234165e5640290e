/*
 * Drives the badge and icon state shown over a sector building's special clicker, chosen by its
 * CurrentType. The UpdateClickers override sends control to one per-kind updater, which fills
 * ClickerVisibility, CounterIndicatorValue and CounterIndicatorVisibility from the user model. It
 * then publishes ClickerIconIndex and a counter icon index, which only the hospital updater can
 * change. The click handlers open forms, except that a hospital click whose healing has already
 * finished ends that healing instead.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	using System.Linq;
	using Core.Model;
	using Core.Model.Common.Collections;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common.SceneObjectTypes;
	using Core.Model.Gameplay.Common.SceneObjects;
	using Core.Model.Gameplay.Raids;
	using Core.Model.Gameplay.Shop.BlackMarket.Commands;
	using Core.Model.Gameplay.Troops;
	using Core.Model.Gameplay.Units;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.ScientificCenter;
	using Helpers.TroopsHelpers;

	internal class ExtendedSectorBuildingSpecialClickerContext : SectorBuildingSpecialClickerContext
	{
		public readonly BoolProperty ClickerVisibility = new BoolProperty();
		public readonly IntProperty ClickerIconIndex = new IntProperty();
		public readonly IntProperty CounterIconIndex = new IntProperty();
		public readonly LongProperty CounterIndicatorValue = new LongProperty();
		public readonly BoolProperty CounterIndicatorVisibility = new BoolProperty();

		public ExtendedSectorBuildingSpecialClickerContext()
		{
		}

		protected override void UpdateClickers(UserReadGuard user, SceneObject so)
		{
			// The counter icon defaults to the clicker type's own index. A CurrentType with no
			// case below leaves visibility and counter values as the previous update set them and
			// only refreshes the icon indices.
			var counterIconIndex = (int)CurrentType;

			switch (CurrentType)
			{
				case SpecialClickerType.ResearchCenter:
					this.UpdateResearchCenterClicker(user);
					break;
				case SpecialClickerType.Hospital:
					counterIconIndex = this.UpdateHospitalClicker(user);
					break;
				case SpecialClickerType.CommandCenter:
					this.UpdateCommandCenterClicker(user);
					break;
				case SpecialClickerType.Bunker:
					this.UpdateBunkerClicker(user);
					break;
				case SpecialClickerType.Gate:
					this.UpdateGateClicker(user);
					break;
				case SpecialClickerType.Radar:
					this.UpdateRadarClicker(user, so);
					break;
				case SpecialClickerType.LogisticCenter:
					this.UpdateLogisticCenterClicker(user);
					break;
			}

			this.ClickerIconIndex.Set((int)this.CurrentType);
			this.CounterIconIndex.Set(counterIconIndex);
		}

		private void UpdateLogisticCenterClicker(UserReadGuard user)
		{
			// This must run first, because the visibility below reads the three flags that it
			// fills.
			this.SetLogisticCenterClicker(user);

			// The clicker shows if any one of the three flags is set, and this building never
			// shows a counter.
			this.ClickerVisibility.Set(this.GiftsToSendVisiility.Value || this.FreeGiftsVisiility.Value || this.FBNotDisconnected.Value);

			this.CounterIndicatorVisibility.Set(false);
		}

		private void UpdateResearchCenterClicker(UserReadGuard user)
		{
			// The clicker shows only while no technology is being researched and at least one is
			// still left to research.
			this.ClickerVisibility.Set(!user.Technologies.IsTechnologyInProgress() && !user.Technologies.AllTechnologiesResearched);
			this.CounterIndicatorVisibility.Set(false);
		}

		protected virtual int UpdateHospitalClicker(UserReadGuard user)
		{
			// The counter shows the total losses count, while the icon and visibility below depend
			// on FreeLosses, so the two can disagree.
			var freeLossesAmount = user.Troops.GetTotalTroopsLossesCount();
			this.CounterIndicatorValue.Set(freeLossesAmount);
			this.CounterIndicatorVisibility.Set(freeLossesAmount > 0);

			var hasNoFreeLosses = user.Troops.FreeLosses.IsNullOrEmpty();

			this.ClickerVisibility.Set(this.GetHospitalClickerVisibility(user));

			// With pending free losses, the icon index steps back by one. For example, a
			// CurrentType value of 5 yields counter icon 4 when FreeLosses has entries, and 5 when
			// it is null or empty.
			return hasNoFreeLosses ? (int)this.CurrentType : (int)this.CurrentType - 1;
		}

		protected virtual bool GetHospitalClickerVisibility(UserReadGuard user)
		{
			var hasNoFreeLosses = user.Troops.FreeLosses.IsNullOrEmpty();
			var isHealing = TroopsHelper.IsHealing(user);

			// The clicker shows when there is anything to heal or a healing is running.
			return !hasNoFreeLosses || isHealing;
		}

		private void UpdateCommandCenterClicker(UserReadGuard user)
		{
			this.ClickerVisibility.Set(false);
			// The counter sums ally troops in the sector and the capacity of the user's own
			// troops. It is always visible, even at zero.
			this.CounterIndicatorValue.Set(user.Units.GetAllyTroopsInSectorAmount() + user.Troops.Get().Capacity());
			this.CounterIndicatorVisibility.Set(true);
		}

		private void UpdateRadarClicker(UserReadGuard user, SceneObject so)
		{
			int raidLocationsCount = 0;

			int availableMinesCount = Helpers.LocationsHelper.GetMineCount(user);

			// Raid locations are counted only for the industrial radar. Other radars count mines alone, and
			// their badge stays hidden. It also stays hidden until the building is built.
			bool hasRaidLocations = so.TypeId == BuildingTypeId.BuildingIdIndustrialRadar && (user.Raids.Locations != null || availableMinesCount != 0);

			// An industrial radar with null Locations and zero mines keeps a zero counter and a
			// hidden badge.
			if (hasRaidLocations)
			{
				raidLocationsCount = Helpers.LocationsHelper.GetRaidLocationsCount(user);
			}

			this.ClickerVisibility.Set(false);
			this.CounterIndicatorValue.Set(raidLocationsCount + availableMinesCount);
			this.CounterIndicatorVisibility.Set(hasRaidLocations && so.IsBuilt);
		}

		private void UpdateBunkerClicker(UserReadGuard user)
		{
			this.ClickerVisibility.Set(false);
			// The bunker counter stays visible even when no troops are inside.
			this.CounterIndicatorValue.Set(user.Units.GetTroopsInBunkerAmount());
			this.CounterIndicatorVisibility.Set(true);
		}

		private void UpdateGateClicker(UserReadGuard user)
		{
			this.ClickerVisibility.Set(false);
			// The gate counter shows the sector's defence value and is always visible.
			this.CounterIndicatorValue.Set(user.Sector.GetSectorDefence());
			this.CounterIndicatorVisibility.Set(true);
		}
		
		public void OnHospitalClick()
		{
			// The read guard is disposed before any form is opened.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var hillingTimeFinish = TroopsHelper.GetHealingTimeFinish(user);

				// A null finish time means there is nothing to finish, so the form opens. A finish
				// time already behind the normalized time ends the first Healing entry and returns
				// without opening the form.
				if (hillingTimeFinish != null)
				{
					if ((hillingTimeFinish.Value - user.Normalization.Time).TotalMilliseconds < 0)
					{
						var healingId = user.Troops.Healing.First().Id;
						new EndHealingCmd(healingId).Execute();
						return;
					}
				}
			}

			AppViewModel.Forms.Open(FormType.HospitalForm);
		}
		
		public void OnResearchCenterClick()
		{
			AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree1, });
		}

		public void OnConsulateClick()
		{
			// The consulate click opens the same form and tab as the research center click.
			AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree1, });
		}
	}
}
