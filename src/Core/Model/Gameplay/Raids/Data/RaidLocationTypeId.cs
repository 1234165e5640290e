/*
 * Identifies raid location types by explicit number. Named locations take 1 to 12 and Defensive5
 * to Defensive7 take 100 to 102. Numbered attacking and defensive pairs then fill 13 to 60, so
 * declaration order does not follow value order.
 */
#region


#endregion

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Starts at 1; None (0) names no location.
    /// </summary>
    public enum RaidLocationTypeId
    {
        None=0,
        RaidersCamp=1,
        AbandonedBase=2,
        RuinsOfMetropolis=3,
        MutantsLair=4,
        TrackingStation=5,
        ShipSkeleton=6,
        OilDerrick=7,
        SecretBunker=8,
        RefugeeCamp=9,
        Settlement=10,
        Bunker=11,
        Dominion=12,
        /// <summary>
        /// Defensive5, Defensive6 and Defensive7 jump to 100, 101 and 102 instead of continuing
        /// from 12.
        /// </summary>
        Defensive5=100,
        Defensive6=101,
        Defensive7=102,
        
        /// <summary>
        /// Each pair N has AttackingLocationN = 11 + 2N and DefensiveLocationN = 12 + 2N, so
        /// attacking values are odd and defensive values are even. For example, N = 1 gives 13 and
        /// 14.
        /// </summary>
        AttackingLocation1=13,
        DefensiveLocation1=14,
        AttackingLocation2=15,
        DefensiveLocation2=16,
        AttackingLocation3=17,
        DefensiveLocation3=18,
        AttackingLocation4=19,
        DefensiveLocation4=20,
        AttackingLocation5=21,
        DefensiveLocation5=22,
        AttackingLocation6=23,
        DefensiveLocation6=24,
        AttackingLocation7=25,
        DefensiveLocation7=26,
        AttackingLocation8=27,
        DefensiveLocation8=28,
        AttackingLocation9=29,
        DefensiveLocation9=30,
        AttackingLocation10=31,
        DefensiveLocation10=32,
        AttackingLocation11=33,
        DefensiveLocation11=34,
        AttackingLocation12=35,
        DefensiveLocation12=36,
        AttackingLocation13=37,
        DefensiveLocation13=38,
        AttackingLocation14=39,
        DefensiveLocation14=40,
        AttackingLocation15=41,
        DefensiveLocation15=42,
        AttackingLocation16=43,
        DefensiveLocation16=44,
        AttackingLocation17=45,
        DefensiveLocation17=46,
        AttackingLocation18=47,
        DefensiveLocation18=48,
        AttackingLocation19=49,
        DefensiveLocation19=50,
        AttackingLocation20=51,
        DefensiveLocation20=52,
        AttackingLocation21=53,
        DefensiveLocation21=54,
        AttackingLocation22=55,
        DefensiveLocation22=56,
        AttackingLocation23=57,
        DefensiveLocation23=58,
        AttackingLocation24=59,
        /// <summary>
        /// The last pair, N = 24, gives 59 and 60, so a pair 25 would take 61 and 62.
        /// </summary>
        DefensiveLocation24=60
    }
}
