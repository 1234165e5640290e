/*
 * Lists the emitter towers held by the alliance named in State.AllianceId. Refresh picks one of
 * two paths. For the user's own alliance, it loads the occupied towers from the server once per
 * enabling and then builds the list from the user's cached locations. For any other alliance, it
 * filters the cached location notes by occupant alliance. Both paths sort the towers and pass them
 * to virtual setters, which subclasses may override.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Alliances;
	using Assets.Core.Model.Gameplay.Alliances.Help.Data;
	using Assets.Core.Model.Gameplay.Locations;
	using Assets.Core.Model.Gameplay.Locations.Notes;
	using Assets.Core.Model.Gameplay.Units;
	using Assets.Core.Model.Network.GameServer;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Mobile.ViewModel.Base.Forms.Emitters;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	public abstract class AllianceEmittersContext : FormContext<AllianceEmittersContext.State>
	{
		public class State
		{
			public long AllianceId;
		}

		public readonly ContextList<EmittersListItemContext> Emitters = new ContextList<EmittersListItemContext>();
		public readonly BoolProperty IsLoading = new BoolProperty(false);
		public readonly BoolProperty EnemyNotHasEmitters = new BoolProperty();
		public readonly BoolProperty ShowList = new BoolProperty();
		public readonly BoolProperty ShowNewbieInfo = new BoolProperty();

		/// <summary>
		/// OnEnabled sets this flag, which asks for one server fetch of the alliance's own towers.
		/// </summary>
		private bool _isDirty = false;
		/// <summary>
		/// Remembers the last alliance shown, so the list is cleared when the form switches
		/// alliance.
		/// </summary>
		private long _lastAllianceId = 0L;

		protected override void Subscribe(UserReadGuard user)
		{
			this.Subscriber.Enable(user.Locations.LocationsChanged);
		}

		protected override void OnEnabled()
		{
			this._isDirty = true;
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Refreshes are skipped during a fetch; the fetch's finish callback marks the context
			// dirty so the list is rebuilt afterwards.
			if (this.IsLoading.Read()) return;
			if (this._lastAllianceId != this.CurrentState.AllianceId)
			{
				this.Emitters.Clear();
			}
			this._lastAllianceId = this.CurrentState.AllianceId;
			if (user.Alliance.HasAlliance && this.CurrentState.AllianceId == user.Alliance.UserAllianceId)
			{
				this.RefreshYourInfo(user);
				return;
			}
			this.RefreshStrangeInfo();
		}

		private void RefreshYourInfo(UserReadGuard user)
		{
			if (this._isDirty)
			{
				this._isDirty = false;
				// The flag is already cleared when the fetch starts, so the refresh that follows
				// the fetch skips it and builds the list from CachedLocations. With no occupied
				// towers the method goes straight to that step.
				if (user.Alliance.Towers.OccupiedTowerIds != null && user.Alliance.Towers.OccupiedTowerIds.Count != 0)
				{
					GetOwnLocationsCmd cmd = new GetOwnLocationsCmd(user.Alliance.Towers.OccupiedTowerIds);
					cmd.IfStarting(delegate(WrapperCmd<Void, Void> _)
							{
								IsLoading.Set(true);
							}).IfFinished(
							delegate(WrapperCmd<Void, Void> _)
							{
								IsLoading.Set(false);
								MarkAsDirty();
							}).Execute();
					return;
				}
			}

			// Сначала сортируем по уровню, потом по количеству войск, а потом по антигену
			List<Location> ourTowers = user.Locations.CachedLocations;
			ReadOnlyCollection<long> occupied = user.Alliance.Towers.OccupiedTowerIds;
			// Stays null when OccupiedTowerIds is null; only cached locations that have TowerData
			// and are in the occupied list are kept.
			List<Location> towers = occupied != null ? ourTowers.Where(location => location.GameData.TowerData != null && occupied.Contains(location.Id)).ToList() : null;
			if (towers != null && towers.Count > 0)
			{
				// Example: level 5 sorts before level 3. At equal level, a tower with 1200 troops
				// sorts before one with 800, and any remaining tie puts the higher Antigen first.
				towers.Sort(delegate(Location left, Location right)
							{
								int levelOrder = right.GameData.TowerData.Level.CompareTo(left.GameData.TowerData.Level);
								if (levelOrder != 0)
								{
									return levelOrder;
								}
								long leftSum = AllianceEmittersContext.GetAllTroops(left);
								long rightSum = AllianceEmittersContext.GetAllTroops(right);
								int troopsOrder = rightSum.CompareTo(leftSum);
								if (troopsOrder != 0)
								{
									return troopsOrder;
								}
								return right.GameData.TowerData.Antigen.CompareTo(left.GameData.TowerData.Antigen);
							});
				SetLocations(user, towers);
			}
			// With no towers, Emitters is not reset here and the newbie info shows instead of the
			// list.
			this.ShowList.Set(user.Alliance.Towers != null && towers != null && towers.Count > 0);
			this.ShowNewbieInfo.Set(!this.ShowList.Read());
			this.EnemyNotHasEmitters.Set(false);
		}

		protected virtual void SetLocations(UserReadGuard user, List<Location> locations)
		{
			this.Emitters.Set(user, locations);
		}

		private void RefreshStrangeInfo()
		{
			// Other alliances never trigger a fetch, so the flag is simply cleared and only cached
			// notes are used.
			this._isDirty = false;
			List<LocationNote> towers = AppModel.LocationNotes.Get(
				l => l.TowerInfo != null && l.OccupantAllianceId == this.CurrentState.AllianceId);
			this.ShowList.Set(towers.Count > 0);
			this.EnemyNotHasEmitters.Set(!this.ShowList.Read());
			this.ShowNewbieInfo.Set(false);
			if (towers.Count > 0)
			{
				towers.Sort(delegate(LocationNote l1, LocationNote l2)
							{
								int levelOrder = l2.TowerInfo.Level.CompareTo(l1.TowerInfo.Level);
								// Equal levels fall back to ascending id; levels 4, 4, 6 with ids
								// 9, 2, 5 sort as 6/5, 4/2, 4/9.
								return levelOrder == 0 ? l1.Id.CompareTo(l2.Id) : levelOrder;
							});
				SetLocationNotes(towers);
			}
		}

		protected virtual void SetLocationNotes(List<LocationNote> locationNotes)
		{
			this.Emitters.Set(locationNotes);
		}

		/// <summary>
		/// Adds the Capacity() of every unit's troops on the location, whoever owns them, and skips
		/// units without a payload or troops.
		/// </summary>
		private static long GetAllTroops(Location location)
		{
			long unitsCount = 0L;
			foreach (Unit unit in location.GameData.WorldData.Units)
			{
				if (unit.TroopsPayload != null && unit.TroopsPayload.Troops != null)
				{
					unitsCount += unit.TroopsPayload.Troops.Capacity();
				}
			}
			return unitsCount;
		}

		/// <summary>
		/// Like GetAllTroops, but counts only units owned by userId.
		/// </summary>
		private static long GetMyTroops(Location location, long userId)
		{
			long unitsCount = 0L;
			foreach (Unit unit in location.GameData.WorldData.Units)
			{
				if (unit.OwnerUserId == userId && unit.TroopsPayload != null)
				{
					unitsCount += unit.TroopsPayload.Troops.Capacity();
				}
			}
			return unitsCount;
		}
	}
}
