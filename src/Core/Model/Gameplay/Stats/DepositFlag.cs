/*
 * Deposit markers from Normal at 0 through 12, with 1 unassigned. These are single values, not
 * combinable bits: 3 and 5 are members in their own right.
 */
namespace Assets.Core.Model.Gameplay.Stats
{
    public enum DepositFlag
    {
        Normal = 0,
        FirstDepositQuest = 2,
        EarnedAmount = 3,
        BlackFridaySale = 4,
        FacebookMobilePayment = 5,
        UnlimitedWeekend = 6,
        MayHolidays = 7,
        FacebookMobilePaymentPe = 8,
        JulyThe4Th = 9,
        LaborDay = 10,
        FacebookGiftCardPayment = 11,
        FacebookNppPayment = 12,
    }
}
