/*
 * Gives write access to a user's troop data on top of the read-only wrapper: missile storage, loss
 * lists, a healing queue and the troop counts. Healing entries get increasing ids and start one at
 * a time, and each add or start has an undo. Troop additions and removals go through ChangeTroops,
 * which splits the change between the sector's troops and the bunker unit and then enqueues
 * OnTroopsChanged. RemoveTroops sets the shared _removing flag around that call, so ChangeTroops
 * draws from the bunker before the sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Units
{
	public class TroopsWrapper : TroopsWrapperReadOnly
	{
		public TroopsWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
		{
			FactoryWrapper = new TroopsFactoryWrapper(user, this, userWrapper);
		}

		public TroopsFactoryWrapper Factory
		{
			get { return FactoryWrapper; }
		}

		public Troops.Troops MissileStorage
		{
			get { return TroopsData.MissileStorage; }
			set { TroopsData.MissileStorage = value; }
		}

		public List<TroopsLosses> Losses
		{
			get { return base.Losses; }
			set { TroopsData.TroopsLosses = value; }
		}

		public List<TroopsLosses> FreeLosses
		{
			get { return base.FreeLosses; }
			set { TroopsData.FreeTroopsLosses = value; }
		}

		public List<TroopsLosses> MassacreTroopsLosses
		{
			get { return base.MassacreTroopsLosses; }
			set { TroopsData.MassacreTroopsLosses = value; }
		}

		/// <summary>
		/// Creates the healing list on first use and takes each entry's id from
		/// NextHealingTroopsId, so ids rise in the order entries are added.
		/// </summary>
		public TroopsHealing AddHealing(Troops.Troops troops)
		{
			if (TroopsData.HealingTroops == null)
				TroopsData.HealingTroops = new List<TroopsHealing>();
			var list = TroopsData.HealingTroops;
			var healing = new TroopsHealing { Id = TroopsData.NextHealingTroopsId++, Troops = troops };
			list.Add(healing);
			return healing;
		}

		/// <summary>
		/// Only the most recently added entry can be undone: its id must equal NextHealingTroopsId
		/// - 1, otherwise this throws. Rolling the counter back lets the next AddHealing reuse that
		/// id.
		/// </summary>
		public void UndoAddHealing(TroopsHealing healing)
		{
			var index = TroopsData.NextHealingTroopsId - 1;
			if (healing.Id != index)
				throw new InvalidOperationException();
			TroopsData.NextHealingTroopsId = index;
			if (!TroopsData.HealingTroops.Remove(healing))
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Only one healing runs at a time: this returns null if any entry already has
		/// ConstructionInfo, or if no entry is waiting. Otherwise the first waiting entry in list
		/// order starts now and finishes after GetHealingTime for its troops.
		/// </summary>
		public TroopsHealing StartHealing()
		{
			var now = DateTime.UtcNow;
			if (TroopsData.HealingTroops.Exists(h => h.ConstructionInfo != null))
				return null;
			var healing = TroopsData.HealingTroops.Find(h => h.ConstructionInfo == null);
			if (healing == null)
				return null;
			var time = GetHealingTime(healing.Troops);
			healing.ConstructionInfo = new ConstructionObjInfo
			{
				ConstructionStartTime = now,
				ConstructionFinishTime = now.Add(time),
			};
			return healing;
		}

		/// <summary>
		/// With ConstructionInfo cleared, the entry is waiting again and the next StartHealing can
		/// pick it.
		/// </summary>
		public void UndoStartHealing(TroopsHealing started)
		{
			started.ConstructionInfo = null;
		}

		public void AddSectorTroops(Troops.Troops troops)
		{
			TroopsData.Troops.AddTroops(troops);
			OnTroopsChanged.Enqueue();
		}

		public void RemoveSectorTroops(Troops.Troops troops)
		{
			TroopsData.Troops.RemoveTroops(troops);
			OnTroopsChanged.Enqueue();
		}

		public void AddTroops(int typeId, long count, bool bunkerAllowed = true)
		{
			AddTroops(Troops.Troops.From(typeId, count), bunkerAllowed);
		}

		public void AddTroops(Troops.Troops troops, bool bunkerAllowed = true)
		{
			ChangeTroops(troops, (changed, added) => changed.AddTroops(added), bunkerAllowed);
		}

		public void RemoveTroops(int typeId, long count, bool bunkerAllowed = true)
		{
			RemoveTroops(Troops.Troops.From(typeId, count), bunkerAllowed);
		}

		/// <summary>
		/// The finally block resets _removing even when the change throws, so later additions are
		/// not handled as removals.
		/// </summary>
		public void RemoveTroops(Troops.Troops troops, bool bunkerAllowed = true)
		{
			_removing = true;
			try
			{
				ChangeTroops(troops, (changed, removed) => changed.RemoveTroops(removed), bunkerAllowed);
			}
			finally
			{
				_removing = false;
			}
			// The bunker unit is looked up, created if absent, and removed again when it holds no
			// troops, so no empty bunker unit stays in the user's units.
			var inBunkerUnit = User.Units.FindOrCreateInBunkerUnit();
			if (inBunkerUnit.TroopsPayload.Troops.IsEmpty)
				User.Units.Remove(inBunkerUnit);
		}

		private bool _removing;

		/// <summary>
		/// Routes the change into the bunker unit when a bunker is active and allowed. Without a
		/// MaxHideTroopsPower limit everything goes in; with a limit the troops are split by power.
		/// Removal takes troops held in the bunker first.
		/// </summary>
		public void ChangeTroops(Troops.Troops troops, Action<Troops.Troops, Troops.Troops> changeFunc, bool bunkerAllowed)
		{
			var bunker = User.Sector.GetBuildingByType(BuildingTypeId.BuildingIdBunker);
			// A sector with no bunker keeps every troop outside.
			if (bunker == null)
			{
				changeFunc(TroopsData.Troops, troops);
				OnTroopsChanged.Enqueue();
				return;
			}
			var level = bunker.Level;
			var type = bunker.Type;
			var bunkerActive = User.Sector.HasActiveBunker();
			var levelInfo = type.BuildingInfo.GetLevelInfo(level);
			// With no power limit and an active, allowed bunker, the whole change goes to the
			// bunker unit, removals included. An inactive or disallowed bunker falls through to
			// the default change on the sector troops.
			if (levelInfo.MaxHideTroopsPower == null)
			{
				// no limit
				if (bunkerActive && bunkerAllowed)
				{
					var inBunkerUnit = User.Units.FindOrCreateInBunkerUnit();
					changeFunc(inBunkerUnit.TroopsPayload.Troops, troops);
					OnTroopsChanged.Enqueue();
					return;
				}
			}

			else
			{
				// limited capacity
				if (bunkerActive && bunkerAllowed)
				{
					// The space left is the limit minus the summed power of what the bunker unit
					// already holds. Example: a limit of 100 with 40 held leaves 60.
					var capacity = levelInfo.MaxHideTroopsPower.Value;
					var usedCapacity = 0d; // consider available space left in bunker
					var inBunkerUnit = User.Units.FindInBunkerUnit();
					if (inBunkerUnit != null)
						usedCapacity = inBunkerUnit.TroopsPayload.Troops.CountByType.Sum(t => GetPureTroopPower(t.Key) * t.Value);
					var remainingCapacity = capacity - usedCapacity;

					var partition = new Troops.Troops();
					var remaining = new Troops.Troops();
					foreach (var kvp in troops.CountByType)
					{
						var typeId = kvp.Key;
						var count = kvp.Value;
						var unitPower = GetPureTroopPower(typeId);
						// A removal ignores capacity: for each type it takes min(count, held) from
						// the bunker and the rest from the sector. Example: removing 5 with 3 held
						// takes 3 from the bunker and 2 from the sector.
						if (_removing)
						{
							var held = inBunkerUnit == null ? 0 : inBunkerUnit.TroopsPayload.Troops.CountByType.Where(t => t.Key == typeId).Sum(t => t.Value);
							var fromBunker = Math.Min(count, held);
							partition.AddTroops(typeId, fromBunker);
							remaining.AddTroops(typeId, count - fromBunker);
							continue;
						}
						// Types fill in the order CountByType yields them. Continuing with 60
						// left: 4 troops of power 10 cost 40 < 60, so all go in and 20 remain.
						// Then 10 troops of power 3 cost 30, not below 20, so floor(20 / 3) = 6 go
						// in, 4 stay outside and 2 remain.
						if (unitPower * count < remainingCapacity)
						{
							// full part of unit type
							partition.AddTroops(typeId, count);
							remainingCapacity -= unitPower * count;
						}
						else
						{
							// partial part of unit type
							var typeCountForStation = (long)(remainingCapacity / unitPower);
							var typeCountLeft = count - typeCountForStation;
							partition.AddTroops(typeId, typeCountForStation);
							remaining.AddTroops(typeId, typeCountLeft);
							remainingCapacity -= typeCountForStation*unitPower;
						}
					}

					// The lookup is repeated with creation because the unit found above may have
					// been null. The bunker part is applied first, then the rest to the sector
					// troops.
					var _inBunkerUnit = User.Units.FindOrCreateInBunkerUnit();
					changeFunc(_inBunkerUnit.TroopsPayload.Troops, partition);
					changeFunc(TroopsData.Troops, remaining);

					OnTroopsChanged.Enqueue();
					return;
				}
			}

			// default change
			changeFunc(TroopsData.Troops, troops);
			OnTroopsChanged.Enqueue();
		}
	}
}
