/*
 * Tower unit slot read from JSON; a null Price marks the slot as free, and IsPaid negates
 * IsPayFree.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
	public class TowerUnitSlotInfo {
		[JsonAttribute(name: "i")]
		public int Id;
		[JsonAttribute(name: "p")]
		public Resources Price;

		public bool IsPayFree() {
			return Price == null;
		}

		public bool IsPaid() {
			return !IsPayFree();
		}
	}
}
