/*
 * Animates the zoom of a UniversalCamera3D on the same GameObject. Each tween step interpolates
 * between the from and to zoom values by the base class's evaluated progress and passes the result
 * to SetZoom. Play(from, to) sets the range and then starts the base tween.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Common.Camera;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    public class UUITweenCameraZoom : Tweener
    {
        private UniversalCamera3D _tweenTarget;

        [SerializeField]
        protected float _zoomFrom;

        [SerializeField]
        protected float _zoomTo;


        protected void Awake()
        {
            // The camera is fetched once at awake. If it is absent, every step is skipped through
            // ValidTarget.
            _tweenTarget = GetComponent<UniversalCamera3D>();
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget())
            {
                return;
            }
            var evaluatedPercentage = GetEvaluatedValue(floatPercentage);
            // With a range from 10 to 20 and an evaluated progress of 0.5, the zoom is set to 15.
            _tweenTarget.SetZoom(Mathf.Lerp(_zoomFrom, _zoomTo, evaluatedPercentage));
        }

        public override bool ValidTarget()
        {
            return _tweenTarget;
        }

        public void Play(float from, float to)
        {
            _zoomFrom = from;
            _zoomTo = to;
            // Only the range changes here. The duration stays whatever the base tweener already
            // holds.
            Play();
        }
    }
}
