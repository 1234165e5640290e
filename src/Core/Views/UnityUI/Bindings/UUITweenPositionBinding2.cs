/*
 * Plays a UUITweenPosition forward on true and backward on false, taking it from TweenObject when
 * that is set and from this object otherwise.
 */
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
	public class UUITweenPositionBinding2 : BooleanBinding 
	{
		[SerializeField]
		public GameObject TweenObject;

		private UUITweenPosition _tweenPosition;

		/// <summary>
		/// The tweener is resolved once, on awake, so changing TweenObject later has no effect; if
		/// none is found, ApplyNewValue does nothing.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();

			_tweenPosition = TweenObject != null
								 ? TweenObject.GetComponent<UUITweenPosition>()
								 : gameObject.GetComponent<UUITweenPosition>();
		}

		protected override void ApplyNewValue (bool newValue)
		{
			if(_tweenPosition == null)
				return;

			if( newValue )
				_tweenPosition.Play();

			else
				_tweenPosition.PlayReverse();
		}
	}
}
