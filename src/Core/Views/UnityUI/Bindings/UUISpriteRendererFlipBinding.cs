/*
 * Flips the SpriteRenderer on the same object from a boolean: FlipType picks which axes follow the
 * flag, and any axis it doesn't pick is reset to unflipped.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
	/// <summary>
	/// Sets flip values for the sprite
	/// </summary>
	public class UUISpriteRendererFlipBinding : BooleanBinding
	{
		public FliType FlipType = FliType.None;

		private SpriteRenderer _sprite;

		/// <summary>
		/// The renderer is looked up once, on awake; if none was found, ApplyNewValue throws.
		/// </summary>
		protected override void OnAwake()
		{
			if(_sprite == null)
				_sprite = GetComponent<SpriteRenderer>();
		}

		protected override void ApplyNewValue(bool newValue)
		{
			if(_sprite == null)
				throw new NullReferenceException("SpriteReceiver == null");

			// None clears both flips whatever the flag. For example, Horizontal with true sets
			// flipX and clears flipY.
			switch (FlipType)
			{
				case FliType.None:
					_sprite.flipX = false;
					_sprite.flipY = false;
					break;
				case FliType.Horizontal:
					_sprite.flipX = newValue;
					_sprite.flipY = false;
					break;
				case FliType.Vertical:
					_sprite.flipX = false;
					_sprite.flipY = newValue;
					break;
				case FliType.Both:
					_sprite.flipX = newValue;
					_sprite.flipY = newValue;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
