using Assets.Core.Dependencies.Utility;

namespace Assets.Core.Dependencies.Payments
{
    /// <summary>
    /// Bridge to the store's native plugin: requests go out as static calls, answers come back to
    /// Receiver. Where no store answers, CanMakePurchases is false and nothing is bought.
    /// </summary>
    public static class PaymentsPlugin
    {
        private const string ReceiverName = "PaymentsReceiver";

        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("payments.PaymentsPlugin");

        public static PaymentsReceiver Receiver { get; private set; }

        /// <summary>
        /// Repeated calls return early, so the receiver is made and the plugin told of it once.
        /// </summary>
        public static void Init()
        {
            if (Receiver != null)
                return;

            var receiverObject = PluginsHelper.CreateOrGetGameObject(ReceiverName, true);
            Receiver = PluginsHelper.AddComponentOrUseExists<PaymentsReceiver>(receiverObject);
            AndroidHelper.CallStaticMethod("Init", ReceiverName);
        }

        public static bool CanMakePurchases()
        {
            return AndroidHelper.CallStaticMethod<bool>("CanMakePurchases");
        }

        public static string GetReceipt()
        {
            return AndroidHelper.CallStaticMethod<string>("GetReceipt");
        }

        public static void LoadStore(string[] productIds)
        {
            AndroidHelper.CallStaticMethod("LoadStore", (object) productIds);
        }

        public static void PurchaseItem(string productId, string payload, string hash)
        {
            AndroidHelper.CallStaticMethod("PurchaseItem", productId, payload, hash);
        }

        public static void ConsumeItem(string productId)
        {
            AndroidHelper.CallStaticMethod("ConsumeItem", productId);
        }
    }
}
