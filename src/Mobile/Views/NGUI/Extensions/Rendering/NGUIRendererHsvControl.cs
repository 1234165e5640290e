/*
 * Drives a renderer's hue, saturation and value through a TweenRendererHsv that it finds or adds
 * on its own object at the first timed change and then reuses; stopping only disables that tween.
 */
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Rendering;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Rendering
{
    /// <summary>
    /// Renderer HSV control whose timed changes run on a TweenRendererHsv on this object.
    /// </summary>
    public class NGUIRendererHsvControl : RendererHsvControlBase
    {
        private TweenRendererHsv _tween;

        protected void Awake()
        {
            InitControlHsv(new Vector3(0f, 1f, 1f), HsvParamNameDefault);
        }

        public override void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            if (_tween == null)
            {
                _tween = gameObject.GetOrAddComponent<TweenRendererHsv>();
            }

            _tween.from = from;
            _tween.to = to;
            _tween.duration = duration;
            // A null curve keeps whatever curve the tween already had, so an earlier call's curve
            // carries over.
            if (curve != null)
            {
                _tween.animationCurve = curve;
            }
            // Resetting first makes each call play from 'from', even if an earlier tween was still
            // running or had finished.
            _tween.ResetToBeginning();
            _tween.PlayForward();
        }

        protected override void StopTweener()
        {
            if (_tween != null)
            {
                _tween.enabled = false;
            }
        }
    }
}
