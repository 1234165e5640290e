/*
 * Tweens the color of the SpriteRenderer on its own object from _ColorFrom to _ColorTo, with the
 * base tweener supplying progress through TweenValue. The Play overloads set the endpoints and,
 * optionally, the duration before starting.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
	public class UUITweenSpriteRendererColor : Tweener
	{
		[SerializeField]
		private Color _ColorFrom = Color.white;
		[SerializeField]
		private Color _ColorTo = Color.white;

        private SpriteRenderer _tweenTarget;

		protected void Awake()
		{
            _tweenTarget = GetComponent<SpriteRenderer>();
		}

		public override void TweenValue (float floatPercentage)
		{
			if (!ValidTarget()) return;

            // Example: from white to black at an evaluated progress of 0.5 gives mid grey (0.5,
            // 0.5, 0.5, 1).
            _tweenTarget.color = Color.Lerp(_ColorFrom, _ColorTo, GetEvaluatedValue(floatPercentage));
		}

		public override bool ValidTarget()
		{
			return _tweenTarget ? true : false;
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
