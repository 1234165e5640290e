/*
 * Outcome codes for purchase validation, numbered explicitly from 0 to 12. Unknown is 0, so a
 * result that was never set does not read as Success.
 */
using System;

namespace Assets.Core.Model.Gameplay.Payments
{
    [Serializable]
    public enum PurchaseValidationResult { 
        Unknown = 0,
        Success = 1,
        InvalidSignature = 2,
        InvalidPayload = 3,
        Duplicate = 4,
        InvalidProduct = 5,
        InvalidUser = 6,
        InvalidCluster = 7,
        PurchaseExpired = 8,
        InvalidApp = 9,
        InvalidTransactionId = 10,
        InvalidReceipt = 11,
        ForceCloseTransaction = 12
    }
}
