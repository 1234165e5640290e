/*
 * Third-party payment markers with Unknown at 0, so an unset value reads as Unknown.
 */
namespace Assets.Core.Model.Gameplay.Stats
{
    public enum ThirdPartyPaymentFlag
    {
        Unknown = 0,
        FbTrialPay = 1,
        FacebookNppPayment = 2,
    }
}
