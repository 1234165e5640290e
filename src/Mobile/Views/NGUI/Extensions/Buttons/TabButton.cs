using Assets.Core.Views.Base.Common.Buttons;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	/// <summary>
	/// Helper script to handle tab button's selection
	/// </summary>
	[AddComponentMenu("Braredex/UI/Controls/Tab Button Script")]
	public class TabButton : BaseTabButton
	{
		#region Fields

		/// <summary>
		/// Title label widget reference.
		/// </summary>
		public UIWidget Label;

		/// <summary>
		/// Background sprite reference.
		/// </summary>
		public List<UISprite> BackgroundSprites;

		/// <summary>
		/// Icon sprite reference.
		/// </summary>
		public UISprite IconSprite;

		/// <summary>
		/// Glow  sprite reference.
		/// </summary>
		public UISprite GlowSprite;

		/// <summary>
		/// Controls whether the pressing of the button will be automatically handled or not.
		/// </summary>
		public bool HandleTouch;

		/// <summary>
		/// Animation duration value for the selected state.
		/// </summary>
		public float AnimationDuration = 0.3f;

		/// <summary>
		/// Selected title color value.
		/// </summary>
		public Color LabelSelectedColor = new Color32(0xFF, 0xAC, 0x7A, 0xFF);

		/// <summary>
		/// The icon selected HSV value.
		/// </summary>
		public Vector3 IconSelectedHsv = new Vector3(0f, 1.2f, 1.2f);

		/// <summary>
		/// The background selected HSV value.
		/// </summary>
		public Vector3 BackgroundSelectedHsv = new Vector3(0f, 1.2f, 1.2f);
		
		/// <summary>
		/// Default title color value.
		/// </summary>
		[NonSerialized]
		private Color _labelNormalColor = Color.white;

		/// <summary>
		/// The icon normal HSV value.
		/// </summary>
		[NonSerialized]
		private Vector3 _iconNormalHsv = UIGeometry.HSVzero;

		/// <summary>
		/// The background normal HSV value.
		/// </summary>
		[NonSerialized]
		private List<Vector3> _backgroundNormalHsv = new List<Vector3>();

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
			if (!_isInited)
				Init();
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		protected virtual void OnEnable()
		{
			// Enabling snaps straight to the stored selection.
			if (_isInited)
				SetState(IsSelected, true);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Init()
		{
			RunAlpha(GlowSprite, false, 0, 0, true);

			if (Label != null)
				_labelNormalColor = Label.color;

			// Normal HSV values are captured once at init. Later changes to the sprites are not
			// restored when the tab is deselected.
			if (IconSprite != null)
				_iconNormalHsv = IconSprite.Hsv;

			// One entry is kept per background slot, nulls included, so indices match
			// BackgroundSprites. Sprites added to the list after init have no entry and cause an
			// index error in SetState.
			foreach (var iter in BackgroundSprites)
				_backgroundNormalHsv.Add(iter != null ? iter.Hsv : UIGeometry.HSVzero);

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
				if (!GetComponent<Collider>().enabled)
					return;
			}

			RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
			RunHsv(IconSprite, state, IconSelectedHsv, _iconNormalHsv, instant);
			for (var i = 0; i < BackgroundSprites.Count; i++)
				RunHsv(BackgroundSprites[i], state, BackgroundSelectedHsv, _backgroundNormalHsv[i], instant);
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

			if (UICamera.currentTouch != null)
			{
				if (isPressed)
				{
					// Because state is true, the 1, 1.5, 1.5 default is never used; pressing shows
					// BackgroundSelectedHsv.
					for (var i = 0; i < BackgroundSprites.Count; i++)
						RunHsv(BackgroundSprites[i], true, BackgroundSelectedHsv, new Vector3(1f, 1.5f, 1.5f), false);
				}
				else
				{
					// Releasing a selected tab keeps the selected HSV.
					if (!_isSelected)
						for (var i = 0; i < BackgroundSprites.Count; i++)
							RunHsv(BackgroundSprites[i], false, BackgroundSelectedHsv, _backgroundNormalHsv[i], false);
				}
			}
		}

		/// <summary>
		/// Runs the hsv.
		/// </summary>
		/// <param name="sprite">Sprite.</param>
		/// <param name="state">If set to <c>true</c> state.</param>
		/// <param name="selected">Selected.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		private void RunHsv(UISprite sprite, bool state, Vector3 selected, Vector3 defaultValue, bool instant)
		{
			if (sprite != null)
			{
				var newHsv = state == false ? defaultValue : selected;
				// Instant mode still starts a tween, then jumps it to the end value and disables
				// it.
				var tween = TweenHsv.Begin(sprite.gameObject, AnimationDuration, newHsv);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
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
				var tween = TweenColor.Begin(widget.gameObject, AnimationDuration, newColor);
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
				var tween = TweenAlpha.Begin(widget.gameObject, AnimationDuration, newAlpha);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}
	}
}
