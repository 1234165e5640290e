/*
 * On each true value of a bound boolean, resets this object's alpha and position, replays its
 * TweenPosition from the start, and tweens alpha toward TargetAlpha over Duration; false values do
 * nothing. Cache, run on awake, decides where SetAlpha writes: a UIRect first, then a
 * SpriteRenderer's colour, then a renderer material's colour.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Tween Position Binding")]
    public class TweenPositionBinding : BooleanBinding
    {
        private TweenPosition _tweenPosition;
        public GameObject LookAtObject;

        public float Duration;
        public float StartAlpha;
        public float TargetAlpha;
        public Vector3 StartPosition;
        public Vector3 TargetPosition;
        public GameObject TweenObject;

        private UIRect _rect;
        private SpriteRenderer _sprite;
        private Material _mat;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (TweenObject == null)
            {
                // TweenObject must be assigned in the inspector; an unset one throws here.
                throw new Exception("UIWidget wasn't found (TweenPositionBinding)");
            }

            _tweenPosition = gameObject.GetComponent<TweenPosition>();

            if (!TweenObject)
            {
                TweenObject = gameObject;
            }
            
            Cache();
        }

        private void Cache()
        {
            _rect = GetComponent<UIRect>();
            _sprite = GetComponent<SpriteRenderer>();
            // The renderer material and a child UIRect are searched only when the object has no
            // SpriteRenderer.
            if (_mat == null && _sprite == null)
            {
                Renderer renderer = GetComponent<Renderer>();
                if (renderer != null)
                {
                    // Reading renderer.material gives this renderer its own material instance, so
                    // alpha changes do not spread to other objects sharing it.
                    _mat = renderer.material;
                }
                if (_mat == null)
                {
                    _rect = GetComponentInChildren<UIRect>();
                }
            }
        }
        
        private void SetAlpha(float value)
        {
            if (_rect != null)
            {
                _rect.alpha = value;
            }
            else if (_sprite != null)
            {
                // Color is a struct, so it is copied, changed and assigned back.
                Color col = _sprite.color;
                col.a = value;
                _sprite.color = col;
            }
            else if (_mat != null)
            {
                var col = _mat.color;
                col.a = value;
                _mat.color = col;
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (!newValue)
                return;

            SetStartValues();

            if (_tweenPosition != null)
            {
                // Rewinding first makes every trigger replay the tween from its start rather than
                // continuing from where it stopped.
                _tweenPosition.ResetToBeginning();
                _tweenPosition.PlayForward();
            }
            
            // The fade starts from the StartAlpha set in SetStartValues.
            TweenAlpha.Begin(gameObject, Duration, TargetAlpha);
        }

        private void SetStartValues()
        {
            if (!TweenObject) return;

            SetAlpha(StartAlpha);
            // Only x and y are used; y follows LookAtObject's local y when one is set, and
            // assigning a Vector2 to localPosition sets z to 0. The position goes to this object's
            // own transform.
            var startPos = new Vector2(StartPosition.x,
                                       LookAtObject == null ? StartPosition.y : LookAtObject.transform.localPosition.y);
            
            transform.localPosition = startPos;
            
        }
    }
}
