/*
 * Defensive kinds 0 to 10 with None = -1 below them, so the default 0 is Wall.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum DefensiveKind
	{
		None = -1,
		Wall = 0,
		Gate = 1,
		Tower = 2,
		Road = 3,
		DefenseObjects = 4,
		Flag = 5,
		Robot = 6,
		Holidays = 7,
		Military = 8,
        Decor = 9,
        Abatis = 10
	}
}
