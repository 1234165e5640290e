/*
 * Tracks a user's stock of one black market item type as a plain count plus an optional list of
 * expiry dates. It reports how many are still active at a given time and is overwritten from
 * another copy through Update.
 */
using Assets.Core.Model.Gameplay.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BmiBox : IUpdatable<BmiBox>
    {
        [Json.Json("c")]
        public int Count;

        [Json.Json("e")]
        public List<DateTime> ExpiryDates;

        /// <summary>
        /// With no dates, the stored Count is returned as is. With dates, Count is ignored and only
        /// dates strictly after time are counted: dates 10:00 and 12:00 give 1 at 11:00 and 0 at
        /// exactly 12:00.
        /// </summary>
        public int GetAciveCount(DateTime time)
        {
            if (ExpiryDates == null || ExpiryDates.Count == 0)
            {
                return Count;
            }
            return ExpiryDates.Count(ex => ex > time);
        }

        /// <summary>
        /// Returns null rather than an empty list when no dates are stored.
        /// </summary>
        public List<DateTime> GetActiveExpiryDates(DateTime time)
        {
            if (ExpiryDates == null || ExpiryDates.Count == 0)
            {
                return null;
            }
            return ExpiryDates.Where(exp => exp > time).ToList();
        }

        public void Update(UserEditGuard user, BmiBox other)
        {
            Count = other.Count;
            // Takes the other box's list reference, so both boxes share one list afterwards.
            ExpiryDates = other.ExpiryDates;
        }

        public int CalcHash()
        {
            var result = Count;
            result = (result * 397) ^ (ExpiryDates == null ? 0 : ExpiryDates.CalcHash());
            return result;
        }
    }
}
