/*
 * Builds the "MakeApplePayment" request from one receipt, an optional bundle name and one DTO per
 * purchase, which copies the product id, order id, payload, purchase time and price. Crediting the
 * result is left to BasePayCmd.
 */
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Payments
{
    public class PayAppleCmd : BasePayCmd<PayAppleCmd.Input>
    {
        public PayAppleCmd(System.Collections.Generic.List<Dependencies.Payments.Purchase> purchases, string receipt, string bundleName = null) : base(purchases)
        {
            // Reads the Purchases field set by the base constructor. Select keeps its order, which
            // BasePayCmd relies on when it reads Results by index.
            Init("MakeApplePayment", new Input
            {
                BundleName = bundleName,
                ReceiptData = receipt,
                Purchases = Purchases.Select(p => new ApplePurchaseDto
                {
                    ProductId = p.ProductId,
                    TransactionId = p.OrderId,
                    DeveloperPayload = p.DeveloperPayload,
                    PurchaseDate = p.PurchaseTime,
                    PriceAmount = p.PriceAmount,
                    PriceCurrencyCode = p.PriceCurrencyCode
                }).ToList()
            });
        }

        public class Input
        {
            [JsonAttribute("a")]
            public string BundleName;

            [JsonAttribute("d")]
            public string ReceiptData;

            [JsonAttribute("p")]
            public System.Collections.Generic.List<ApplePurchaseDto> Purchases;
        }

        public class ApplePurchaseDto
        {
            [JsonAttribute("p")]
            public string ProductId;

            /// <summary>
            /// Filled from the purchase's OrderId.
            /// </summary>
            [JsonAttribute("t")]
            public string TransactionId;
            
            [JsonAttribute("dp")]
            public string DeveloperPayload;

            [JsonAttribute("pd")]
            public long PurchaseDate;

            [JsonAttribute("a")]
            public string PriceAmount;

            [JsonAttribute("c")]
            public string PriceCurrencyCode;
        }
    }
}
