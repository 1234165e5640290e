/*
 * Button states: Regular (0, the default), Recommended, Disabled and Warning.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum ButtonState
    {
        Regular,
        Recommended,
        Disabled,
        Warning
    }
}
