/*
 * Gem kinds 3001 to 3008 that alternate attack (odd) and defence (even) for infantry, armoured,
 * artillery and aerospace; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum GemTypeId
    {
        GemTypeInfantryAttack = 3001,
        GemTypeInfantryDefence = 3002,
        GemTypeArmouredAttack = 3003,
        GemTypeArmouredDefence = 3004,
        GemTypeArtilleryAttack = 3005,
        GemTypeArtilleryDefence = 3006,
        GemTypeAerospaceAttack = 3007,
        GemTypeAerospaceDefence = 3008,
    }
}
