/*
 * Numeric ids for every troop type. Ids 1 to 99 form one dense block grouped by family: the
 * infantry, armored, artillery and air units in tiers 1 to 4, their Gold variants, then cyborg,
 * robot, defensive, special forces, tower guard, incubator and Mutant types. A second block starts
 * at 9000. Declaration order does not match numeric order in places, so an id cannot be read from
 * a member's position in the list.
 */
namespace Assets.Core.Model.Gameplay.Troops
{
    public enum TroopsTypeId
    {
        /// <summary>
        /// Each base family takes four consecutive ids, so for ids 1 to 16 the family index is (id
        /// - 1) / 4 and the tier is (id - 1) % 4 + 1. For example, ArtilleryUnit3 is 11, which
        /// gives family 2 and tier 3.
        /// </summary>
        InfantryUnit1 = 1,
        InfantryUnit2 = 2,
        InfantryUnit3 = 3,
        InfantryUnit4 = 4,
        ArmoredUnit1 = 5,
        ArmoredUnit2 = 6,
        ArmoredUnit3 = 7,
        ArmoredUnit4 = 8,
        ArtilleryUnit1 = 9,
        ArtilleryUnit2 = 10,
        ArtilleryUnit3 = 11,
        ArtilleryUnit4 = 12,
        AirUnit1 = 13,
        AirUnit2 = 14,
        AirUnit3 = 15,
        AirUnit4 = 16,
        /// <summary>
        /// Each Gold variant sits exactly 16 above its base unit, for example ArmoredUnit2 at 6 and
        /// ArmoredUnit2Gold at 22.
        /// </summary>
        InfantryUnit1Gold = 17,
        InfantryUnit2Gold = 18,
        InfantryUnit3Gold = 19,
        InfantryUnit4Gold = 20,
        ArmoredUnit1Gold = 21,
        ArmoredUnit2Gold = 22,
        ArmoredUnit3Gold = 23,
        ArmoredUnit4Gold = 24,
        ArtilleryUnit1Gold = 25,
        ArtilleryUnit2Gold = 26,
        ArtilleryUnit3Gold = 27,
        ArtilleryUnit4Gold = 28,
        AirUnit1Gold = 29,
        AirUnit2Gold = 30,
        AirUnit3Gold = 31,
        AirUnit4Gold = 32,
        CyborgUnit1 = 33,
        RobotUnit1 = 34,
        RobotUnit2 = 35,
        RobotUnit3 = 36,
        /// <summary>
        /// Defensive and special forces Gold variants sit 4 above their base, for example 37 and
        /// 41, and 45 and 49.
        /// </summary>
        DefensiveInfantryUnit1 = 37,
        DefensiveInfantryUnit2 = 38,
        DefensiveInfantryUnit3 = 39,
        DefensiveInfantryUnit4 = 40,
        DefensiveInfantryUnit1Gold = 41,
        DefensiveInfantryUnit2Gold = 42,
        DefensiveInfantryUnit3Gold = 43,
        DefensiveInfantryUnit4Gold = 44,
        SpecialForcesInfantryUnit1 = 45,
        SpecialForcesInfantryUnit2 = 46,
        SpecialForcesInfantryUnit3 = 47,
        SpecialForcesInfantryUnit4 = 48,
        SpecialForcesInfantryUnit1Gold = 49,
        SpecialForcesInfantryUnit2Gold = 50,
        SpecialForcesInfantryUnit3Gold = 51,
        SpecialForcesInfantryUnit4Gold = 52,
        TowerGuard1 = 53,
        TowerGuard2 = 54,
        TowerGuard3 = 55,
        TowerGuard4 = 56,
        TowerGuard5 = 57,
        TowerGuard6 = 58,
        /// <summary>
        /// Incubator base, Gold and Mutant forms share one run, so the +16 and +4 offsets above do
        /// not apply here.
        /// </summary>
        IncubatorUnit1 = 59,
        IncubatorUnit1Gold = 60,
        IncubatorUnit1Mutant = 61,
        IncubatorUnit2 = 62,
        IncubatorUnit2Gold = 63,
        /// <summary>
        /// Mutant variants of the base families use 64 to 79 in the same family and tier order as 1
        /// to 16, so each is 63 above its base; for example, AirUnit4 is 16 and AirUnit4Mutant is
        /// 79.
        /// </summary>
        InfantryUnit1Mutant = 64,
        InfantryUnit2Mutant = 65,
        InfantryUnit3Mutant = 66,
        InfantryUnit4Mutant = 67,
        ArmoredUnit1Mutant = 68,
        ArmoredUnit2Mutant = 69,
        ArmoredUnit3Mutant = 70,
        ArmoredUnit4Mutant = 71,
        ArtilleryUnit1Mutant = 72,
        ArtilleryUnit2Mutant = 73,
        ArtilleryUnit3Mutant = 74,
        ArtilleryUnit4Mutant = 75,
        AirUnit1Mutant = 76,
        AirUnit2Mutant = 77,
        AirUnit3Mutant = 78,
        AirUnit4Mutant = 79,
        DefensiveInfantryUnit1Mutant = 80,
        DefensiveInfantryUnit2Mutant = 81,
        DefensiveInfantryUnit3Mutant = 82,
        DefensiveInfantryUnit4Mutant = 83,
        SpecialForcesInfantryUnit1Mutant = 84,
        SpecialForcesInfantryUnit2Mutant = 85,
        SpecialForcesInfantryUnit3Mutant = 86,
        SpecialForcesInfantryUnit4Mutant = 87,
        RobotUnit21 = 88,
        RobotUnit22 = 89,
        RobotUnit23 = 90,
        StrategyUnit1 = 91,
        StrategyUnit2 = 92,
        StrategyUnit3 = 93,
        StrategyUnit4 = 94,
        StrategyUnit5 = 95,
        StrategyUnit6 = 96,
        StrategyUnit7 = 97,
        StrategyUnit8 = 98,
        /// <summary>
        /// This member is out of sequence: it is declared with the strategy units but has id 9005,
        /// between IncubatorUnit4Gold (9004) and RobotExtractorRig (9006).
        /// </summary>
        StrategyUnit9 = 9005,
        /// <summary>
        /// It is declared after the strategy units yet takes 99, which closes the first block; the
        /// incubator line resumes at 9000.
        /// </summary>
        IncubatorUnit2Mutant = 99,
        /// <summary>
        /// The second block is not contiguous: 9035, 9036 and 9039 to 9089 are unassigned.
        /// </summary>
        IncubatorUnit3 = 9000, // 0x00002328
        IncubatorUnit3Gold = 9001, // 0x00002329
        IncubatorUnit3Mutant = 9002, // 0x0000232A
        IncubatorUnit4 = 9003, // 0x0000232B
        IncubatorUnit4Gold = 9004, // 0x0000232C
        RobotExtractorRig = 9006, // 0x0000232E
        RobotUnitGunTurrets1 = 9007, // 0x0000232F
        RobotUnitGunTurrets2 = 9008, // 0x00002330
        RobotUnitGunTurrets3 = 9009, // 0x00002331
        RobotUnitGunTurrets4 = 9010, // 0x00002332
        RobotUnitMissileTurrets1 = 9011, // 0x00002333
        RobotUnitMissileTurrets2 = 9012, // 0x00002334
        RobotUnitMissileTurrets3 = 9013, // 0x00002335
        RobotUnitMissileTurrets4 = 9014, // 0x00002336
        RepairingRobot = 9015, // 0x00002337
        /// <summary>
        /// Turret tier 5 comes after RepairingRobot and tier 6 sits at 9037 and 9038, so turret ids
        /// do not form one run.
        /// </summary>
        RobotUnitGunTurrets5 = 9016, // 0x00002338
        RobotUnitMissileTurrets5 = 9017, // 0x00002339
        RedUnit1 = 9018, // 0x0000233A
        RedUnit2 = 9019, // 0x0000233B
        RedUnit3 = 9020, // 0x0000233C
        RedUnit4 = 9021, // 0x0000233D
        RedUnit5 = 9022, // 0x0000233E
        RedUnit6 = 9023, // 0x0000233F
        /// <summary>
        /// The four base tiers (9024 to 9027) come before the four Gold tiers (9028 to 9031), so
        /// each Gold id is 4 above its base.
        /// </summary>
        EarlyIncubatorUnit1 = 9024, // 0x00002340
        EarlyIncubatorUnit2 = 9025, // 0x00002341
        EarlyIncubatorUnit3 = 9026, // 0x00002342
        EarlyIncubatorUnit4 = 9027, // 0x00002343
        EarlyIncubatorUnit1Gold = 9028, // 0x00002344
        EarlyIncubatorUnit2Gold = 9029, // 0x00002345
        EarlyIncubatorUnit3Gold = 9030, // 0x00002346
        EarlyIncubatorUnit4Gold = 9031, // 0x00002347
        SpecialForcesInfantryUnit5 = 9032, // 0x00002348
        SectorMissile = 9033, // 0x00002349
        SectorMissileStrong = 9034, // 0x0000234A
        RobotUnitGunTurrets6 = 9037, // 0x0000234D
        RobotUnitMissileTurrets6 = 9038, // 0x0000234E
        AirUnit5 = 9090, // 0x0000238E
        AirUnit5Gold = 9091, // 0x0000238F
        AirUnit5Mutant = 9092, // 0x00002390
    }
}
