/*
 * Four payment provider modes, numbered explicitly from one to four.
 */
namespace Assets.Core.Dependencies.Billing.Data
{
    public enum PaymentProviderMode
    {
        FacebookDefault = 1,
        FacebookMobile = 2,
        FacebookNpp = 3,
        FacebookGift = 4,
    }
}
