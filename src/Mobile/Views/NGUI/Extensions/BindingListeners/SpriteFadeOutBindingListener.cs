/*
 * Watches binding changes only. Each change sets the target sprite's alpha to 0 and plays Tween
 * forward from there.
 */
namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public class SpriteFadeOutBindingListener : BaseBindingListener<UISprite> {
        public TweenAlpha Tween;

        protected override bool EnableLayoutProcessing {
            get { return false; }
        }

        protected override bool EnableLocalizerProcessing {
            get { return false; }
        }

        protected override bool EnableWidgetProcessing {
            get { return false; }
        }

        protected override void OnChange() {
            TargetObject.alpha = 0f;
            Tween.PlayForward();
        }
    }
}
