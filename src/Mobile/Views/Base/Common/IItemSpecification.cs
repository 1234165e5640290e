/*
 * Exposes a settable float LifeTime for an item.
 */
namespace Assets.Mobile.Views.Base.Common
{
    public interface IItemSpecification
    {
        float LifeTime { get; set; }
    }
}
