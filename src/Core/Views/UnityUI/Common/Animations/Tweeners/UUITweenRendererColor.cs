/*
 * Tweens the color of the Renderer's material on this object from _ColorFrom to _ColorTo, with the
 * base tweener driving progress through TweenValue. The Play overloads set the endpoints, and
 * optionally the duration, before starting the parameterless Play.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Animations.Tweeners
{
    [RequireComponent(typeof(Renderer))]
    public class UUITweenRendererColor : Tweener
    {
        [SerializeField]
        private Color _ColorFrom = Color.white;
        [SerializeField]
        private Color _ColorTo = Color.white;

        private Material _material;

        protected void Awake()
        {
            Renderer renderer = GetComponent<Renderer>();
            // Renderer.material gives this renderer its own material instance, so the tween
            // doesn't recolor other renderers that share the original material.
            _material = renderer != null ? renderer.material : null;
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget()) return;

            _material.color = Color.Lerp(_ColorFrom, _ColorTo, GetEvaluatedValue(floatPercentage));
        }

        public override bool ValidTarget()
        {
            // Tweening is skipped until Awake has found a material.
            return _material ? true : false;
        }

        public void Play(Color from, Color to)
        {
            _ColorFrom = from;
            _ColorTo   = to;

            Play();
        }

        public void Play(Color from, Color to, float duration)
        {
            _ColorFrom = from;
            _ColorTo = to;
            _duration = duration;

            Play();
        }
    }//end class
}//end namespace
