/*
 * Adds setters to the read-only tower wrapper and creates TowerData on the first write. These
 * properties hide the base ones with `new`. Callers holding the writable type get the mutable
 * stored lists, while callers using the base type get read-only views of the same lists.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public class AllianceTowerWrapper : AllianceTowerWrapperReadOnly
	{
		#region C-tor

		public AllianceTowerWrapper()
		{
		}

		#endregion C-tor

		#region Properties

		/// <summary>
		/// Like the base version, the getter gives null while there is no TowerData. Setters create
		/// TowerData on demand.
		/// </summary>
		public new List <long> MembersPermittedToReturnTowerTroops
		{
			get { return this.GameData.TowerData == null ? null : this.GameData.TowerData.MembersPermittedToReturnTowerTroops; }
			set
			{
				if (this.GameData.TowerData == null)
					this.GameData.TowerData = new AllianceTowerData();
				this.GameData.TowerData.MembersPermittedToReturnTowerTroops = value;
			}
		}

		/// <summary>
		/// Maps to the differently named field MemberPermittedToReturnTroopsFromSlots.
		/// </summary>
		public new List <long> MembersPermittedToReturnTowerTroopsFromSlots
		{
			get { return this.GameData.TowerData == null ? null : this.GameData.TowerData.MemberPermittedToReturnTroopsFromSlots; }
			set
			{
				if (this.GameData.TowerData == null)
					this.GameData.TowerData = new AllianceTowerData();
				this.GameData.TowerData.MemberPermittedToReturnTroopsFromSlots = value;
			}
		}

		public new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats
		{
			// When data is missing, the base getter hands back a fresh empty dictionary. Entries
			// added to it are not stored, so assign through the setter instead.
			get { return base.TowerUserTroopsStats; }
			set
			{
				if (this.GameData.TowerData == null)
					this.GameData.TowerData = new AllianceTowerData();
				this.GameData.TowerData.TowerUserTroopsStats = value;
			}
		}

		#endregion Properties
	}
}
