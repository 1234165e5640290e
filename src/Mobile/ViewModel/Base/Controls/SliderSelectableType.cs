/*
 * Values are pinned to 0 and 1, so reordering the members keeps their numbers.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum SliderSelectableType
    {
        Varia = 0,
        ConstructionBlock = 1
    }
}
