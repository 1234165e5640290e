/*
 * Read and write access to the user's loyalty-program state held in the game data. The read-only
 * base reports whether the feature is usable, how many days there are, the current day and whether
 * a day still has an unclaimed prize. It returns -1 or false when the state is missing. The
 * writable subclass adds only the setting of a day's prize flag, which the prize command uses.
 */
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.LoyalityProgram
{
    public abstract class LoyalityProgramWrapperReadOnly
    {
        protected UserGameData GameData;

        protected LoyalityProgramWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserLoyalityProgramData LoyalityProgramData
        {
            get
            {
                return GameData.LoyalityProgramData;
            }
        }

        public bool Enabled
        {
            get
            {
                return AppModel.Settings.Features.LoyaltyProgramEnabled && HasData;
            }
        }

        public bool HasData
        {
            get
            {
                return LoyalityProgramData != null;
            }
        }

        public int LoyalityDaysCount
        {
            get
            {
                // -1 marks missing state, apart from a program that has zero days.
                return HasData ? LoyalityProgramData.DaysWithPrize.Length : -1;
            }
        }

        public int CurrentDay
        {
            get
            {
                return HasData ? LoyalityProgramData.CurrentLoyalityProgramDay : -1;
            }
        }

        public bool DayWithPrize(int day)
        {
            // Days are 1-based: day 3 reads element 2; day 0, negative days and days past the
            // array length return false instead of throwing.
            return HasData && day >= 1 && day <= LoyalityProgramData.DaysWithPrize.Length && LoyalityProgramData.DaysWithPrize[day - 1];
        }
    }

    public class LoyalityProgramWrapper : LoyalityProgramWrapperReadOnly
    {
        public LoyalityProgramWrapper(User user) : base(user)
        {
        }
        
        /// <summary>
        /// Has no range check: callers pass a day from 1 to the array length, which the prize
        /// command's Validate ensures through DayWithPrize.
        /// </summary>
        public void SetDayPrize(int day, bool value)
        {
            LoyalityProgramData.DaysWithPrize[day - 1] = value;
        }
    }
}
