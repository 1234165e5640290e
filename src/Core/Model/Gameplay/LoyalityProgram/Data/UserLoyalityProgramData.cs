/*
 * Per-user loyalty-program state: one pending-prize flag per day (element 0 is day 1, as the
 * wrapper reads it) and the current day; Update takes the other instance's array reference.
 */
using Assets.Core.Model.Gameplay.Quests;
using Json;

namespace Assets.Core.Model.Gameplay.LoyalityProgram.Data
{
    public class UserLoyalityProgramData : IUpdatable<UserLoyalityProgramData>
    {
        [Json("p")]
        public bool[] DaysWithPrize;

        [Json("d")]
        public int CurrentLoyalityProgramDay;

        public void Update(UserEditGuard user, UserLoyalityProgramData other)
        {
            DaysWithPrize = other.DaysWithPrize;
            CurrentLoyalityProgramDay = other.CurrentLoyalityProgramDay;
        }

        /// <summary>
        /// Mixes the current day with the flags' hash using the 397 multiplier; a null array adds
        /// 0, so day 4 with no flags hashes to 1588.
        /// </summary>
        public int CalcHash()
        {
            int loyalityHash = CurrentLoyalityProgramDay;
            loyalityHash = (loyalityHash * 397) ^ (DaysWithPrize == null ? 0 : DaysWithPrize.CalcHash(b => b.GetHashCode()));
            return loyalityHash;
        }
    }
}
