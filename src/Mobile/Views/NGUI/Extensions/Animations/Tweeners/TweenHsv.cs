using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners
{
    /// <summary>
    /// Tweens the HSV of the widget on this object.
    /// </summary>
    public class TweenHsv : UITweener
    {
        public Vector3 from = new Vector3(0f, 1f, 1f);
        public Vector3 to = new Vector3(0f, 1f, 1f);

        private UIWidget _widget;

        public Vector3 value
        {
            get { return Widget != null ? Widget.Hsv : to; }
            set
            {
                if (Widget != null)
                {
                    Widget.Hsv = value;
                }
            }
        }

        private UIWidget Widget
        {
            get
            {
                if (_widget == null)
                {
                    _widget = GetComponent<UIWidget>();
                }
                return _widget;
            }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            value = Vector3.Lerp(from, to, factor);
        }

        /// <summary>
        /// Starts a tween on go from its current HSV to hsv; a duration of zero applies hsv at once.
        /// </summary>
        public static TweenHsv Begin(GameObject go, float duration, Vector3 hsv)
        {
            var tween = Begin<TweenHsv>(go, duration);
            tween.from = tween.value;
            tween.to = hsv;

            if (duration <= 0f)
            {
                tween.Sample(1f, true);
                tween.enabled = false;
            }

            return tween;
        }
    }
}
