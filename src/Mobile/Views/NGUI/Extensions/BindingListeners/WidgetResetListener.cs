/*
 * On every watched change, resets and updates TargetRect's anchors. At start it falls back to a
 * UIRect on the same object.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public class WidgetResetListener : BaseBindingListener {
        public UIRect TargetRect;

        protected override void OnStart() {
            if (!TargetRect) {
                TargetRect = GetComponent<UIRect>();
            }
        }

        protected override void OnChange() {
            if (TargetRect) {
                TargetRect.ResetAndUpdateAnchors();
            }
        }
    }
}
