/*
 * Help request kinds: Attack = -1 sits apart from the positive run 1 to 6, and 0 names none.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    public enum AllianceHelpRequestTypeId
	{
		Attack = -1,
		Buildings = 1,
		Reinforcement = 2,
		Resources = 3,
        AttackSector = 4,
        AttackTower = 5,
        AttackAllianceCity = 6,
	}
}
