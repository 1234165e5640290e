/*
 * Raid location kinds: Attacking is 0, the default, and Defensive is 1.
 */
namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public enum RaidLocationKindId
    {
        Attacking=0,
        Defensive=1
    }
}
