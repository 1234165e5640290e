namespace Assets.Core.Dependencies.Payments
{
    /// <summary>
    /// A store purchase as the payments plugin reports it. OriginalJson and Signature are the
    /// store's signed data (Google); OrderId is the transaction id (Apple).
    /// </summary>
    public class Purchase
    {
        public string ProductId;
        public string OrderId;
        public string DeveloperPayload;
        public long PurchaseTime;
        public string PriceAmount;
        public string PriceCurrencyCode;
        public string OriginalJson;
        public string Signature;

        public override string ToString()
        {
            return string.Format("Purchase [ProductId={0}] [OrderId={1}] [Payload={2}] [Time={3}]", ProductId, OrderId, DeveloperPayload, PurchaseTime);
        }
    }
}
