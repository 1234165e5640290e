// Stand-in of the store plugin's Java side (the class payments.PaymentsPlugin that the game calls
// through AndroidJavaClass): it answers the game's receiver object, named at Init, as the plugin
// does (UnitySendMessage). It gives each product it is asked for, titled by its id, and answers
// each purchase as not paid: nothing is bought here. Only a test's own call on the receiver
// (OnPurchasesSucceeded) makes a purchase paid.
using System.Linq;
using System.Text.Json;

namespace UnityEngine;

internal static class AndroidStore
{
    public const string ClassName = "payments.PaymentsPlugin";

    /// <summary>The EPaymentErrorCode the plugin reports a failed purchase with.</summary>
    private const int PurchaseError = -1000;

    private static string _receiver;

    public static object Call(string methodName, object[] args)
    {
        switch (methodName)
        {
            case "Init":
                _receiver = (string)args[0];
                return null;
            case "CanMakePurchases":
                return true;
            case "GetReceipt":
                return string.Empty;
            case "LoadStore":
                Send("OnStoreProductsLoaded", JsonSerializer.Serialize(((string[])args[0]).Select(id => new { sku = id, title = id, price = "" })));
                return null;
            case "PurchaseItem":
                Send("OnPurchaseFailed", JsonSerializer.Serialize(new { c = PurchaseError, m = "Not paid: " + args[0] }));
                return null;
            case "ConsumeItem":
                Send("OnConsumeSucceeded", (string)args[0]);
                return null;
            default:
                return null;
        }
    }

    private static void Send(string methodName, string message)
    {
        var receiver = _receiver == null ? null : GameObject.Find(_receiver);
        if (receiver != null)
            receiver.SendMessage(methodName, message);
    }
}
