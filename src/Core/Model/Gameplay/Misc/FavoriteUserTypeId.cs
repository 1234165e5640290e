/*
 * Kinds 1 to 8 plus Removed = -1; None = 0, listed last, is the default.
 */
namespace Assets.Core.Model.Gameplay.Misc
{
    public enum FavoriteUserTypeId
	{
        Removed = -1,
		Robbery			= 1,
        Occupation		= 2,
        Intelligence	= 3,
        Clan			= 4,
        Help			= 5,
        Revenge			= 6,
        Cooperation		= 7,
        Info			= 8,
        None			= 0
	}
}
