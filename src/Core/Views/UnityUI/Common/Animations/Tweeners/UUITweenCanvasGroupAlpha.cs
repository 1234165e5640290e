/*
 * Fades the CanvasGroup on the same object between AlfaFrom and AlfaTo as the base Tweener reports
 * progress to TweenValue. The Play overloads set the endpoints, and optionally the duration,
 * before starting playback.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UUITweenCanvasGroupAlpha: Tweener
    {
        [SerializeField] protected float AlfaFrom;
        [SerializeField] protected float AlfaTo;

        private CanvasGroup _tweenTarget;

        protected void Awake()
        {
            _tweenTarget = GetComponent<CanvasGroup>();
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget()) return;

            // Mathf.Lerp clamps t to 0..1, so going from 0 to 1 with an evaluated value of 0.25
            // gives an alpha of 0.25.
            float alpha = Mathf.Lerp(AlfaFrom, AlfaTo, GetEvaluatedValue(floatPercentage));

            _tweenTarget.alpha = alpha;
        }

        public void Play(float from, float to)
        {
            AlfaFrom = from;
            AlfaTo = to;
            Play();
        }

        public void Play(float from, float to, float duration)
        {
            AlfaFrom = from;
            AlfaTo = to;
            _duration = duration;
            Play();
        }

        public override bool ValidTarget()
        {
            return _tweenTarget;
        }
    }
}
