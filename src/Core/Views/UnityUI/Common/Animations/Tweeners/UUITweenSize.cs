/*
 * Resizes the RectTransform on the same object between the base class's _from and _to values while
 * keeping its current anchors. The Play and PlayReverse overloads only replace the duration before
 * handing over to the base playback.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    [RequireComponent(typeof(RectTransform))]
    public class UUITweenSize: Tweener
    {
        private RectTransform _tweenTarget;

        protected void Awake()
        {
            _tweenTarget = GetComponent<RectTransform>();
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget()) return;

            Vector3 size = Vector3.Lerp(_from, _to, GetEvaluatedValue(floatPercentage));

            // Only x and y are used, each on its own axis; from (100, 50) to (200, 50) at 0.5
            // gives a width of 150 and a height of 50.
            _tweenTarget.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            _tweenTarget.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }

        public override bool ValidTarget()
        {
            return _tweenTarget;
        }

        public void Play(float newDuration)
        {
            _duration = newDuration;
            Play();
        }

        public void PlayReverse(float newDuration)
        {
            _duration = newDuration;
            PlayReverse();
        }
    }
}
