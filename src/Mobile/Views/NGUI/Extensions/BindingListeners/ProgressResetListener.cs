/*
 * Forces the assigned UIProgressBar to refresh on every watched change.
 */
namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    internal class ProgressResetListener : BaseBindingListener<UIProgressBar> {
        protected override void OnChange() {
        	if(TargetObject)
        		TargetObject.ForceUpdate();
        }
    }
}
