/*
 * Exposes the tower data of the attached alliance as read-only values. GameData is set by
 * Initialize and cleared by Clear, and every getter checks IsNullData first. Lists come back as
 * ReadOnlyCollection wrappers over the stored lists, so later changes show through. A missing list
 * gives null, and missing OccupiedTeritoryPure gives 0.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public abstract class AllianceTowerWrapperReadOnly : BaseAllianceWrapper
	{
		#region Fields

		protected AllianceGameData GameData;
		
		#endregion Fields

		#region C-tor

		protected AllianceTowerWrapperReadOnly()
		{
		}

		protected override void Initialize(Alliance alliance)
		{
			base.Initialize(alliance);
			this.GameData = alliance.GameData.MustBeUpdatable();
		}

		protected override void Clear()
		{
			base.Clear();
			this.GameData = null;
		}

		#endregion C-tor

		#region Properties

		public double OccupiedTeritoryPure
		{
			get { return this.IsNullData ? 0 : this.GameData.TowerData.OccupiedTeritoryPure; }
		}

        public ReadOnlyCollection<long> MembersPermittedToReturnTowerTroops
		{
			get { return this.IsNullData ? null : this.GetCollection(this.GameData.TowerData.MembersPermittedToReturnTowerTroops); }
		}

        public ReadOnlyCollection<long> MembersPermittedToReturnTowerTroopsFromSlots
		{
			get { return this.IsNullData ? null : this.GetCollection(this.GameData.TowerData.MemberPermittedToReturnTroopsFromSlots); }
		}

		/// <summary>
		/// Unlike the list getters, this one returns a new empty dictionary instead of null, so
		/// callers can iterate it directly. Writes to that placeholder are lost.
		/// </summary>
		public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats
		{
			get
			{
				return this.IsNullData || this.GameData.TowerData.TowerUserTroopsStats == null
						? new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>()
						: this.GameData.TowerData.TowerUserTroopsStats;
			}
		}

		public ReadOnlyCollection<long> OccupiedTowerIds
		{
			get { return this.IsNullData ? null : this.GetCollection(this.GameData.TowerData.OccupiedTowerIds); }
		}

		#endregion Properties

		#region Helpers

		private bool IsNullData
		{
			get { return this.GameData == null || this.GameData.TowerData == null; }
		}

		/// <summary>
		/// AsReadOnly wraps the list without copying it, and a null list stays null rather than
		/// becoming empty.
		/// </summary>
		private ReadOnlyCollection <long> GetCollection(List <long> collection)
		{
			return collection == null ? null : collection.AsReadOnly();
		}

		#endregion Helpers
	}
}
