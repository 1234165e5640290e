/*
 * JSON-mapped tower settings. Level arrays hold upgrade prices and durations, antigen limits and
 * per-level unit slot lists. Scalar settings cover antigen transfer distance and penalties, an
 * influence radius coefficient and mutation level requirements. Fortification level tables are
 * keyed by fortification type. The slot helpers scan TowerUnitSlotsByLevel, and
 * GetPaidTowerSlotsIds and GetUnitSlot give an empty or null result for a missing array or an
 * out-of-range level. GetFortificationLevelInfo indexes its table directly with a 1-based level
 * and does no range check.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Towers;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticTowerData
    {
        [Json.Json("u")]
        public Resources[] UpgradePrice;

        [Json.Json("c")]
        public int[] UpgradeSeconds;

        [Json.Json("t")]
        public int MaximumTowerLevel;

        [Json.Json("a")]
        public double[] AntigenLimitByLevel;

        [Json.Json("s")]
        public double AntigenTransferDistanceStep;

        [Json.Json("w")]
        public double[] AntigenTransferPenaltyForDistanceSteps;

        [Json.Json("d")]
        public double AntigenTransferMaxDistance;

        [Json.Json("z")]
        public double AntigenTransferPenaltyPerTowerLevel;

        [Json.Json("ts")]
        public List<TowerUnitSlotInfo>[] TowerUnitSlotsByLevel;

        [Json.Json("ir")]
        public int InfluenceRadiusCoeff;

        [Json.Json("r")]
        public Dictionary<int, int> MutationRequiredLevel;

        [Json.Json("tf")]
        public Dictionary<int, TowerFortificationLevelInfo[]> FortificationLevelInfos;

        public StaticTowerData()
        {
        }

        public List<int> GetPaidTowerSlotsIds(int level)
        {
            var result = new List<int>();
            // Level is a 0-based index into TowerUnitSlotsByLevel; an out-of-range level returns
            // the empty list rather than throwing.
            if (level < 0 || TowerUnitSlotsByLevel == null || level >= TowerUnitSlotsByLevel.Length)
            {
                return result;
            }
            var slots = TowerUnitSlotsByLevel[level];
            foreach (var towerUnitSlot in slots)
            {
                if (towerUnitSlot.IsPaid())
                {
                    result.Add(towerUnitSlot.Id);
                }
            }

            return result;
        }

        public TowerUnitSlotInfo GetUnitSlotById(int id)
        {
            if (TowerUnitSlotsByLevel == null)
            {
                return null;
            }

            // Scans levels in array order and returns the first match, so an id present at several
            // levels resolves to the lowest one.
            foreach (var slotLevel in TowerUnitSlotsByLevel)
            {
                foreach (var slot in slotLevel)
                {
                    if (slot.Id == id)
                    {
                        return slot;
                    }
                }
            }

            return null;
        }

        public TowerUnitSlotInfo GetUnitSlot(int level, int id)
        {
            // Same range guard as GetPaidTowerSlotsIds, but a failed lookup returns null.
            if (TowerUnitSlotsByLevel == null || level < 0 || level >= TowerUnitSlotsByLevel.Length)
            {
                return null;
            }
            var slots = TowerUnitSlotsByLevel[level];
            foreach (var slot in slots)
            {
                if (slot.Id == id)
                {
                    return slot;
                }
            }
            return null;
        }

        public TowerFortificationLevelInfo GetFortificationLevelInfo(TowerFortificationTypeId typeId, int level)
        {
            // Level is 1-based, so level 1 reads index 0; an unknown type id or a level outside
            // 1..array length throws.
            return FortificationLevelInfos[(int)typeId][level - 1];
        }
    }
}
