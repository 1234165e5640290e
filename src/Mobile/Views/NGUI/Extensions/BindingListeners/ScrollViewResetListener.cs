/*
 * Resets the enclosing ScrollView on each watched change, either at once or on the next frame
 * depending on ResetInstantly. Layout changes count only when ResetByLayout is set, and
 * SubscribeMode picks which widget events count. With ResetOnceAfterOnEnable, only the first reset
 * after each enable goes through, because OnDisabled clears _resetDone.
 */
using Assets.Mobile.Views.NGUI.Extensions.UI;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public class ScrollViewResetListener : BaseBindingListener {
        public enum WidgetReactions {
            OnPositionChanged,
            OnSizeChanged,
            Both
        }

        public ScrollView ScrollView;

        public bool ResetByLayout;

        public bool ResetInstantly;

        public bool ResetOnceAfterOnEnable;
        public WidgetReactions SubscribeMode = WidgetReactions.OnSizeChanged;

        private bool _resetDone;

        protected override bool EnableLayoutProcessing {
            get { return ResetByLayout; }
        }

        protected override void OnDisabled() {
            _resetDone = false;
            base.OnDisabled();
        }

        protected override void SubscribeWidget() {
            if (!Widget) return;

            switch (SubscribeMode) {
                case WidgetReactions.OnPositionChanged:
                    Widget.OnPositionChanged += OnChange;
                    break;
                case WidgetReactions.OnSizeChanged:
                    Widget.OnSizeChanged += OnChange;
                    break;
                case WidgetReactions.Both:
                    base.SubscribeWidget();
                    break;
            }
        }

        protected override void UnsubscribeWidget() {
            // Unsubscribing relies on SubscribeMode still matching the mode used to subscribe.
            if (!Widget) return;

            switch (SubscribeMode) {
                case WidgetReactions.OnPositionChanged:
                    Widget.OnPositionChanged -= OnChange;
                    break;
                case WidgetReactions.OnSizeChanged:
                    Widget.OnSizeChanged -= OnChange;
                    break;
                case WidgetReactions.Both:
                    base.UnsubscribeWidget();
                    break;
            }
        }

        protected override void OnStart() {
            if (!ScrollView) {
                // With none assigned, the nearest ScrollView up the hierarchy is used. Start runs
                // OnStart before the first OnChange.
                ScrollView = GetComponentInParent<ScrollView>();
            }
        }

        protected override void OnChange() {
            if (ResetOnceAfterOnEnable && _resetDone) return;
            if (!ScrollView) return;

            if (ResetInstantly) {
                ScrollView.ResetPosition();
            } else {
                ScrollView.ResetOnNextFrame();
            }

            // Set only after an actual reset, so a call with no ScrollView does not use up the
            // single allowed reset.
            _resetDone = true;
        }
    }
}
