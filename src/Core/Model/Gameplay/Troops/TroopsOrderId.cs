/*
 * All and None share -1, so they compare equal and either name may print for -1; 6 and 8 are
 * unassigned.
 */
namespace Assets.Core.Model.Gameplay.Troops
{
    public enum TroopsOrderId
    {
        All = -1,
        None = -1,
        Attack = 1,
        Robbery = 2,
        Occupation = 3,
        Intelligence = 4,
        Reinforcement = 5,
        Bunker = 7,
        Return = 9,
    }
}
