/*
 * Static entry for one loyalty-program day, holding its number, optional prize and special-day
 * flag.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.LoyalityProgram.Data
{
    public class LoyalityProgramDay
    {
        [Json("d")]
        public int Day;

        [Json("p")]
        public UserPrize Prize;

        [Json("s")]
        public bool IsSpecialDay;
    }
}
