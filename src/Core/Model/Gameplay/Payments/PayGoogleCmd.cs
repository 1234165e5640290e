/*
 * Builds the "MakeGooglePayment" request, sending each purchase's original JSON and its signature
 * along with its price amount and currency; the bundle name is null unless given. Crediting the
 * result is left to BasePayCmd.
 */
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Payments
{
    public class PayGoogleCmd : BasePayCmd<PayGoogleCmd.Input>
    {
        public PayGoogleCmd(System.Collections.Generic.List<Dependencies.Payments.Purchase> purchases, string bundleName = null) : base(purchases)
        {
            // Built from the Purchases field set by the base constructor. Select keeps its order,
            // which BasePayCmd relies on when it reads Results by index.
            Init("MakeGooglePayment", new Input
            {
                BundleName = bundleName,
                Purchases = Purchases.Select(p => new GooglePurchaseDto
                {
                    PurchaseData = p.OriginalJson,
                    PurchaseDataSignature = p.Signature,
                    PriceAmount = p.PriceAmount,
                    PriceCurrencyCode = p.PriceCurrencyCode
                }).ToList()
            });
        }

        public class Input
        {
            [JsonAttribute("a")]
            public string BundleName;

            [JsonAttribute("p")]
            public System.Collections.Generic.List<GooglePurchaseDto> Purchases;
        }

        public class GooglePurchaseDto
        {
            /// <summary>
            /// Filled from the purchase's OriginalJson, which the signature below is sent with.
            /// </summary>
            [JsonAttribute("d")]
            public string PurchaseData;

            [JsonAttribute("s")]
            public string PurchaseDataSignature;

            [JsonAttribute("a")]
            public string PriceAmount;

            [JsonAttribute("c")]
            public string PriceCurrencyCode;
        }
    }
}
