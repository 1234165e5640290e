/*
 * Quest is 0 and StaticDiscount is 1, in declaration order.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public enum GlobalEventCategoryId
    {
        Quest, 
        StaticDiscount
    }
}
