/*
 * A location pairs an id with server game data. Its kind is read from which sub-record of that
 * data is present, and an update replaces the whole data object.
 */
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Locations {
	public class Location : IUpdatable<Location> {
		[Json("i")] public long Id { get; set; }
		[Json("g")] public LocationGameData GameData { get; set; }

		public bool IsMine { get { return GameData != null && GameData.MineData != null; } }
		/// <summary>
		/// A dynamic mine must first pass IsMine, so MineData is never null by the time
		/// DynamicMineData is read.
		/// </summary>
		public bool IsDinamicMine { get { return IsMine && GameData.MineData.DynamicMineData != null; } }

		public bool IsAllianceCity { get { return GameData != null && GameData.AllianceCityData != null; } }

		public void Update(UserEditGuard user, Location other) {
			// Copies the reference, so both locations then share one LocationGameData object.
			GameData = other.GameData;
		}

		public int CalcHash() {
			return 0;
		}
	}
}
