/*
 * Plays the serialized tweener forward when the flag turns true and in reverse when it turns
 * false; with no tweener assigned, nothing happens.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
	public class UUITweenColorBinding : BooleanBinding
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
