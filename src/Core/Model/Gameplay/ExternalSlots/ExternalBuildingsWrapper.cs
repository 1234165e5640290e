/*
 * Changes a user's external slots, external buildings and their bonus factories: it allocates and
 * removes slots, adds buildings with a timed first construction, hides and restores buildings, and
 * moves screws and resources for prices. Construction and bonus runs are stored as start and
 * finish times built from GameData.NormalizationTime through Normalizer.NormalizeTime. A pause
 * turns the remaining span into a left-time value and clears the finish time. A resume adds that
 * span back onto the normalization time. The normalization events in this document call
 * UpdateBonuses, UpdateBonusFactory, ProduceBonus and TryStartPausedConstruction as timers finish.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots
{
	using Assets.Core.Model.Common.Collections;
	using Assets.Core.Model.Common.Settings;
	using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
	using Assets.Core.Model.Gameplay.ExternalSlots.Normalization;
	using Assets.Core.Model.Gameplay.Map;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Quests.Completions;
	using Assets.Core.Model.Gameplay.Users;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	public class ExternalBuildingsWrapper : ExternalBuildingsWrapperReadOnly
	{
		#region Constructor

		public ExternalBuildingsWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
		{
		}

		#endregion

		public void UpdateBonuses(ExternalBuilding building)
		{
			// Level 0 means the first construction has not finished, so no prize level info exists
			// yet; UpdateBonusFactory would index LevelInfos[-1].
			bool lvl0Building = building.ConstructionInfo.Level == 0;
			if (lvl0Building)
			{
				return;
			}

			UpdateBonusFactory(building);
		}

		/// <summary>
		/// Steps run in priority order and each one returns: reset when hidden, pause when broken
		/// and running, stop at the production limit, resume a paused run unless still broken, keep a
		/// running one, else start a new run. A new run needs Level &gt;= 1.
		/// </summary>
		public void UpdateBonusFactory(ExternalBuilding building)
		{
			BonusConstructionInfo bonusInfo = GetFactoryConstructionInfo(building);
			// A null info leaves nothing to schedule.
			if (bonusInfo == null)
			{
				return;
			}

			// reset paused factory on building hide
			bool noSlot = building.SlotId == null;
			if (noSlot)
			{
				ResetFactory(building);
				return; // factory is reseted, there is nothing more to do now
			}

			// pause factory
			bool shouldPauseFactory = building.IsBroken && bonusInfo.FinishTime != null;
			if (shouldPauseFactory)
			{
				// The remaining span is measured against wall-clock UtcNow. Clearing FinishTime
				// hides the run from GetNextBuildingPrizeFinished, which skips null finish times.
				bonusInfo.LeftTime = bonusInfo.FinishTime - DateTime.UtcNow;
				bonusInfo.FinishTime = null;
				return; // factory is paused, there is nothing more to do now
			}

			// restart factory
			bool limitReached = building.BonusProductionLimitReached();
			// At the limit, neither a paused run nor a new run is started.
			if (limitReached)
			{
				return;
			}

			// paused => start
			if (bonusInfo.LeftTime != null)
			{
				if (building.IsBroken)
				{
					return; // factory stays paused while the building is broken
				}

				// For example, LeftTime of 15 minutes gives FinishTime =
				// NormalizeTime(NormalizationTime + 15 min). StartTime keeps its value from the
				// original run.
				bonusInfo.FinishTime = Normalizer.NormalizeTime(GameData.NormalizationTime.AddTicks(bonusInfo.LeftTime.Value.Ticks));
				bonusInfo.LeftTime = null;
				return; // factory is started, there is nothing more to do now
			}

			// if in progress => return
			bool inProgress = bonusInfo.FinishTime != null;
			if (inProgress)
			{
				return;
			}

			// clear => start
			ExternalBuildingPrizeBonus prizeBonus = building.Type.LevelInfos[building.ConstructionInfo.Level - 1].PrizeBonus;
			long constructionTimeTicks = TimeSpan.FromMinutes(prizeBonus.ConstructionMinutes).Ticks;

			bonusInfo.StartTime = GameData.NormalizationTime;
			bonusInfo.FinishTime = Normalizer.NormalizeTime(GameData.NormalizationTime.AddTicks(constructionTimeTicks));
		}

		public void ResetFactory(ExternalBuilding building)
		{
			if (building.IsScrewsFactory)
			{
				building.ScrewsFactory.ResetFactory();
			}

			if (building.IsUserPrizeFactory)
			{
				building.UserPrizeFactory.ResetFactory();
			}
		}

		public void ProduceBonus(ExternalBuilding building, ExternalBuildingPrizeBonus prizeBonus)
		{
			if (building.IsScrewsFactory)
			{
				building.ScrewsFactory.AddBonus(prizeBonus);
			}

			if (building.IsUserPrizeFactory)
			{
				building.UserPrizeFactory.AddBonus(prizeBonus);
			}
		}

		public void AddScrews(double screws)
		{
			ExternalSlotsSettings settings = AppModel.Settings.Features.ExternalSlots;
			// Returns quietly when the feature is off or no data is loaded.
			if (!settings.BuildingsEnabled ||
				!HasData)
			{
				return;
			}

			// add screws
			double screwsLimit = GetCommandCenterScrewsLimit();
			BuildingsData.Screws += screws;
			// Clamps to the command center limit: with limit 100, balance 90 and 25 added, 115
			// becomes 100.
			if (BuildingsData.Screws > screwsLimit)
			{
				BuildingsData.Screws = screwsLimit;
			}
		}

		public ExternalSlot AllocateSlot(MapPos pos, ExternalSlotKindId kindId)
		{
			// The post-increment uses the current counter as the id and then advances it, so
			// NextSlotId 7 yields slot 7 and leaves 8.
			ExternalSlot slot = new ExternalSlot
			{
				Id = ExternalSlotsData.NextSlotId++,
				KindId = kindId,
				Pos = pos
			};
			AddSlot(slot);

			return slot;
		}

		public void AddSlot(ExternalSlot slot)
		{
			if (!HasData)
			{
				return;
			}

			// Ignoring a duplicate id keeps slot ids unique, which RemoveSlot's SingleOrDefault
			// needs, since it throws on more than one match.
			ExternalSlot existingSlot = ExternalSlotsData.Slots.FirstOrDefault(x => x.Id == slot.Id);
			if (existingSlot != null)
			{
				return; // slot with given localId already exists, nothing to do
			}

			ExternalSlotsData.Slots.Add(slot);
		}

		public void RemoveSlot(int? slotId)
		{
			if (!HasData ||
				slotId == null)
			{
				return;
			}

			ExternalSlot slot = ExternalSlotsData.Slots.SingleOrDefault(x => x.Id == slotId && slotId != null);
			if (slot == null)
			{
				return;
			}

			ExternalSlotsData.Slots.Remove(slot);
		}

		public ExternalBuilding AddBuilding(ExternalBuildingTypeId typeId, int slotId)
		{
			if (!HasData)
			{
				return null;
			}

			// The building id comes from NextBuildingId with the same post-increment rule as slot
			// ids.
			ExternalBuilding building = new ExternalBuilding(typeId, slotId, BuildingsData.NextBuildingId++);

			// A new building always times its first construction from LevelInfos[0].
			long constructionTimeTicks = TimeSpan.FromMinutes(building.Type.LevelInfos[0].ConstructionMinutes).Ticks;
			building.ConstructionInfo.ConstructionStartTime = GameData.NormalizationTime;
			building.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(GameData.NormalizationTime.AddTicks(constructionTimeTicks));

			BuildingsData.Buildings.Add(building);
			return building;
		}

		public void RemoveBuidling(ExternalBuilding building)
		{
			// Removes only the building; its slot is left in place.
			BuildingsData.Buildings.Remove(building);
		}

		public void HideBuilding(ExternalBuilding building)
		{
			// RemoveSlot must run before SlotId is cleared. Clearing the flags first makes
			// PauseConstructionIfNeeded save the remaining time of any running construction. The
			// null SlotId then makes UpdateBonuses reset the factory.
			RemoveSlot(building.SlotId);
			building.IsBroken = false;
			building.IsDeploying = false;
			building.SlotId = null;
			PauseConstructionIfNeeded(building);
			UpdateBonuses(building);
		}

		public void UndoHide(ExternalBuildingUndoState undoState)
		{
			ExternalBuilding building = undoState.Building;
			// Re-adds the saved slot object; AddSlot skips it if that id is already present.
			AddSlot(undoState.Slot);
			building.IsBroken = undoState.WasBroken;
			building.IsDeploying = undoState.WasDeploying;
			building.SlotId = undoState.Slot.Id;
			// Only the finish time is restored; the start time stays null from the pause.
			UndoPauseConstruction(building);
			UpdateBonuses(building);
		}

		/// <summary>
		/// Starts paused (ie. hidden) construction of an external building. Only one such building can be started at a time.
		/// </summary>
		public void TryStartPausedConstruction()
		{
			List<ExternalBuilding> buildings = GetAllBuildings();
			if (buildings.IsNullOrEmpty())
			{
				return;
			}

			// do nothing if construction is in progress
			bool constructionInProgress = IsConstructionInProgress();
			if (constructionInProgress)
			{
				return;
			}

			// get paused (ie. hidden) building
			ExternalBuilding building = buildings.FirstOrDefault(x => x.ConstructionLeftTime != null && x.SlotId != null && !x.IsBroken && !x.IsDeploying);
			if (building == null)
			{
				return;
			}

			// start it
			DateTime constructionFinishTime = Normalizer.NormalizeTime(GameData.NormalizationTime.AddTicks(building.ConstructionLeftTime.Value.Ticks));
			// Level 0 and Level 1 both read LevelInfos[0]; Level 3 reads LevelInfos[2].
			int bravoLevel = building.ConstructionInfo.Level != 0 ? building.ConstructionInfo.Level - 1 : 0;
			double constructionMinutes = building.Type.LevelInfos[bravoLevel].ConstructionMinutes;
			
			// The start is placed a full construction span before the finish: 10 minutes left of a
			// 30-minute build puts the start 20 minutes before the normalization time.
			building.ConstructionInfo.ConstructionStartTime = constructionFinishTime.Subtract(TimeSpan.FromMinutes(constructionMinutes));
			building.ConstructionInfo.ConstructionFinishTime = constructionFinishTime;
			building.ConstructionLeftTime = null;
		}

		private void PauseConstructionIfNeeded(ExternalBuilding building)
		{
			if (building == null ||
				building.ConstructionInfo.ConstructionFinishTime == null)
			{
				return;
			}

			// For a repair or deploy, no remaining time is saved; its times are just cleared.
			if (!building.IsBroken &&
				!building.IsDeploying)
			{
				building.ConstructionLeftTime = building.ConstructionInfo.ConstructionFinishTime - DateTime.UtcNow;
			}

			building.ConstructionInfo.ConstructionFinishTime = null;
			building.ConstructionInfo.ConstructionStartTime = null;
		}

		private void UndoPauseConstruction(ExternalBuilding building)
		{
			if (building == null ||
				building.ConstructionLeftTime == null)
			{
				return;
			}

			DateTime constructionFinishTime = Normalizer.NormalizeTime(GameData.NormalizationTime.AddTicks(building.ConstructionLeftTime.Value.Ticks));
			building.ConstructionInfo.ConstructionFinishTime = constructionFinishTime;
			building.ConstructionLeftTime = null;
		}

		public void SubstractPrice(ExternalBuildingPrice price)
		{
			// Resources and screws are taken from the same price.
			Resources.Substract(price.Resources);
			SubstractScrews(price.Screws);
		}

		public void SubstractScrews(double screws)
		{
			// Unlike AddScrews, no clamp is applied.
			BuildingsData.Screws -= screws;
		}

		public void RefundPrice(ExternalBuildingPrice price)
		{
			Resources.Add(price.Resources);
			AddScrews(price.Screws);
		}
	}
}
