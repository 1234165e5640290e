/*
 * Tweens its own transform's position between the base tweener's from and to points. Each step
 * writes the interpolated point to the anchored 3D position, the world position or the local
 * position. The Play overloads set the world-position flag and then pass the endpoints and
 * duration on to the base tweener.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    public class UUITweenPosition : Tweener 
    {
        protected Transform  TweenTarget;

        [SerializeField]
		private bool _useWorldPosition = false;	
		[SerializeField]
		private bool _useAnchoredPosition = true;

		protected void Awake()
		{
            TweenTarget = GetComponent<Transform>();
		}

		public override void TweenValue (float floatPercentage)
		{
            if (!ValidTarget()) return;

			// The raw progress goes through GetEvaluatedValue before interpolation, so the base
			// class's easing shapes the motion.
			float evaluatedPercentage = GetEvaluatedValue(floatPercentage);

			// The anchored position takes precedence over the world flag and is on by default, so
			// the world flag only matters once it is turned off. The cast needs a RectTransform
			// target while this mode is on.
			if(_useAnchoredPosition)
				((RectTransform)TweenTarget).anchoredPosition3D = Vector3.Lerp(_from, _to, evaluatedPercentage);
			else if (_useWorldPosition)
				TweenTarget.position = Vector3.Lerp (_from, _to, evaluatedPercentage);
			else
				TweenTarget.localPosition = Vector3.Lerp (_from, _to, evaluatedPercentage);
		}

		public override bool ValidTarget()
		{
			return TweenTarget ? true : false;
		}

        public void Play(Vector3 to, bool useWorldPosition = false)
        {
            _useWorldPosition = useWorldPosition;
            
            base.Play(to);
        }

        public void Play(float duration, Vector3 to, bool useWorldPosition = false)
        {
            _useWorldPosition = useWorldPosition;

            base.Play(duration, to);
        }

        public void Play(float duration, Vector3 from, Vector3 to, bool useWorldPosition = false)
        {
            _useWorldPosition = useWorldPosition;

            base.Play(duration, from, to);
        }
    }
}
