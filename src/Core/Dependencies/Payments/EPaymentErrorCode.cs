/*
 * In-app purchase error codes, all negative and numbered consecutively from -1000 down to -1009,
 * keeping them apart from zero and positive values.
 */
namespace Assets.Core.Dependencies.Payments
{
    public enum EPaymentErrorCode
    {
        InAppPurchaseError = -1000,
        InAppUserCanceled = -1001,
        InAppItemAlreadyOwned = -1002,
        InAppHasNotMyPayments = -1003,
        InAppInitFailed = -1004,
        InAppBillingUnavailable = -1005,
        InAppInventoryLoadFailed = -1006,
        InAppConsumeFailed = -1007,
        InAppEmptyProducts = -1008,
        InAppValidationFailed = -1009
    }
}
