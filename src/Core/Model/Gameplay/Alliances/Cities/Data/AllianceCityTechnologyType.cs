/*
 * Describes a city technology type from static data, whose per-level settings GetLevelInfo reads
 * by index, alongside a set of integer technology id constants.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityTechnologyType
    {
        [Json("i")]
        public int Id;
        
        [Json("l")]
        public LocalizedText Name;
        
        [Json("d")]
        public LocalizedText Description;

        [Json("g")]
        public AllianceCityTechnologyGroupId? GroupId;

        [Json("c")]
        public List<AllianceCityTechnologyLevelInfo> LevelInfos;

        /// <summary>
        /// Throws when LevelInfos is missing, returns null for an index at or past the end, and
        /// reads index 0 for any negative level. Example: with 3 entries, level 3 gives null and
        /// level -2 gives entry 0. BuyTechPointsCmd, by contrast, treats LevelInfos.Count as the
        /// top level number.
        /// </summary>
        public AllianceCityTechnologyLevelInfo GetLevelInfo(int level)
        {
            if (LevelInfos == null)
                throw new Exception("AllianceCityTechnologyType (id = " + Id + "): LevelInfos is NULL");

            return LevelInfos == null || level >= LevelInfos.Count
                ? null
                : LevelInfos[level >= 0 ? level : 0];
        }
    }

    /// <summary>
    /// Fixed technology type ids, numbered 1 to 10.
    /// </summary>
    public class AllianceCityTechId
    {
        public const int ConsumptionBonus = 1;
        public const int UnitSpeed = 2;

        public const int DefenceBonusInfantry = 3;
        public const int DefenceBonusArmoured = 4;
        public const int DefenceBonusArtillery = 5;
        public const int DefenceBonusAir = 6;

        public const int AttackBonusInfantry = 7;
        public const int AttackBonusArmoured = 8;
        public const int AttackBonusArtillery = 9;
        public const int AttackBonusAir = 10;
    }
}
