using Json;

namespace Assets.Core.Dependencies.Payments
{
    /// <summary>
    /// A store purchase as the payments plugin reports it. OriginalJson and Signature are the
    /// store's signed data (Google); OrderId is the transaction id (Apple).
    /// </summary>
    public class Purchase
    {
        [Json("productId")] public string ProductId;
        [Json("orderId")] public string OrderId;
        [Json("developerPayload")] public string DeveloperPayload;
        [Json("purchaseTime")] public long PurchaseTime;
        [Json("priceAmount")] public string PriceAmount;
        [Json("priceCurrencyCode")] public string PriceCurrencyCode;
        [Json("originalJson")] public string OriginalJson;
        [Json("signature")] public string Signature;

        public override string ToString()
        {
            return string.Format("Purchase [ProductId={0}] [OrderId={1}] [Payload={2}] [Time={3}]", ProductId, OrderId, DeveloperPayload, PurchaseTime);
        }
    }
}
