using Assets.Core.Views.Base.Common.Buttons;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	/// <summary>
	/// Helper script to handle tab button's selection
	/// </summary>
	[AddComponentMenu("Braredex/UI/Controls/Managed Tab Button Script")]
	public class ManagedTabButton : BaseTabButton
	{
		#region Fields

		/// <summary>
		/// Title label widget reference.
		/// </summary>
		public UIText Label;

		/// <summary>
		/// Background sprite reference.
		/// </summary>
		public List<StateController> BackgroundSprites;

		/// <summary>
		/// Icon sprite reference.
		/// </summary>
		public StateController IconSprite;

		/// <summary>
		/// Glow  sprite reference.
		/// </summary>
		public UIWidget GlowSprite;

		/// <summary>
		/// Controls whether the pressing of the button will be automatically handled or not.
		/// </summary>
		public bool HandleTouch;

		/// <summary>
		/// Animation duration value for the selected state.
		/// </summary>
		public float LabelAlphaTweenDuration = 0.3f;

		/// <summary>
		/// Selected title color value.
		/// </summary>
		public Color LabelSelectedColor = new Color32(0xFF, 0xAC, 0x7A, 0xFF);

		/// <summary>
		/// Default title color value.
		/// </summary>
		[NonSerialized]
		private Color _labelNormalColor = Color.white;

		/// <summary>
		/// Inited flag.
		/// </summary>
		[NonSerialized]
		private bool _isInited;

		#endregion Fields

		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
		public override bool IsSelected
		{
			// Setting the same value does nothing, so the tween in progress is not restarted.
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					SetState(_isSelected);
				}
			}
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected virtual void Awake()
		{
			// Init may already have run from SetState if IsSelected was set before Awake.
			if (!_isInited)
				Init();
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		protected virtual void OnEnable()
		{
			// On enable, the visuals jump straight to the stored selection, because tweens do not
			// run while the object is inactive.
			if (_isInited)
				SetState(IsSelected, true);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Init()
		{
			// The glow starts hidden at alpha 0 right away.
			RunAlpha(GlowSprite, false, 0, 0, true);

			// The label colour is read once at init. Later colour changes made outside this script
			// are not restored when the tab is deselected.
			if (Label != null)
				_labelNormalColor = Label.color;

			_isInited = true;
		}

		/// <summary>
		/// Sets the state.
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		private void SetState(bool state, bool instant = false)
		{
			if (!_isInited)
				Init();

			//	Do not handle disabled buttons
			if (GetComponent<Collider>() != null)
			{
				// A disabled collider marks the button as disabled, and its visuals are then left
				// untouched.
				if (!GetComponent<Collider>().enabled)
					return;
			}

			RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
			// IconSprite must be assigned; unlike Label and GlowSprite it is not checked for null.
			IconSprite.SetStateAndForceTweenState(state == false ? ChangableState.Normal : ChangableState.Active, !instant);
			// BackgroundSprites must not be null.
			foreach (var iter in BackgroundSprites)
			{
				iter.SetStateAndForceTweenState(state == false ? ChangableState.Normal : ChangableState.Active, !instant);
			}
			RunAlpha(GlowSprite, state, 1, 0, instant);
		}

		/// <summary>
		/// Raises the press event.
		/// </summary>
		/// <param name="isPressed">If set to <c>true</c> isPressed.</param>
		protected void OnPress(bool isPressed)
		{
			//	Only handle if set.
			if (HandleTouch == false)
				return;

			// Only real touches are handled; a press with no current touch is ignored.
			if (UICamera.currentTouch != null)
			{
				if (isPressed)
				{
					foreach (var iter in BackgroundSprites)
					{
						iter.SetState(ChangableState.Active);
					}
				}
				else
				{
					// Releasing a selected tab keeps its backgrounds Active.
					if (!_isSelected)
					{
						foreach (var iter in BackgroundSprites)
							iter.SetState(ChangableState.Normal);
					}
				}
			}
		}

		/// <summary>
		/// Runs the color.
		/// </summary>
		/// <param name="widget">Widget.</param>
		/// <param name="state">If set to <c>true</c> state.</param>
		/// <param name="selected">Selected.</param>
		/// <param name="def">Def.</param>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		private void RunColor(UIWidget widget, bool state, Color selected, Color def, bool instant)
		{
			if (widget != null)
			{
				var newColor = state == false ? def : selected;
				// Instant mode still starts a tween, then jumps it to the end value and disables
				// it, so any running tween is replaced.
				var tween = TweenColor.Begin(widget.gameObject, LabelAlphaTweenDuration, newColor);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}

		/// <summary>
		/// Runs the alpha.
		/// </summary>
		/// <param name="widget">Widget.</param>
		/// <param name="state">If set to <c>true</c> state.</param>
		/// <param name="selected">Selected.</param>
		/// <param name="def">Def.</param>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		private void RunAlpha(UIWidget widget, bool state, float selected, float def, bool instant)
		{
			if (widget != null)
			{
				float newAlpha = state == false ? def : selected;
				var tween = TweenAlpha.Begin(widget.gameObject, LabelAlphaTweenDuration, newAlpha);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}
	}
}
