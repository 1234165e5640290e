/*
 * Static settings for one alliance city level: the cash and hours an upgrade costs, optional
 * emitter and rank requirements, required downgrades, and the bonuses granted. BuyCashCmd reads
 * UpgradePriceCash of the next level.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityLevelInfo
    {
        [Json("c")]
        public double UpgradePriceCash;
        
        [Json("t")]
        public double UpgradeTimeHrs;

        [Json("e")]
        public int? RequiredEmittersCount;

        [Json("l")]
        public int? RequiredEmittersMinLevel;

        [Json("r")]
        public int? RequiredAllianceRank;

        [Json("d")]
        public Dictionary<int, int> RequiredDowngrades;

        [Json("g")]
        public int MinDowngradeLevel;

        [Json("h")]
        public int BonusHelpMembers;
        
        [Json("i")]
        public int StaticInfluenceBonus;
    }
}
