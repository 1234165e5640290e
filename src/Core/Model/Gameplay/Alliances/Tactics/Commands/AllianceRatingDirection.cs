/*
 * Next = 1 and Prev = -1; the default 0 matches neither.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Commands
{
    public enum AllianceRatingDirection
    {
        Next = 1,
        Prev = -1,
    }
}
