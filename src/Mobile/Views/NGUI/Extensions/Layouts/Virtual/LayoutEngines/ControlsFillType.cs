/*
 * Gives two control fill orders: Natural (0) and Reverse (1).
 */
namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public enum ControlsFillType
    {
        Natural,
        Reverse
    }
}
