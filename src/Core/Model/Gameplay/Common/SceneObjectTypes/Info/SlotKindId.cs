/*
 * Slot kinds from 0 to 21, grouped by blank lines: the trade gate and its two updates take 2 to 4,
 * and the three resource kinds take 9 to 11. The value 19 is unused, and CommandCenter = 0 is the
 * default.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum SlotKindId : int
	{
		CommandCenter					= 0,
		Standard						= 1,

		TradeGate						= 2,
		TradeGateVolumeUpdate			= 3,
        TradeGateSpeedUpdate			= 4,
		
		SkillTree						= 5,

		UnitShop						= 6,
		Bunker							= 7,
		Radar							= 8,

		ResourceTitanium				= 9,
		ResourceUranium					= 10,
		ResourceCredits					= 11,

        Turrets							= 12,
		Robots							= 13,

        Decor							= 14,
        Wall							= 15,
        Gate							= 16,
        Consulate						= 17,
        Hospital						= 18,

        UraniumPreparationFactory       = 20,
        DragonHatchery                  = 21
	}
}
