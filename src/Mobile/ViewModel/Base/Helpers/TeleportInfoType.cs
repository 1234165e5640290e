/*
 * Six teleport info kinds, from ItemInfo (0) to AllianceCityTeleport (5), in declaration order.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum TeleportInfoType
    {
        ItemInfo,
        RandomTeleportResultInfo,
		DirectTeleportResultInfo,
		RandomTeleportTimeLimit,
		DirectedTeleportTimeLimit,
        AllianceCityTeleport
    }
}
