/*
 * Troop icon styles: Normal (0, the default), MiniSize and Reward.
 */
namespace Assets.Mobile.Views.Military.Binding
{
    public enum TroopsIconStyle
    {
        Normal,
        MiniSize,
        Reward
    }
}
