/*
 * Swipe directions: Horizontal (0, the default), Vertical or Any.
 */
namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public enum Movements
    {
        Horizontal,
        Vertical,
        Any
    }
}
