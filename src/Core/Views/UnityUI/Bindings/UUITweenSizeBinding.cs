/*
 * Runs the serialized tweener forward when the bound flag is true and in reverse when it is false,
 * and ignores values while no tweener is assigned.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
    public class UUITweenSizeBinding : BooleanBinding
    {
        [SerializeField]
        private Tweener _Tween;

        protected override void ApplyNewValue (bool newValue)
        {
            if( !_Tween )
                return;

            if( newValue )
                _Tween.Play();

            else
                _Tween.PlayReverse();
        }
    }
}
