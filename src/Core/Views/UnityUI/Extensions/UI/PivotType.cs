/*
 * Two pivot choices: Top (0, the default) and Bottom.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public enum PivotType
    {
        Top,
        Bottom
    }
}
