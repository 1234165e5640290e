/*
 * On every watched change, resets and updates the anchors of each non-null entry in TargetRects,
 * and skips a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public class WidgetMultiResetListener : BaseBindingListener {
        public List<UIRect> TargetRects;

        protected override void OnChange() {
            if (TargetRects == null || TargetRects.Count <= 0) return;
            var rects = TargetRects.Where(rect => rect);
            foreach (var uiRect in rects) {
                uiRect.ResetAndUpdateAnchors();
            }
        }
    }
}
