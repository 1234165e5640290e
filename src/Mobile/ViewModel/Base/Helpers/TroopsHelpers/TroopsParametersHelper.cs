/*
 * Computes the numbers shown when choosing or inspecting troops: travel time and speed to a
 * target, summed attack, defence and intelligence, antigen, resource capacity and troop counts.
 * Every method is static and reads game state through the UserReadGuard passed in, plus AppModel
 * notes for target positions and StaticData for object types. GetTroopInfo builds per-type power
 * totals and GetStrategyBonus optionally adds to them; both feed a TroopsInfo accumulator that
 * tolerates the null results those methods return for unusable types. Null or empty troop inputs
 * give null, zero or a placeholder instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;

namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public static class TroopsParametersHelper
    {
        #region Time

        /// <summary>
        /// Returns formatted travel time to a target. The target position is resolved first, so an
        /// unknown target returns '??' before the user's own position is checked. A user not yet
        /// placed on the map throws. Null or empty troops skip the unit calculation and format a
        /// zero span.
        /// </summary>
        public static string GetTroopsTime(UserReadGuard user, TroopsPayload troopsPayload, MapObjectTypeId mapObjectType, long targetId, Action loadLocations, bool isDinamicMine)
        {
            var pos = GetTargetMapPos(user, mapObjectType, targetId, loadLocations);
            if (pos == null)
            {
                return "??";
            }
            if (user.MapPos == null)
            {
                throw new Exception("Current user has not been put on map");
            }
            var timeSpan = (troopsPayload == null || troopsPayload.Troops.IsEmpty) ? TimeSpan.Zero
                : user.Units.GetTimeSpan(troopsPayload, targetId, mapObjectType, user.MapPos, pos, true, isDinamicMine);
            return FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short, false, true, false, false);
        }

        /// <summary>
        /// Resolves a target id to a map position. For UserOrLocation, a non-negative id is a user
        /// and a negative one is a location stored under its absolute value; for example, -42 reads
        /// LocationNotes[42]. A location not yet present invokes the optional loadLocations
        /// callback, and this call returns null. Raid targets index user.Raids by the absolute
        /// value of the id cast to int; other types return null.
        /// </summary>
        public static MapPos GetTargetMapPos(UserReadGuard user, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            switch (mapObjectType)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (targetId >= 0)
                    {
                        var targetUser = AppModel.UserNotes[targetId];
                        return targetUser?.MapPos;
                    }
                    var deposit = AppModel.LocationNotes[Math.Abs(targetId)];
                    if (deposit == null)
                    {
                        loadLocations?.Invoke();
                        return null;
                    }
                    return deposit.MapPos;

                case MapObjectTypeId.RaidLocation:
                    var raidLocation = user.Raids[Math.Abs((int)targetId)];
                    return raidLocation != null ? raidLocation.MapPos : null;
            }
            return null;
        }


        #endregion

        #region Troops

        /// <summary>
        /// Formats speed with two decimals plus the localized unit label. Null or empty troops show
        /// 0.00 without calling GetSpeed.
        /// </summary>
        public static string GetSpeedString(UserReadGuard user, Troops troops, bool isDynamicMine = false)
        {
            var speed = 0d;
            if (troops != null && troops.CountByType != null && !troops.IsEmpty)
            {
                speed = user.Units.GetSpeed(troops, isDynamicMine, double.MaxValue);
            }
            return string.Format("{0:0.00} {1}", speed, Localizer.Instance.Localize("forms-common-kmPerHour"));
        }

        /// <summary>
        /// Mutable accumulator for troop totals. Add ignores null, so results of GetTroopInfo and
        /// GetStrategyBonus can be added without checks.
        /// </summary>
        public class TroopsInfo
        {
            public long Count;
            public double Attack;
            public double Defence;
            public double Intelligence;

            public void Add(TroopsInfo info)
            {
                if (info == null)
                {
                    return;
                }
                Count += info.Count;
                Attack += info.Attack;
                Defence += info.Defence;
                Intelligence += info.Intelligence;
            }
        }

        /// <summary>
        /// Strategy bonuses are included only when the category is not in
        /// UnitHelper.CommonFilterCategories.
        /// </summary>
        public static TroopsInfo GetTroopsInfo(UserReadGuard user, Dictionary<int, long> troops, TroopsFilterCategories troopsCategory,
            bool isBonusIncluded, UserRef<Location> emitterRef = default(UserRef<Location>))
        {
            if (troops.IsNullOrEmpty())
            {
                return null;
            }
            return GetTroopsInfo(user, troops, isBonusIncluded,
               !UnitHelper.CommonFilterCategories.Contains(troopsCategory), emitterRef);
        }

        /// <summary>
        /// This overload always includes strategy bonuses and reads counts from CountByType.
        /// </summary>
        public static TroopsInfo GetTroopsInfo(UserReadGuard user, Troops troops, bool isBonusIncluded)
        {
            if (troops == null)
            {
                return null;
            }
            return GetTroopsInfo(user, troops.CountByType, isBonusIncluded, true);
        }

        /// <summary>
        /// Sums per-type power over a map from type id to count, skipping type ids that StaticData
        /// does not know. Each type's strategy bonus is computed against the whole map, because the
        /// support group is looked up from all the troops present. A null or empty map returns
        /// null, not a zeroed TroopsInfo.
        /// </summary>
        public static TroopsInfo GetTroopsInfo(UserReadGuard user, Dictionary<int, long> troops, bool isBonusIncluded, bool isStrategyBonusIncluded, UserRef<Location> emitterRef = default(UserRef<Location>))
        {
            if (troops.IsNullOrEmpty())
            {
                return null;
            }
            var result = new TroopsInfo();
            foreach (var troop in troops)
            {
                var so = StaticData.GetObjectType(troop.Key);
                if (so == null)
                {
                    continue;
                }
                result.Add(GetTroopInfo(user, so, troop.Value, isBonusIncluded, emitterRef));
                if (isStrategyBonusIncluded)
                {
                    result.Add(GetStrategyBonus(user, so, troops, troop.Value));
                }
            }
            return result;
        }

        /// <summary>
        /// The bonus lands in one column by kind: Attack when KindId equals 0, Defence for
        /// Defensive, Intelligence for Recon, and nothing for other kinds. Count stays 0, so adding
        /// this to a total leaves the troop count unchanged. Types without support parameters
        /// return null.
        /// </summary>
        public static TroopsInfo GetStrategyBonus(UserReadGuard user, SceneObjectType so, Dictionary<int, long> troopsByCount, long count)
        {
            if (so == null || so.TroopsInfo == null || so.TroopsInfo.SupportParameters == null)
            {
                return null;
            }
            var currentpGroup = user.Troops.GetStrategyExistingSupportGroup(so, troopsByCount, count);
            var currentPanelBonus = user.Troops.GetStrategyCurrentBonus(so, currentpGroup);
            var kindid = so.TroopsInfo.KindId;
            return new TroopsInfo
            {
                Attack = kindid == 0 ? currentPanelBonus : 0,
                Defence = kindid == TroopsKindId.Defensive ? currentPanelBonus : 0,
                Intelligence = kindid == TroopsKindId.Recon ? currentPanelBonus : 0
            };
        }

        /// <summary>
        /// Multiplies per-unit power by count and floors each product; for example, attack 2.5 per
        /// unit with count 3 gives 7. Recon types get no attack. isBonusIncluded chooses the
        /// bonus-aware power over the pure variants for all three values.
        /// </summary>
        public static TroopsInfo GetTroopInfo(UserReadGuard user, SceneObjectType so, long count, bool isBonusIncluded, UserRef<Location> emitterRef = default(UserRef<Location>))
        {
            if (so == null || so.TroopsInfo == null)
            {
                return null;
            }
            var attack = 0d;
            if (so.TroopsInfo != null && so.TroopsInfo.KindId != TroopsKindId.Recon)
            {
                attack = isBonusIncluded
                    ? user.Troops.GetAttackPower(so)
                    : user.Troops.GetPureAttackPower(so);
            }
            var defence = isBonusIncluded
                ? GetAverageDefenderPower(user, so, emitterRef)
                : user.Troops.GetPureAverageDefenderPower(so);

            var intelligence = isBonusIncluded
                 ? user.Troops.GetReconPower(so)
                 : user.Troops.GetPureReconPower(so);
            return new TroopsInfo
            {
                Count = count,
                Attack = Math.Floor(attack * count),
                Defence = Math.Floor(defence * count),
                Intelligence = Math.Floor(intelligence * count)
            };
        }

        /// <summary>
        /// The emitter-specific defender power is used only when an emitter reference is given.
        /// </summary>
        private static double GetAverageDefenderPower(UserReadGuard user, SceneObjectType so, UserRef<Location> emitterRef)
        {
            return emitterRef.IsNull
                ? user.Troops.GetAverageDefenderPower(so)
                : user.Troops.GetAverageDefenderPower(so, emitterRef.Get(user));
        }

        /// <summary>
        /// Returns the total antigen of troops whose selected quantity is above zero.
        /// </summary>
        public static float GetTroopsAntigen(UserReadGuard user, IEnumerable<TroopItemContext> troopsCollection)
        {
            float antigen;
            var selectedAttackers = troopsCollection.Where(t => t.SelectableTroop.SelectedQuantity > 0);
            CalculateTroopsAntigen(user, selectedAttackers, out antigen);
            return antigen;
        }

        /// <summary>
        /// CalculateAntigenInfo is called on each selected troop before its SelectedTroopsAntigen
        /// is read as a double and narrowed to float.
        /// </summary>
        public static void CalculateTroopsAntigen(UserReadGuard user, IEnumerable<TroopItemContext> troopsList, out float antigen)
        {
            antigen = 0f;
            foreach (var troop in troopsList.Where(troop => troop.SelectableTroop.SelectedQuantity > 0))
            {
                troop.SelectableTroop.CalculateAntigenInfo(user);
                antigen += (float)(double)(ReadProperty<double>)troop.SelectableTroop.SelectedTroopsAntigen;
            }
        }

        /// <summary>
        /// Returns the antigen of one unit of the type, with bonuses.
        /// </summary>
        public static double GetSingleTroopAntigen(UserReadGuard user, int typeId)
        {
            return GetSingleTroopAntigen(user, typeId, 1);
        }

        public static double GetSingleTroopAntigen(UserReadGuard user, int typeId, long count)
        {
            return user.Troops.TroopsToAntigenWithBonuses(typeId, count);
        }

        /// <summary>
        /// Null troops give 0 capacity.
        /// </summary>
        public static double GetTotalResCapacity(UserReadGuard user, Troops troops, TroopsKindId kindId)
        {
            return troops == null ? 0 : user.Troops.GetTroopsResourcesCapacity(troops, kindId);
        }

        /// <summary>
        /// Null troops give 0.
        /// </summary>
        public static long GetTotalTroopsAmount(Troops troops)
        {
            return troops == null ? 0 : troops.Capacity();
        }

        /// <summary>
        /// Sums counts across all types, and null gives 0; for example, {1:10, 2:5} gives 15.
        /// </summary>
        public static long GetTotalTroopsAmount(Dictionary<int, long> troops)
        {
            return troops == null ? 0 : troops.Sum(troop => troop.Value);
        }

        #endregion
    }
}
