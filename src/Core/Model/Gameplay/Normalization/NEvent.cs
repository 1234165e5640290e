/*
 * Normalization event that advances the user's resources from fromTime to toTime by adding troop
 * upkeep to sector production and stepping through the interval in sub-periods. At a zero point,
 * unless starvation is allowed, troops are removed in die-priority order. Each removed unit
 * refunds a compensation, and the hourly money rates are cut before the next step. Thresholds,
 * mined-resource stats and the resource cache are updated after the loop. The subclasses shown
 * derive from it and override PostProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEvent : NEventBase
    {
        public NEvent(DateTime time)
            : base(time)
        {
        }

        protected override void NormalizeResources(UserEditGuard user, DateTime fromTime, DateTime toTime)
        {
            var sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
            var troopsResources = CalculateTroopsResources(user);

            sectorResources.RealPerHour.Add(troopsResources);
            sectorResources.RealPerHourWithoutStorage.Add(troopsResources);

            var troops = user.Troops.Get();
            // Despite its name this holds hours, as do zeroHoursSeconds and period; a 90-minute
            // span gives 1.5.
            var fullSeconds = (toTime - fromTime).TotalHours;
            List<SceneObjectType> troopsTypes = null;

            var accountResourcesPerPeriod = new Resources();
            while (fullSeconds > 0)
            {
                // A result of zero or less sends this step into troop removal below.
                var zeroHoursSeconds = CalculateZeroHour(user.Resources, sectorResources);
                // With starvation allowed, the whole remaining span is processed in one step and
                // no troops are removed.
                if (AppModel.Settings.Features.AllowTroopsStarvation)
                {
                    zeroHoursSeconds = fullSeconds;
                }

                if (zeroHoursSeconds <= 0)
                {
                    if (troopsTypes == null)
                    {
                        troopsTypes = GetTroopsTypes(user);
                    }

                    if (troopsTypes.Count == 0)
                    {
                        // No removable troops remain, so MaxValue makes the step cover the rest of
                        // the span.
                        zeroHoursSeconds = Double.MaxValue;
                    }
                    else
                    {
                        var type = troopsTypes[0]; // we take it from the beginning of the list
                        var troopsInfo = type.TroopsInfo.GetLevelInfo(1);

                        var compensation = CalculateTroopsCompensation(type);

                        // Units needed for their refunds to cover a negative money balance: Money
                        // -250 with compensation.Money 100 gives ceil(2.5) = 3. A compensation
                        // whose integer money is zero sets no bound.
                        var limit = (int) compensation.Money != 0 ? (long)Math.Ceiling(-user.Resources.Raw.Money / compensation.Money) : long.MaxValue;

                        if (limit == 0)
                        {
                            // Forces at least one unit out, so the loop makes progress.
                            limit = 1;
                        }

                        // Clamped to the number of units of this type actually held.
                        if (limit > troops.CountByType[type.Id])
                        {
                            limit = troops.CountByType[type.Id];
                        }

                        troops.CountByType[type.Id] -= limit;

                        // An emptied type leaves both the troop counts and the local list, so the
                        // next removal takes the next die priority.
                        if (troops.CountByType[type.Id] == 0)
                        {
                            troops.CountByType.Remove(type.Id);
                            troopsTypes.RemoveAt(0);
                        }

                        user.Troops.OnTroopsChanged.Enqueue();

                        // The refund is per unit, so it is multiplied by the removed count before
                        // being added to balances.
                        compensation.Scale(limit);
                        user.Resources.Add(compensation);

                        // workaround to calculate intermediate resources correctly
                        sectorResources.RealPerHour.Money -= limit*troopsInfo.Resources.Money;
                        sectorResources.RealPerHourWithoutStorage.Money -= limit*troopsInfo.Resources.Money;
                    }
                }

                // Step length is the shorter of the time to the zero point and the span remaining.
                var period = zeroHoursSeconds >= fullSeconds ? fullSeconds : zeroHoursSeconds; // [H]

                // Subtracting zeroHoursSeconds, not period, still ends the loop, because a zero
                // point beyond the span drops fullSeconds to zero or below.
                if (period > 0)
                {
                    UpdateLocalStorages(sectorResources, period, accountResourcesPerPeriod);
                    var rpm = UpdateAccount(user, sectorResources, period);
                    // A negative money result for a step is not counted as mined.
                    if (rpm.Money < 0)
                    {
                        rpm.Money = 0;
                    }
                    accountResourcesPerPeriod.Add(rpm);
                    fullSeconds -= zeroHoursSeconds;
                }
            }

            ApplyThreshold(user.Resources, sectorResources, accountResourcesPerPeriod);
            user.Stats.MinedResources(accountResourcesPerPeriod);
            user.Resources.Cache(sectorResources, troopsResources);
        }

        /// <summary>
        /// Held troop types except CyborgUnit1, sorted by ascending DiePriority, so index 0 is
        /// removed first.
        /// </summary>
        private static List<SceneObjectType> GetTroopsTypes(UserReadGuard user)
        {
            var types = user.Troops.Get().CountByType.Keys
                            .Where(sotId => sotId != (int)TroopsTypeId.CyborgUnit1)
                            .Select(StaticData.GetObjectType)
                            .OrderBy(sot => sot.TroopsInfo.DiePriority)
                            .ToList();

            return types;
        }

        /// <summary>
        /// Per-unit refund is half the saleable price with gold zeroed. A Biochips price is copied
        /// into three resource slots first. If the integer money is zero, the negated level-1
        /// Resources.Money is used instead.
        /// </summary>
        private static Resources CalculateTroopsCompensation(SceneObjectType sot)
        {
            var si = StaticData.GetTroopsSaleableLevelInfo(sot);
            var goldPrice = si.Price.Biochips > 0
                                ? new Resources(0, si.Price.Biochips, si.Price.Biochips, si.Price.Biochips, 0, 0, 0)
                                : si.Price;
            var compensation = Resources.Scale(goldPrice, 0.5);
            compensation.GoldMoney = 0;

            if ((int) compensation.Money == 0)
            {
                compensation.Money = -sot.TroopsInfo.GetLevelInfo(1).Resources.Money;
            }

            return compensation;
        }
    }
}
