/*
 * Payment provider identifiers carrying fixed, non-contiguous integer codes rather than sequential
 * values.
 */
namespace Assets.Core.Dependencies.Billing.Data
{
    public enum PaymentProviderType
    {
        MailRu = 3,
        Classmates = 4,
        Terrabank = 5,
        Vkontakte = 6,
        Facebook = 12
    }
}
