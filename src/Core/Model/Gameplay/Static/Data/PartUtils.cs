/*
 * Extension that tests whether every flag bit of t is set in e.
 */
namespace Assets.Core.Model.Gameplay.Static.Data {
	public static class PartUtils {
		public static bool IsExists(this Part e, Part t) {
			return (e & t) == t;
		}
	}
}
