/*
 * None = 0 is the default; four states take 1 to 4, and the two Global states take 10 and 11.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum AllianceMemberStateId
    {
        None = 0,
        Attack = 1,
        Defense = 2,
        Resource = 3,
        Scientific = 4,

        GlobalAttack = 10,
        GlobalDefense = 11,
    }

}
