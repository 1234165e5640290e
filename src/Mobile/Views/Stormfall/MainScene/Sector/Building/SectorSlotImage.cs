/*
 * A sector image component that shows a UISprite from the sector atlas. It also acts as a click,
 * press and drag handler by forwarding its events and toggles to a DragHandler. Set goes to
 * SetStaticSprite, which picks the atlas for the name, falls back to "Slot_1" when the atlas lacks
 * that sprite, can make the sprite pixel-perfect, and sizes the click collider to it. Press
 * tinting runs a TweenHsv on the sprite forward, and a reset plays it back in reverse. Subclasses
 * can override Set, Depth and the HSV methods.
 */
using System;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Rendering;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using Assets.Mobile.Views.NGUI.Extensions.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorSlotImage : MonoBehaviour, IClickHandler, IPressHandler, IPressHandlerWithLongPress, IDragHandler, IDepthProperty, IHsvChangeable, IBuildingAnimationStateSetter
    {
        [SerializeField]
        protected UISprite StaticSprite;
        [SerializeField]
        protected DragHandler ClickHandler;
        /// <summary>
        /// Each event forwards add and remove to ClickHandler, so ClickHandler must be assigned, in
        /// the inspector or by Awake, before anything subscribes.
        /// </summary>
        public event Action Clicked
        {
            add { ClickHandler.Clicked += value; }
            remove { ClickHandler.Clicked -= value; }
        }

        public event Action<Vector2> Draged
        {
            add { ClickHandler.Draged += value; }
            remove { ClickHandler.Draged -= value; }
        }

        public event Action LongPressed
        {
            add { ClickHandler.LongPressed += value; }
            remove { ClickHandler.LongPressed -= value; }
        }

        public event Action<bool> Pressed
        {
            add { ClickHandler.Pressed += value; }
            remove { ClickHandler.Pressed -= value; }
        }

		/// <summary>
		/// Zero duration with a linear curve, jumping from the sprite's current HSV to the new
		/// value.
		/// </summary>
		void IHsvChangeable.SetHsv(Vector3 value) { this.SetHsv(StaticSprite.Hsv, value, 0f, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))); }
        public UIWidget ControlArea { get { return ClickHandler.Widget; } }

        public bool MakePixelPerfect;
        /// <summary>
        /// Only recorded here. SetState and SetStateDeferred both just store the value.
        /// </summary>
        public SectorBuildingInfoContext.BuildingState State { get; private set; }

        public bool DragEnabled
        {
            get { return ClickHandler.DragEnabled; }
			set { ClickHandler.DragEnabled = value; }
        }

        public void SetSoundClip(AudioClip clip)
        {
        }

        public bool LongPressEnabled
        {
            get { return ClickHandler.LongPressEnabled; }
			set { ClickHandler.LongPressEnabled = value; }
        }

        public AudioClip LongPressSound { get; set; }

        public bool ClickEnabled
        {
            get { return ClickHandler.ClickEnabled; }
			set { ClickHandler.ClickEnabled = value; }
        }

        /// <summary>
        /// A value is written only when the handler already holds a non-null sound. A handler whose
        /// ClickSound is null keeps null.
        /// </summary>
        public SoundAsset ClickSound
        {
            get
            {
                return ClickHandler.ClickSound;
            }
            set
            {
                if (ClickHandler != null && ClickHandler.ClickSound != null)
                {
                    ClickHandler.ClickSound = value;
                }
            }
        }
        public virtual int Depth
        {
            get { return StaticSprite.depth; }
            set { StaticSprite.depth = value; }
        }

        /// <summary>
        /// The getter truncates to ints, so (12.7, -3.2) reads as (12, -3). The setter always
        /// writes z as 0.
        /// </summary>
        public SectorSlotPos Offset
        {
            get
            {
                var pos = transform.localPosition;
                return new SectorSlotPos((int)pos.x, (int)transform.localPosition.y);
            }
            set { transform.localPosition = new Vector3(value.X, value.Y); }
        }

        public Vector3 From;
        public Vector3 To;

        public TweenHsv TweenHsv;

        public Vector3 CurrentHsv
        {
            get
            {
                return StaticSprite == null ? Vector3.zero : StaticSprite.Hsv;
            }
        }

        public bool IsHaveOwnTweener
        {
            get
            {
                return true;
            }
        }

        #region Unity Methods

        /// <summary>
        /// Fields left unassigned in the inspector fall back to components on the same GameObject.
        /// </summary>
        protected virtual void Awake()
        {
            if (StaticSprite == null)
            {
                StaticSprite = GetComponent<UISprite>();
            }

            if (ClickHandler == null)
            {
                ClickHandler = GetComponent<DragHandler>();
            }
        }

        #endregion

        public void Set(string targetName)
        {
            // Goes through the virtual Set, so a subclass override handles this call too.
            Set(targetName, null, SectorBuildingInfoContext.BuildingState.None);
        }

        public void SetDragCamera(IDraggableCamera dragCamera)
        {
            ClickHandler.DragCamera = dragCamera;
        }

        public void SetDragScrollView(UIDragScrollView dragScrollView)
        {
            ClickHandler.DragScrollView = dragScrollView;
        }

        public void SetStaticImageOffset(Vector2 offset)
        {
            if (StaticSprite)
            {
                StaticSprite.transform.localPosition = offset;
            }
        }
        public virtual void SetState(SectorBuildingInfoContext.BuildingState state)
        {
            State = state;
        }

        public void SetStateDeferred(SectorBuildingInfoContext.BuildingState state)
        {
            State = state;
        }

        public virtual void Set(string targetName, string targetPath, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "")
        {
            SetStaticSprite(targetName);
        }

        protected void SetStaticSprite(string spriteName)
        {
            // An unchanged name returns early, which skips the atlas lookup and the collider
            // resize.
            if (spriteName == StaticSprite.spriteName)
            {
                return;
			}

			AtlasHolderBehavior atlasHolder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.Sector);
			// The atlas is chosen per sprite name from the sector atlas holder. When none is
			// found, the sprite keeps its current atlas.
			UIAtlas atlas = atlasHolder.GetAtlas(spriteName);

			if (atlas != null)
			{
				StaticSprite.atlas = atlas;
			}

            // When the sprite's atlas lacks the name, "Slot_1" is shown instead.
            if (!StaticSprite.atlas.spriteNamesList.Contains(spriteName))
            {
                spriteName = "Slot_1";
            }

            StaticSprite.spriteName = spriteName;
			
            if (MakePixelPerfect)
            {
                StaticSprite.MakePixelPerfect();
            }

            // Runs after the optional pixel-perfect step, so the click area matches the sprite's
            // final width and height.
            SetClickColliderDimensions(StaticSprite);
        }

        protected void SetClickColliderDimensions(UIWidget other)
        {
            ClickHandler.SetDimensions(other.width, other.height);
        }

        public virtual void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            // The instance method takes duration before curve, while the static overload takes
            // curve before duration.
            SetHsv(StaticSprite, from, to, curve, duration);
        }

        public virtual void ResetHsv()
        {
            ResetHsv(StaticSprite);
        }

        public static void SetHsv(UIBasicSprite sprite, Vector3 from, Vector3 to, AnimationCurve curve, float duration)
        {
            // Reuses the TweenHsv on the sprite's GameObject or adds one, then plays it from from
            // to to.
            var tween = sprite.gameObject.GetOrAddComponent<TweenHsv>();
            tween.from = from;
            tween.to = to;
            tween.animationCurve = curve;
            tween.duration = duration;
            tween.PlayForward();
        }

        public static void ResetHsv(UIBasicSprite sprite)
        {
            // Playing in reverse runs the tint back toward its from value. A sprite without a
            // tween is left unchanged.
            var tween = sprite.GetComponent<TweenHsv>();
            if (tween)
            {
                tween.PlayReverse();
            }
        }
    }
}
