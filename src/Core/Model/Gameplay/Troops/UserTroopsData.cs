/*
 * Holds a user's troop state: the factory, the standing troops, missile storage, recent and timed
 * losses, and troops being healed. GetNextEvent scans the three timed-loss lists for the earliest
 * entry that expired before a given time and wraps that entry in an expiry event. Update
 * overwrites this copy from another instance and queues change notifications on the user. CalcHash
 * folds all fields into one int, and null fields count as 0.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Normalization;
using Json;


namespace Assets.Core.Model.Gameplay.Troops
{
    public class UserTroopsData : INormalizable, IUpdatable<UserTroopsData>
    {
        /// <summary>
        /// Id for the next healing entry. It starts at 1, and in this class only Update replaces
        /// it.
        /// </summary>
        [JsonAttribute("i")]
        public long NextHealingTroopsId = 1;
        [JsonAttribute("f")]
        public TroopsFactory TroopsFactory;
        [JsonAttribute("r")]
        public Troops Troops;
        [JsonAttribute("m")]
        public Troops MissileStorage;
        [JsonAttribute("t")]
        public List<Troops> RecentLosses;
        [JsonAttribute("l")]
        public DateTime? LastLossesDate;
        [JsonAttribute("o")]
        public List<TroopsLosses> TroopsLosses;
        [JsonAttribute("e")]
        public List<TroopsLosses> FreeTroopsLosses;
        [JsonAttribute("c")]
        public List<TroopsLosses> MassacreTroopsLosses;
        [JsonAttribute("h")]
        public List<TroopsHealing> HealingTroops;

        public UserTroopsData()
        {
        }

        /// <summary>
        /// time is passed by ref through all three scans, and each scan accepts only entries
        /// strictly earlier than the time left by the previous scan. Example with time 12:00, a
        /// paid entry expiring at 10:00 and a free entry at 09:00: the paid scan sets time to
        /// 10:00, the free scan sets it to 09:00, the massacre scan finds nothing, and a Free event
        /// at 09:00 is returned. On equal dates, the list scanned first keeps the entry.
        /// </summary>
        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var paidLosses = GetNextExpiredLosses(TroopsLosses, ref time);
            var freeLosses = GetNextExpiredLosses(FreeTroopsLosses, ref time);
            var massacreLosses = GetNextExpiredLosses(MassacreTroopsLosses, ref time);

            // Checked in reverse of the scan order, because a non-null result from a later scan is
            // always earlier than any earlier scan's result.
            if (massacreLosses != null)
                return new NEventTroopsLossesExpired(NEventTroopsLossesExpired.LossesType.Massacre, massacreLosses, time);

            if (freeLosses != null)
                return new NEventTroopsLossesExpired(NEventTroopsLossesExpired.LossesType.Free, freeLosses, time);

            if (paidLosses != null)
                return new NEventTroopsLossesExpired(NEventTroopsLossesExpired.LossesType.Paid, paidLosses, time);

            return null;
        }

        /// <summary>
        /// Keeps a running minimum: each accepted entry lowers time, so the result is the earliest
        /// entry expiring before the incoming time. Among equal dates, the first in the list stays.
        /// Returns null for a null list or when nothing has expired.
        /// </summary>
        private static TroopsLosses GetNextExpiredLosses(List<TroopsLosses> losses, ref DateTime time)
        {
            if (losses == null)
                return null;

            TroopsLosses result = null;
            foreach (var value in losses)
            {
                if (value.ExpirationDate >= time)
                    continue;

                result = value;
                time = value.ExpirationDate;
            }

            return result;
        }

        public void Update(UserEditGuard user, UserTroopsData other)
        {
            user.Update(ref TroopsFactory, other.TroopsFactory);
            // OnTroopsChanged is queued only when the troops actually differ, while
            // OnLossesChanged below is queued on every Update.
            if (!Troops.Equals(other.Troops))
            {
                Troops = other.Troops;
                user.Troops.OnTroopsChanged.Enqueue();
            }
            // These fields take the other instance's references, so afterwards both instances
            // share the same loss lists.
            MissileStorage = other.MissileStorage;
            RecentLosses = other.RecentLosses;
            LastLossesDate = other.LastLossesDate;
            TroopsLosses = other.TroopsLosses;
            FreeTroopsLosses = other.FreeTroopsLosses;
            MassacreTroopsLosses = other.MassacreTroopsLosses;
            NextHealingTroopsId = other.NextHealingTroopsId;
            // Healing entries are merged by matching Id rather than replaced as a whole list.
            UpdatableUtils.UpdateAll(user, ref HealingTroops, other.HealingTroops, (t, o) => t.Id == o.Id);
            user.Troops.OnLossesChanged.Enqueue();
        }

        /// <summary>
        /// Each step multiplies the running value by 397 and XORs in the next field's hash, so the
        /// field order matters. The three timed-loss lists use CalcLossesHash, which hashes their
        /// contents.
        /// </summary>
        public int CalcHash()
        {
            var result = LastLossesDate.GetHashCode();
            result = result*397 ^ (TroopsFactory == null ? 0 : TroopsFactory.CalcHash());
            result = result*397 ^ (Troops == null ? 0 : Troops.GetHashCode());
            result = result*397 ^ (MissileStorage == null ? 0 : MissileStorage.GetHashCode());
			result = result*397 ^ (RecentLosses == null ? 0 : RecentLosses.CalcHash(o => o.GetHashCode()));
			result = result * 397 ^ (TroopsLosses == null ? 0 : TroopsLosses.CalcHash(CalcLossesHash));
			result = result * 397 ^ (FreeTroopsLosses == null ? 0 : FreeTroopsLosses.CalcHash(CalcLossesHash));
			result = result * 397 ^ (MassacreTroopsLosses == null ? 0 : MassacreTroopsLosses.CalcHash(CalcLossesHash));
			result = result*397 ^ (HealingTroops == null ? 0 : HealingTroops.CalcHash(o => o.CalcHash()));
            return result;
        }

        /// <summary>
        /// Hashes the dates and the counts, so equal losses in separately built lists hash alike.
        /// The order of the counts in the map does not change the result.
        /// </summary>
        private static int CalcLossesHash(TroopsLosses losses)
        {
            var result = losses.LossesDate.GetHashCode();
            result = result*397 ^ losses.ExpirationDate.GetHashCode();
            if (losses.Losses != null)
            {
                foreach (var pair in losses.Losses.CountByType)
                    result ^= pair.Key*397 ^ pair.Value.GetHashCode();
            }
            return result;
        }
    }
}
