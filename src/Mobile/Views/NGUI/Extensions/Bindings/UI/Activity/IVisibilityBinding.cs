/*
 * Exposes a bound element's overall, object and component visibility flags and a call to
 * invalidate its parent.
 */
namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Activity
{
    public interface IVisibilityBinding
    {
        bool Visible { get; }
        bool ObjectVisible { get; }
        bool ComponentVisible { get; }

        void InvalidateParent();
    }
}
