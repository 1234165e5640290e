/*
 * Troop usage: Info (0, the default) or Selectable.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum TroopsUsageType
    {
        Info,
        Selectable
    }
}
