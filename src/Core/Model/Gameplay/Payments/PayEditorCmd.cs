/*
 * Sends "MakeEditorPayment" with one purchase that carries only a product id, so the base credits
 * it like any other purchase.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Payments
{
    public class PayEditorCmd : BasePayCmd<PayEditorCmd.Input>
    {
        public PayEditorCmd(string productId) : base(new System.Collections.Generic.List<Dependencies.Payments.Purchase>
        {
            new Dependencies.Payments.Purchase
            {
                ProductId = productId
            }
        })
        {
            Init("MakeEditorPayment", new Input
            {
                ProductId = productId
            });
        }

        public class Input
        {
            [JsonAttribute("p")]
            public string ProductId;
        }
    }
}
