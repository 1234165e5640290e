/*
 * Plays a position and alpha entrance animation each time the bound boolean becomes true. At awake
 * it finds the position and alpha tweeners on this GameObject and caches an alpha target. The
 * alpha target is a Graphic, a SpriteRenderer or a renderer's material. It then places the object
 * at its start state. Each true value resets alpha and position to the start values and plays both
 * tweens over Duration. A false value does nothing.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [UsedImplicitly]
    public class UUITweenPositionBinding : BooleanBinding
    {
        public float Duration;
        public float StartAlpha;
        public float TargetAlpha;
        public Vector3 StartPosition;
        public Vector3 TargetPosition;

        public GameObject TweenObject;
        public GameObject LookAtObject;

        private UUITweenPosition _tweenPosition;
        private UUITweenAlfa _tweenAlpha;

        //target
        private Graphic _graphic;
        private SpriteRenderer _sprite;
        private Material _mat;


        protected override void OnAwake()
        {
            base.OnAwake();
            // A missing TweenObject throws at awake, before the tweeners are looked up.
            if (TweenObject == null)
            {
                throw new System.Exception("UIWidget wasn't found (TweenPositionBinding)");
            }
            _tweenPosition = gameObject.GetComponent<UUITweenPosition>();
            _tweenAlpha = gameObject.GetComponent<UUITweenAlfa>();
            if (!TweenObject)
            {
                TweenObject = gameObject;
            }
            Cache();
            SetStartValues();
        }
       
        private void Cache()
        {
            _graphic = GetComponent<Graphic>();
            _sprite = GetComponent<SpriteRenderer>();
            // The renderer material is used only when there is no SpriteRenderer. Reading
            // Renderer.material gives this renderer its own material instance.
            if (_mat == null && _sprite == null)
            {
                var renderer = GetComponent<Renderer>();
                if (renderer != null)
                {
                    _mat = renderer.material;
                }
            }
        }

        private void SetAlpha(float value)
        {
            // Only one target is changed, in the order Graphic, SpriteRenderer, material, even if
            // several exist.
            if (_graphic)
            {
                var color = _graphic.color;
                color.a = value;
                _graphic.color = color;
            }
            else if (_sprite != null)
            {
                var color = _sprite.color;
                color.a = value;
                _sprite.color = color;
            }
            else if (_mat != null)
            {
                var color = _mat.color;
                color.a = value;
                _mat.color = color;
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // False does not reverse the animation; it leaves the object where the last tween put
            // it.
            if (!newValue) return;
            SetStartValues();
            if (_tweenPosition != null)
            {
                // The position tween is optional, but the alpha tween is called without a check.
                _tweenPosition.Play(Duration, StartPosition, TargetPosition, false);
            }
            _tweenAlpha.Play(StartAlpha, TargetAlpha, Duration);
        }

        private void SetStartValues()
        {
            if (!TweenObject) return;
            SetAlpha(StartAlpha);
            // A Vector2 is assigned, so z becomes 0. With StartPosition (10, 20, 5) and a
            // LookAtObject at local y 50, this object goes to (10, 50, 0).
            var startPos = new Vector2(StartPosition.x, LookAtObject==null? StartPosition.y: LookAtObject.transform.localPosition.y);
            transform.localPosition = startPos;
        }
    }
}
