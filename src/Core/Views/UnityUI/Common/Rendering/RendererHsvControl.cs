/*
 * Animates a renderer's HSV shader parameter with a TweenHsv created on first use. Awake picks the
 * parameter name and initialises the control, SetHsv restarts the tween, and StopTweener halts it.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Rendering;

namespace Assets.Core.Views.UnityUI.Common.Rendering
{
    public class RendererHsvControl : RendererHsvControlBase
    {
        public string CustomHsvParamName = string.Empty;
        private TweenHsv _currentTween;

        protected void Awake()
        {
            // An empty CustomHsvParamName falls back to HsvParamNameDefault.
            if (string.IsNullOrEmpty(CustomHsvParamName))
            {
                CustomHsvParamName = HsvParamNameDefault;
            }
            InitControlHsv(new Vector3(0, 1f, 1f), CustomHsvParamName);
        }

        public override void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            // A running tween is stopped before replaying; GetOrAddComponent reuses a TweenHsv
            // already on the object.
            if (_currentTween != null)
            {
                _currentTween.Stop();
            }
            else
            {
                _currentTween = gameObject.GetOrAddComponent<TweenHsv>();
            }

            // A null curve becomes a linear curve from 0 to 1.
            _currentTween.Curve = curve ?? new AnimationCurve(
                new Keyframe(0, 0),
                new Keyframe(1, 1)
            );

            _currentTween.Play(duration, from, to);
        }

        protected override void StopTweener()
        {
            if (_currentTween != null)
            {
                _currentTween.Stop();
            }
        }
    }
}
