/*
 * Rating kinds backed by long. User ratings take 1 to 7, alliance ratings 10 to 15, then
 * Tournament 25 and PlayerLeague 26; no member is 0.
 */
namespace Assets.Core.Model.Gameplay.Ratings
{
    public enum RatingType : long
    {
        UserAttacker=1,
        UserDefender=2,
        UserRobber=3,
        UserOccupant=4,
        UserRaids=5,
        UserOccupantResources=6,
        UserPvPAllTime = 7,
        AllianceLevel=10,
        AllianceTerritory=11,
        AllianceChallenges=12,
        AllianceWars=13,
        AllianceInfluence=14,
        AlliancePureTerritory=15,
        Tournament=25,
        PlayerLeague=26
    }
}
