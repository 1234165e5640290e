namespace Assets.Core.Dependencies.Billing.Data
{
    public enum PromoType
    {
        /// <summary>
        /// Триггер
        /// </summary>
        Trigger = 1,

        /// <summary>
        /// Агрессивная скидка
        /// </summary>
        AggressiveDiscount = 2
    }
}
