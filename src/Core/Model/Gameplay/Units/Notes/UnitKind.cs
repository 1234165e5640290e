/*
 * Unit kinds with sparse ids 1, 10 and 11; 0 is not a member.
 */
namespace Assets.Core.Model.Gameplay.Units.Notes
{
    public enum UnitKind
    {
        Caravan = 1,
        Troops_Attack = 10,
        Troops_Reinforcement = 11,
    }
}
