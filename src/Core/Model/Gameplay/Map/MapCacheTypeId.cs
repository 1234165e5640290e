/*
 * Two caches, 0 and 1; Map = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Map
{
    public enum MapCacheTypeId : int
	{
		Map = 0,
		TowersMap = 1
	}
}
