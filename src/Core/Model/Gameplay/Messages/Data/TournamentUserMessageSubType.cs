/*
 * Subtypes 1 to 3 plus Default = -1; the value 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum TournamentUserMessageSubType
	{
		Default			= -1,
		MaxAward		= 1,
		NotMaxAward		= 2,
        WithoutAward    = 3
	}
}
