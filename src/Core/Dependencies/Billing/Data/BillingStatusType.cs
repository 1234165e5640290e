/*
 * Three billing outcome states with explicit integer values from one to three.
 */
namespace Assets.Core.Dependencies.Billing.Data
{
    public enum BillingStatusType
    {
        Success = 1,
        Error = 2,
        Initiated = 3,
    }
}
