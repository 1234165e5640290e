/*
 * Groups troop type ids into families of a regular type, a gold type and, optionally, a mutant and
 * a red type, and converts any member of a family to another variant through lookup tables. The
 * static constructor fills the tables once through Add, so every To* call and every Is* check
 * reads data that is already built. Each table maps every member of a family to that family's
 * variant, and maps the variant to itself, which is why each Is* check just compares the
 * conversion result with its input. Ids outside the tables are handled differently: ToRegular
 * returns the input unchanged, while ToGold, ToMutant and ToRed return -1 cast to the enum. The
 * validity and robot checks are plain set lookups.
 */
using System;
using System.Collections.Generic;


namespace Assets.Core.Model.Gameplay.Troops
{
    public static class TroopsTypeIdExtensions
    {
        /// <summary>
        /// Holds the numeric value of every declared TroopsTypeId, so IsValid can reject ints that
        /// were cast into the enum but match no named member.
        /// </summary>
        private static readonly HashSet<int> TroopsTypeIds;

        /// <summary>
        /// Keyed by the int value of any family member; the value is that family's regular type,
        /// e.g. ArmoredUnit3Gold maps to ArmoredUnit3.
        /// </summary>
        private static readonly Dictionary<int, int> ToRegularMap;
        /// <summary>
        /// Keyed by any family member; the value is the family's gold type, e.g. ArmoredUnit3Mutant
        /// maps to ArmoredUnit3Gold.
        /// </summary>
        private static readonly Dictionary<int, int> ToGoldMap;
        /// <summary>
        /// Only families registered with a positive mutant argument have entries here.
        /// </summary>
        private static readonly Dictionary<int, int> ToMutantMap;
        /// <summary>
        /// Only the families registered with a red argument have entries here. Even then, the
        /// family's mutant is added only when the family also has a mutant.
        /// </summary>
        private static readonly Dictionary<int, int> ToRedMap;

        static TroopsTypeIdExtensions()
        {
            TroopsTypeIds = new HashSet<int>();
            // Enum.GetValues also returns aliases that share a value; HashSet.Add skips the repeat
            // instead of throwing.
            foreach (var troopsTypeId in (TroopsTypeId[]) Enum.GetValues(typeof (TroopsTypeId)))
                TroopsTypeIds.Add((int) troopsTypeId);

            ToRegularMap = new Dictionary<int, int>();
            ToGoldMap = new Dictionary<int, int>();
            ToMutantMap = new Dictionary<int, int>();
            ToRedMap = new Dictionary<int, int>();

            // Each call registers one family. Add uses Dictionary.Add, so an id listed in two
            // families throws here and the whole type fails to initialize.
            Add(TroopsTypeId.InfantryUnit1, TroopsTypeId.InfantryUnit1Gold, TroopsTypeId.InfantryUnit1Mutant);
            Add(TroopsTypeId.InfantryUnit2, TroopsTypeId.InfantryUnit2Gold, TroopsTypeId.InfantryUnit2Mutant);
            Add(TroopsTypeId.InfantryUnit3, TroopsTypeId.InfantryUnit3Gold, TroopsTypeId.InfantryUnit3Mutant);
            Add(TroopsTypeId.InfantryUnit4, TroopsTypeId.InfantryUnit4Gold, TroopsTypeId.InfantryUnit4Mutant);
            Add(TroopsTypeId.ArmoredUnit1, TroopsTypeId.ArmoredUnit1Gold, TroopsTypeId.ArmoredUnit1Mutant);
            // The fourth argument links a red type. Only the six families with such an argument
            // get red entries, e.g. ToRed(ArmoredUnit2Mutant) gives RedUnit2 while
            // ToRed(ArmoredUnit1) gives -1.
            Add(TroopsTypeId.ArmoredUnit2, TroopsTypeId.ArmoredUnit2Gold, TroopsTypeId.ArmoredUnit2Mutant, TroopsTypeId.RedUnit2);
            Add(TroopsTypeId.ArmoredUnit3, TroopsTypeId.ArmoredUnit3Gold, TroopsTypeId.ArmoredUnit3Mutant, TroopsTypeId.RedUnit1);
            Add(TroopsTypeId.ArmoredUnit4, TroopsTypeId.ArmoredUnit4Gold, TroopsTypeId.ArmoredUnit4Mutant);
            Add(TroopsTypeId.ArtilleryUnit1, TroopsTypeId.ArtilleryUnit1Gold, TroopsTypeId.ArtilleryUnit1Mutant, TroopsTypeId.RedUnit3);
            Add(TroopsTypeId.ArtilleryUnit2, TroopsTypeId.ArtilleryUnit2Gold, TroopsTypeId.ArtilleryUnit2Mutant);
            Add(TroopsTypeId.ArtilleryUnit3, TroopsTypeId.ArtilleryUnit3Gold, TroopsTypeId.ArtilleryUnit3Mutant);
            Add(TroopsTypeId.ArtilleryUnit4, TroopsTypeId.ArtilleryUnit4Gold, TroopsTypeId.ArtilleryUnit4Mutant, TroopsTypeId.RedUnit4);
            Add(TroopsTypeId.AirUnit1, TroopsTypeId.AirUnit1Gold, TroopsTypeId.AirUnit1Mutant);
            Add(TroopsTypeId.AirUnit2, TroopsTypeId.AirUnit2Gold, TroopsTypeId.AirUnit2Mutant, TroopsTypeId.RedUnit5);
            Add(TroopsTypeId.AirUnit3, TroopsTypeId.AirUnit3Gold, TroopsTypeId.AirUnit3Mutant);
            Add(TroopsTypeId.AirUnit4, TroopsTypeId.AirUnit4Gold, TroopsTypeId.AirUnit4Mutant, TroopsTypeId.RedUnit6);
            Add(TroopsTypeId.AirUnit5, TroopsTypeId.AirUnit5Gold, TroopsTypeId.AirUnit5Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit1, TroopsTypeId.DefensiveInfantryUnit1Gold, TroopsTypeId.DefensiveInfantryUnit1Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit2, TroopsTypeId.DefensiveInfantryUnit2Gold, TroopsTypeId.DefensiveInfantryUnit2Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit3, TroopsTypeId.DefensiveInfantryUnit3Gold, TroopsTypeId.DefensiveInfantryUnit3Mutant);
            Add(TroopsTypeId.DefensiveInfantryUnit4, TroopsTypeId.DefensiveInfantryUnit4Gold, TroopsTypeId.DefensiveInfantryUnit4Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit1, TroopsTypeId.SpecialForcesInfantryUnit1Gold, TroopsTypeId.SpecialForcesInfantryUnit1Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit2, TroopsTypeId.SpecialForcesInfantryUnit2Gold, TroopsTypeId.SpecialForcesInfantryUnit2Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit3, TroopsTypeId.SpecialForcesInfantryUnit3Gold, TroopsTypeId.SpecialForcesInfantryUnit3Mutant);
            Add(TroopsTypeId.SpecialForcesInfantryUnit4, TroopsTypeId.SpecialForcesInfantryUnit4Gold, TroopsTypeId.SpecialForcesInfantryUnit4Mutant);
            Add(TroopsTypeId.IncubatorUnit1, TroopsTypeId.IncubatorUnit1Gold, TroopsTypeId.IncubatorUnit1Mutant);
            Add(TroopsTypeId.IncubatorUnit2, TroopsTypeId.IncubatorUnit2Gold, TroopsTypeId.IncubatorUnit2Mutant);
            Add(TroopsTypeId.IncubatorUnit3, TroopsTypeId.IncubatorUnit3Gold, TroopsTypeId.IncubatorUnit3Mutant);
            // A 0 mutant fails the mutantType > 0 test in Add, so ToMutant on these five families
            // returns -1 and IsMutant is false for their members.
            Add(TroopsTypeId.IncubatorUnit4, TroopsTypeId.IncubatorUnit4Gold, 0);
            Add(TroopsTypeId.EarlyIncubatorUnit1, TroopsTypeId.EarlyIncubatorUnit1Gold, 0);
            Add(TroopsTypeId.EarlyIncubatorUnit2, TroopsTypeId.EarlyIncubatorUnit2Gold, 0);
            Add(TroopsTypeId.EarlyIncubatorUnit3, TroopsTypeId.EarlyIncubatorUnit3Gold, 0);
            Add(TroopsTypeId.EarlyIncubatorUnit4, TroopsTypeId.EarlyIncubatorUnit4Gold, 0);
        }

        public static bool IsValid(this TroopsTypeId typeId)
        {
            return TroopsTypeIds.Contains((int) typeId);
        }

        /// <summary>
        /// Membership list only. IsRobot tests raw ints against it, so callers may pass values that
        /// are not TroopsTypeId members.
        /// </summary>
        private static readonly HashSet<int> RobotTypeIds = new HashSet<int>
            {
                34,
                35,
                36,
                88,
                89,
                90,
                9006,
                9007,
                9008,
                9009,
                9010,
                9016,
                9037,
                9011,
                9012,
                9013,
                9014,
                9017,
                9038,
            };

        public static bool IsRobot(int typeId)
        {
            return RobotTypeIds.Contains(typeId);
        }

        /// <summary>
        /// Unregistered ids come back unchanged, so IsRegular is also true for any id never passed
        /// to Add, such as the strategy and missile ids tested below.
        /// </summary>
        public static TroopsTypeId ToRegular(this TroopsTypeId typeId)
        {
            int regularTypeId;
            return ToRegularMap.TryGetValue((int) typeId, out regularTypeId) ? (TroopsTypeId) regularTypeId : typeId;
        }

        public static TroopsTypeId ToGold(this TroopsTypeId typeId)
        {
            int goldTypeId;
            // -1 marks a missing gold variant; IsGold compares against the input, so it is false
            // for ids without a family.
            return ToGoldMap.TryGetValue((int) typeId, out goldTypeId) ? (TroopsTypeId) goldTypeId : (TroopsTypeId) (-1);
        }

        public static TroopsTypeId ToMutant(this TroopsTypeId typeId)
        {
            int mutantTypeId;
            return ToMutantMap.TryGetValue((int) typeId, out mutantTypeId) ? (TroopsTypeId) mutantTypeId : (TroopsTypeId) (-1);
        }

        public static TroopsTypeId ToRed(this TroopsTypeId typeId)
        {
            int mutantTypeId;
            return ToRedMap.TryGetValue((int)typeId, out mutantTypeId) ? (TroopsTypeId)mutantTypeId : (TroopsTypeId)(-1);
        }

        public static bool IsStrategyUnit(this TroopsTypeId typeId)
        {
            // Relies on StrategyUnit1 through StrategyUnit8 having consecutive underlying values,
            // since the enum comparison uses those values; StrategyUnit9 is tested on its own.
            return (typeId >= TroopsTypeId.StrategyUnit1 && typeId <= TroopsTypeId.StrategyUnit8) ||
                   typeId == TroopsTypeId.StrategyUnit9;
        }

        public static bool IsMissileUnit(this TroopsTypeId typeId)
        {
            return typeId == TroopsTypeId.SectorMissile ||  typeId == TroopsTypeId.SectorMissileStrong;
        }

        /// <summary>
        /// Example: ToMutant(AirUnit1Mutant) returns AirUnit1Mutant, so the result is true;
        /// ToMutant(AirUnit1) also returns AirUnit1Mutant, so the result is false.
        /// </summary>
        public static bool IsMutant(this TroopsTypeId typeId)
        {
            var regular = typeId.ToMutant();
            return regular == typeId;
        }

        public static bool IsRed(this TroopsTypeId typeId)
        {
            var regular = typeId.ToRed();
            return regular == typeId;
        }

        public static bool IsRegular(this TroopsTypeId typeId)
        {
            var regular = typeId.ToRegular();
            return regular == typeId;
        }

        public static bool IsGold(this TroopsTypeId typeId)
        {
            var gold = typeId.ToGold();
            return gold == typeId;
        }

        /// <summary>
        /// Writes one family into the maps, so that each member points to the family's regular and
        /// gold types, to its mutant when one is given and to its red type when one is given. A
        /// mutantType or redType of 0 or below means that variant is absent.
        /// </summary>
        private static void Add(TroopsTypeId regularType, TroopsTypeId goldType, TroopsTypeId mutantType, TroopsTypeId redType = 0)
        {
            bool hasMutant = mutantType > 0;
            bool hasRed = redType > 0;

            ToRegularMap.Add((int) regularType, (int) regularType);
            ToRegularMap.Add((int) goldType, (int) regularType);

            ToGoldMap.Add((int) goldType, (int) goldType);
            ToGoldMap.Add((int) regularType, (int) goldType);

            // Only the red block links red to mutant and mutant to red. The mutant block below
            // adds no red entries, so the red-mutant pair is set only when both are present.
            if(hasRed)
            {
                ToRedMap.Add((int)redType, (int)redType);
                ToRedMap.Add((int)goldType, (int)redType);
                ToRedMap.Add((int)regularType, (int)redType);

                ToRegularMap.Add((int)redType, (int)regularType);

                ToGoldMap.Add((int)redType, (int)goldType);

                if (hasMutant)
                {
                    ToMutantMap.Add((int)redType, (int)mutantType);
                    ToRedMap.Add((int)mutantType, (int)redType);
                }
            }

            if(hasMutant)
            {
                ToMutantMap.Add((int)mutantType, (int)mutantType);
                ToMutantMap.Add((int)regularType, (int)mutantType);
                ToMutantMap.Add((int)goldType, (int)mutantType);

                // Without these two entries, ToRegular would return the mutant itself and
                // IsRegular would be true for it.
                ToRegularMap.Add((int)mutantType, (int)regularType);
                ToGoldMap.Add((int)mutantType, (int)goldType);
            }
        }
    }
}
