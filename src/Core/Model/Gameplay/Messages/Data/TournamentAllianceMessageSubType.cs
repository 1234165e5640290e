/*
 * Subtypes 1 to 4 plus Default = -1; a plain 0 matches no member.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum TournamentAllianceMessageSubType
    {
        Default			= -1,
        MaxAward		= 1,
        SomeAward		= 2,
        NoAward			= 3,
        ConsolationAward= 4
    }
}
