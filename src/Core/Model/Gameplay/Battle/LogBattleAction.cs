/*
 * Battle log actions 0 to 2; Opening = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Battle
{
    public enum LogBattleAction
	{
		Opening = 0,
		Finish = 1,
        Cancel = 2
	}
}
