/*
 * Promotion states with sparse values 0, 5, 8 and 9; the numbers in between are not members.
 */
namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public enum TriggerPromotionStateId
    {
        NotRead = 0,
        IsRead = 5,
        Closed = 8,
        Bought = 9,
    }
}
