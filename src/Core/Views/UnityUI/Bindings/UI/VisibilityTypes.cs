/*
 * Two visibility methods: ByColor (0, the default) and ByCanvasGroup.
 */
namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public enum VisibilityTypes
    {
        ByColor,
        ByCanvasGroup
    }
}
