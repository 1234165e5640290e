/*
 * Ten building states with fixed numbers; None is 0, which is also the enum's default value.
 */
namespace Assets.Mobile.ViewModel.Military.Helpers{
	public enum BuildingStatus{
		None = 0,
		InStorage = 1,
		Deployed = 2,
		Deploying = 3,
		Broken = 4,
		Upgrading = 5,
		Building = 6,
		Pending = 7,
		Repairing = 8,
		LockedBroken = 9
	}
}
