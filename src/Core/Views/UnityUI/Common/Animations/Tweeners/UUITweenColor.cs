/*
 * Tints the Graphic on the same object from _ColorFrom to _ColorTo as the base Tweener reports
 * progress. The target is looked up once in Awake, and the Play overloads replace the colors, and
 * optionally the duration, before starting.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    public class UUITweenColor : Tweener
    {
        private Graphic _tweenTarget;

        [SerializeField] private Color _ColorFrom = Color.white;
        [SerializeField] private Color _ColorTo = Color.white;

        protected void Awake()
        {
            _tweenTarget = GetComponent<Graphic>();
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget()) return;

            // Color.Lerp works per channel and clamps t, so white to black at 0.5 gives grey (0.5,
            // 0.5, 0.5, 1).
            _tweenTarget.color = Color.Lerp(_ColorFrom, _ColorTo, GetEvaluatedValue(floatPercentage));
        }

        public override bool ValidTarget()
        {
            return _tweenTarget;
        }

        public void Play(Color from, Color to)
        {
            _ColorFrom = from;
            _ColorTo = to;
            Play();
        }

        public void Play(Color from, Color to, float duration)
        {
            _ColorFrom = from;
            _ColorTo = to;
            _duration = duration;
            Play();
        }

    }
}
