/*
 * Animates the RectTransform's sizeDelta between the base class's _from and _to values. The Play
 * and PlayReverse overloads only set the duration first.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    [RequireComponent(typeof(RectTransform))]
    public class UUITweenSizeDelta : Tweener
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

            // Assigning the Vector3 to the Vector2 sizeDelta drops z. sizeDelta is the size beyond
            // the anchor span, so it equals the visible size only when the anchors meet.
            _tweenTarget.sizeDelta = size;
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
