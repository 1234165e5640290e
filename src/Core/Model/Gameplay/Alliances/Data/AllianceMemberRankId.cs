/*
 * Ranks run from Leader = 10 to Trainee = 90, mostly ten apart with 45 and 55 in between; Invited
 * is 1000, and 0 names no rank.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum AllianceMemberRankId
    {
        Leader = 10,
        Deputy = 20,
        Procurator = 30,
        Elite = 40,
        Diplomat = 45,
        Attacker = 50,
        Intelligence = 55,
        Defender = 60,
        Staff = 70,
        Recruit = 80,
        Trainee = 90,
        Invited = 1000,
    }
}
