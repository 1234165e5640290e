/*
 * Binds a boolean to a UISprite's sprite name: true picks ActiveSprite and false picks
 * NormalSprite. Whenever the collider is disabled or missing, DisableSprite is shown instead.
 * UpdateSprite combines both inputs and then resizes the sprite pixel perfect.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	/// <summary>
	/// Switches between Normal and Pressed sprites
	/// </summary>
	[AddComponentMenu("Braredex/Binding/Selected Button Binding")]
	public class SelectedButton : BooleanBinding
	{
		#region Properties

		public UISprite Target;
		public bool IsEnabled
		{
			get
			{
				var col = GetComponent<Collider>();
				// No collider counts as disabled.
				return col && col.enabled;
			}
			set
			{
				var col = GetComponent<Collider>();
				if (!col)
				{
					return;
				}

				if (col.enabled != value)
				{
					col.enabled = value;
					UpdateSprite();
				}
			}
		}

		public string NormalSprite = "main_button";
		public string ActiveSprite = "main_button_pressed";
		public string DisableSprite = "main_button_disabled";

		#endregion Properties

		#region Fields
		/// <summary>
		/// Remembers the last bound choice so that re-enabling restores it.
		/// </summary>
		private string _currentSprite = "main_button";
		#endregion Fields
		#region Implementation
		protected override void OnAwake()
		{
			base.OnAwake();
			if (Target == null)
			{
				Target = GetComponentInChildren<UISprite>();
			}
			UpdateSprite();
		}

		private void UpdateSprite()
		{
			if (Target != null)
			{
				// For example, a bound value of true with the collider on gives
				// "main_button_pressed", while a disabled collider gives DisableSprite whatever
				// the bound value is.
				Target.spriteName = IsEnabled ? _currentSprite : DisableSprite;
				Target.MakePixelPerfect();

			}
		}

		protected override void ApplyNewValue(bool newValue)
		{
			_currentSprite = newValue ? ActiveSprite : NormalSprite;
			UpdateSprite();
		}
		#endregion Implementation
	}
}
