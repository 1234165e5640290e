/*
 * Four members: None (0, the default), Horizontal, Vertical and Both.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public enum FliType
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
