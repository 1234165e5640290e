/*
 * Re-executes the target BaseLayout on every watched change, and does nothing while TargetObject
 * is unset.
 */
using Assets.Mobile.Views.NGUI.Extensions.Layouts;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public class LayoutResetListener : BaseBindingListener<BaseLayout> {
        protected override void OnChange() {
        	if(TargetObject)
        		TargetObject.Execute();
        }
    }
}
