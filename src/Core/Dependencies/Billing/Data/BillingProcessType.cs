/*
 * Billing process kinds, numbered explicitly from one to four.
 */
namespace Assets.Core.Dependencies.Billing.Data
{
    public enum BillingProcessType
    {
        Transaction = 1,
        Payment = 2,
        RegularPacksLoaded = 3,
        FbMobileRatesLoaded = 4
    }
}
