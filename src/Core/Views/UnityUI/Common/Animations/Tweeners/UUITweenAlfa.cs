/*
 * Tweens the alpha of a UI Graphic on this GameObject. Without a Graphic, it tweens the material
 * of the object's Renderer. Each step interpolates between the from and to values by the base
 * class's evaluated progress. It can also deactivate the object when the alpha reaches zero. The
 * Play overloads set the range, and optionally the duration, before starting the base tween.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    public class UUITweenAlfa : Tweener
    {
        [SerializeField]
        protected float _alfaFrom;
        [SerializeField]
        protected float _alfaTo;
        [SerializeField]
        protected bool _disableOnInvisible;

        private Graphic _tweenTarget;
        private Renderer _tweenTargetRenderer;
        private Material _tweenTargetRendererMaterial;

        #region MonoBehaviour and callback(s)

        protected void Awake()
        {
            _tweenTarget = GetComponent<Graphic>();
            if (!_tweenTarget)
            {
                // The renderer is looked up only when there is no Graphic, so a Graphic always
                // takes priority.
                _tweenTargetRenderer = GetComponent<Renderer>();
                if (_tweenTargetRenderer)
                {
                    // Reading Renderer.material gives this renderer its own material instance, so
                    // the alpha changes do not touch the shared material.
                    _tweenTargetRendererMaterial = _tweenTargetRenderer.material;
                }
            }
        }

        #endregion

        #region Interface implementation

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget())
            {
                return;
            }

            // The progress passes through GetEvaluatedValue before the lerp. With a range of 0 to
            // 1 and an evaluated value of 0.25, the alpha is 0.25.
            var nextAlfa = Mathf.Lerp(_alfaFrom, _alfaTo, GetEvaluatedValue(floatPercentage));
            if (_tweenTarget)
            {
                // Only the alpha changes, and the current rgb is kept.
                _tweenTarget.color = new Color(_tweenTarget.color.r, _tweenTarget.color.g, _tweenTarget.color.b, nextAlfa);
            }
            else if (_tweenTargetRendererMaterial)
            {
                var color = _tweenTargetRendererMaterial.color;
                color.a = nextAlfa;
                _tweenTargetRendererMaterial.color = color;
            }

            if (_disableOnInvisible)
            {
                // Fading to 0 hides the object entirely. Any later step with a non-zero alpha
                // activates it again.
                gameObject.SetActive(!nextAlfa.IsZero());
            }
        }

        public void Play(float from, float to)
        {
            _alfaFrom = from;
            _alfaTo = to;
            Play();
        }

        public void Play(float from, float to, float duration)
        {
            _alfaFrom = from;
            _alfaTo = to;
            // _duration comes from the Tweener base class. This overload changes it for this and
            // later plays.
            _duration = duration;
            Play();
        }

        public override bool ValidTarget()
        {
            return _tweenTarget || _tweenTargetRendererMaterial;
        }

        #endregion
    }
}
