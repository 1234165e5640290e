/*
 * Fortification kinds 0 to 3; Infantry = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public enum TowerFortificationTypeId : int
	{		
		Infantry			= 0,
		Artillery			= 1,
		Armoured			= 2,
		Aerospace			= 3
	}
}
