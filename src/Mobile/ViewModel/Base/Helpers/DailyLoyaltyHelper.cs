/*
 * Derives daily loyalty-program display states by comparing each program day with the user's
 * current day and prize record, and fetches the current day's prize from static data.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class DailyLoyaltyHelper
    {
        public static bool GetLoyaltyState(UserReadGuard user,LoyalityProgramDay day)
        {
            // True only for days after the current day; with current day 3, day 4 gives true and
            // day 3 false.
            return day.Day > user.LoyalityProgram.CurrentDay;
        }

        public static bool? GetLoyaltyPrizeState(UserReadGuard user, LoyalityProgramDay day,bool isNewDay)
        {
            if (isNewDay)
            {
                // For a new day, null is returned instead of a prize state.
                return null;
            }
            return !user.LoyalityProgram.DayWithPrize(day.Day);
        }

        public static UserPrize GetCurrentLoyaltyProgramPrize(UserReadGuard user)
        {
           // CurrentDay is used as 1-based, so day 1 reads index 0; a null list or null entry
           // yields null.
           return StaticData.Current.LoyaltyProgramData.LoyalityProgramDays != null? StaticData.Current.LoyaltyProgramData.LoyalityProgramDays[user.LoyalityProgram.CurrentDay - 1]?.Prize:null;
        }
    }
}
