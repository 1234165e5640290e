/*
 * Draws a stack of sprite animations from one AnimationAtlas as a single NGUI widget. Each entry
 * in AnimationsNames names a layer, which ResetFrame resolves to an atlas Animation. All layers
 * share one frame index, which OnUpdate advances at FramesPerSecond and wraps at FramesCount.
 * UpdateFrame caches each layer's current frame and atlas rect in two arrays indexed like
 * AnimationsNames, and OnFill turns each cached entry into one quad. Groups switch layers on and
 * off together, some of them at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Sprites
{
    public class AnimationSprite : UIBasicSprite
    {
        [SerializeField, HideInInspector]
        private AnimationAtlas _atlas;

        [ObservableProperty(EditedCallbackName = "ResetFrame")]
        public int FramesPerSecond = 30;

        [SerializeField]
        private int _framesCount;

		public bool Loop = true;

		public bool AutoStart = true;

		public bool SetOriginalDimensions = true;

        public List<AnimationWithGroup> AnimationsNames;

        public List<GroupSettings> Groups; 

        /// <summary>
        /// These arrays run parallel to AnimationsNames: one holds each layer's pixel rect in the
        /// atlas texture, the other the frame last chosen for it. OnFill skips null entries.
        /// </summary>
        private UnityEngine.Rect[] _frameRects;
		private SpriteFrame[] _lastFrames;

		private bool _running;
		private int _currentFrameIndex;
        /// <summary>
        /// Holds the whole-frame count reached in the current one-second window when the index last
        /// moved. It is -1 at the start of each window.
        /// </summary>
        private int _lastFrame = -1;
        /// <summary>
        /// Set only inside OnFill, to the frame of the layer being drawn, so that padding-based
        /// sizes use that layer's frame. It is null at all other times.
        /// </summary>
        private SpriteFrame _currentDrawingFrame;

        private float _lastChangedTime;
        private float _playDelay;

        /// <summary>
        /// Max random start delay, needed for random delay between sprites.
        /// If sprite are created in one frame, and they have same start type and delay, and animation length
        /// they would start loop in one frame, therefore we added random delay.
        /// </summary>
        public float MaxRandomStartDelay;

        /// <summary>
        /// Apply delay after sprite animation finishes one loop.
        /// </summary>
        public bool ApplyDelayOnEachLoop;

        public bool UseDrawRegion;

        /// <summary>
        /// Total frame count for all animations in sprite.
        /// </summary>
        public int FramesCount
        {
            get { return _framesCount; }
            set { 
                _framesCount = value;
            }
        }

        public override Material material
        {
            get { 
                return _atlas == null ? null : _atlas.SpriteMaterial; 
            }
        }

        public AnimationAtlas Atlas
        {
            get
            {
                return _atlas;
            }
            set
            {
                // Assigning an atlas to a sprite with no layer list creates an empty list. The
                // sprite still cannot play until names are added.
                if (_atlas == value) return;
                _atlas = value;
                
                if (value != null && AnimationsNames == null)
                    AnimationsNames = new List<AnimationWithGroup>();
            }
        }

        public bool CanPlay
        {
            get
            {
                return _atlas != null && AnimationsNames != null && AnimationsNames.Count > 0;
            }
        }

        public override float pixelSize
        {
            get { return _atlas != null ? _atlas.PixelSize : 1f; }
        }

        public override bool premultipliedAlpha
        {
            get
            {
                return _atlas != null && _atlas.PremultipliedAlpha;
            }
        }

		public override int minWidth
		{
			get
			{
				if (type != Type.Sliced && type != Type.Advanced)
					return base.minWidth;

				// The border is always zero here, so the minimum width comes from the current
				// frame's left and right padding, rounded up to an even number: 3 + 4 = 7 gives 8.
				// Outside OnFill there is no current frame, so padding adds nothing.
				var border = this.border * pixelSize;
				var width = Mathf.RoundToInt(border.x + border.z);
		        if (CanPlay && _currentDrawingFrame != null)
		        {
                    width += _currentDrawingFrame.PaddingLeft + _currentDrawingFrame.PaddingRight;
		        }

				return Mathf.Max(base.minWidth, ((width & 1) == 1) ? width + 1 : width);
			}
		}

		public override int minHeight
		{
			get
			{
				if (type != Type.Sliced && type != Type.Advanced)
					return base.minHeight;

				// Works like minWidth, using the bottom and top padding instead.
				var border = this.border * pixelSize;
				var height = Mathf.RoundToInt(border.y + border.w);
                if (CanPlay && _currentDrawingFrame != null)
                {
                    height += _currentDrawingFrame.PaddingBottom + _currentDrawingFrame.PaddingTop;
                }

				return Mathf.Max(base.minHeight, ((height & 1) == 1) ? height + 1 : height);
			}
		}

		public override Vector4 border { get { return Vector4.zero; } set {} }
        
        /// <summary>
        /// Always applies the draw region, unlike OnFill, which applies it only when
        /// NeedUseDrawRegion holds.
        /// </summary>
        public override Vector4 drawingDimensions
        {
            get { return GetDrawingDimensions(pivotOffset, mDrawRegion); }
        }

        /// <summary>
        /// Builds the widget rectangle from the pivot, then shrinks it by the current frame's
        /// padding, scaled from frame pixels to widget size. With mWidth 100 and a centred pivot,
        /// fl = -50 and fr = 50. A frame 40 wide with 5 padding on each side gives spriteWidth 50
        /// and ratioX 2, which moves the edges to -40 and 40.
        /// </summary>
        private Vector4 GetDrawingDimensions(Vector2 offset)
        {
            float fl = -offset.x * mWidth;
            float fb = -offset.y * mHeight;
            float fr = fl + mWidth;
            float ft = fb + mHeight;

            if (_currentDrawingFrame != null)
            {
                var leftPadding = _currentDrawingFrame.PaddingLeft;
                var bottomPadding = _currentDrawingFrame.PaddingBottom;
                var rightPadding = _currentDrawingFrame.PaddingRight;
                var topPadding = _currentDrawingFrame.PaddingTop;
                var spriteWidth = _currentDrawingFrame.Width + leftPadding + rightPadding;
                var spriteHeight = _currentDrawingFrame.Height + bottomPadding + topPadding;
                var ratioX = 1.0f;
                var ratioY = 1.0f;

                if (spriteWidth > 0 &&
                    spriteHeight > 0)
                {
                    // An odd total frame size gets one extra pixel of right or top padding. For
                    // example, a frame 41 wide with padding 5 and 5 uses 6 on the right.
                    if ((spriteWidth & 1) != 0)
                        rightPadding++;

                    if ((spriteHeight & 1) != 0)
                        topPadding++;

                    ratioX = (float) mWidth/spriteWidth;
                    ratioY = (float) mHeight/spriteHeight;
                }

                fl += leftPadding*ratioX;
                fr -= rightPadding*ratioX;

                fb += bottomPadding*ratioY;
                ft -= topPadding*ratioY;
            }

            return new Vector4(fl, fb, fr, ft);
        }

        /// <summary>
        /// Interpolates inside the padded rectangle. A region of (0, 0, 1, 1) returns the rectangle
        /// unchanged, and x = 0.5 moves the left edge to its middle.
        /// </summary>
        private Vector4 GetDrawingDimensions(Vector2 offset, Vector4 drawingRegion)
        {
            var dim = this.GetDrawingDimensions(offset);
            var visible = new Vector4(Mathf.Lerp(dim.x, dim.z, drawingRegion.x), Mathf.Lerp(dim.y, dim.w, drawingRegion.y),
                                                   Mathf.Lerp(dim.x, dim.z, drawingRegion.z),
                                                   Mathf.Lerp(dim.y, dim.w, drawingRegion.w));
            return visible;
        }

        /// <summary>
        /// True when any region edge differs from the full region 0,0,1,1.
        /// </summary>
        private bool NeedUseDrawRegion()
        {
            // This check matters only when UseDrawRegion is set. The right and top edges count as
            // full when they are within 0.001 of 1.
            return UseDrawRegion
                && (!MathHelper.IsZero(mDrawRegion.x)
                || !MathHelper.IsZero(mDrawRegion.y)
                || Math.Abs(mDrawRegion.z - 1) > 0.001f
                || Math.Abs(mDrawRegion.w - 1) > 0.001f);
        }

        /// <summary>
        /// Allocates both per-layer arrays once, sized to the layer count at that moment. Later
        /// changes to AnimationsNames do not resize them.
        /// </summary>
        private void EnsureFrameBuffers()
        {
            if (_lastFrames != null && _frameRects != null)
                return;
            var count = AnimationsNames == null ? 0 : AnimationsNames.Count;
            _lastFrames = new SpriteFrame[count];
            _frameRects = new Rect[count];
        }

        public void ApplyRandomSet()
        {
            if (!CanPlay)
                return;

            // reset all
            if (Groups == null)
                return;

            // Every layer is re-enabled first, so an earlier random choice never carries over.
            // Layers whose GroupId matches no group stay enabled.
            foreach (var anim in AnimationsNames)
                anim.CurrentlyDisabled = false;

            if (Groups == null)
                return;

            foreach (var group in Groups)
            {
                var enabled = true;
                // need toggle
                var newStates = AnimationsNames.Where(a => a.GroupId == group.Id);

                // Random.value lies in [0, 1], so the product truncates to 0, 1, 2, or 3 at
                // exactly 1. Results of 0 and 2 enable the group's layers, giving roughly two
                // chances in three. Groups not marked Random enable all their layers.
                if (group.Random)
                    enabled = ((int)(UnityEngine.Random.value * 3) % 2) == 0;

                foreach (var state in newStates)
                    state.CurrentlyDisabled = !enabled;
            }
        }

		[ContextMenu("Start Animation")]
		public void StartAnimation()
		{
            // Throws InvalidOperationException when FramesCount is zero or CanPlay is false.
            // Otherwise it draws a new random start delay and forces frame 0.
            if (_framesCount == 0 || !CanPlay)
			{
				throw new InvalidOperationException("Cannot play animation in empty AnimationSprite");
			}
			_running = true;
            ResetPlayDelay();
            ResetFrame();
		}

		[ContextMenu("Stop Animation")]
		public void StopAnimation()
		{
			_running = false;
            ResetFrame();
		}

        private void ResetPlayDelay()
        {
            _playDelay = UnityEngine.Random.value * MaxRandomStartDelay;
        }

		/// <summary>
		/// Re-resolves every layer to the atlas animation of the same name, which is null when the
		/// atlas has none, then forces frame 0. When SetOriginalDimensions is set, it sizes the
		/// widget to the source size of the first layer's first frame. An atlas must be assigned
		/// before this runs.
		/// </summary>
		public void ResetFrame()
		{
		    foreach (var animation in AnimationsNames)
		    {
                animation.ReferencedAnimation = _atlas.GetAnimation(animation.Name);
		    }

            UpdateFrame(0, true);

            if (!SetOriginalDimensions) return;
            if (!CanPlay) return;

            var anim = AnimationsNames[0].ReferencedAnimation;
            
            if (anim.FrameCount == 0) return;

            var frameSize = anim.GetFrame(0).SourceSize;
            SetDimensions(frameSize.Width, frameSize.Height);
		}

		/// <summary>
		/// Moves all layers to one frame index, and an index below 0 or above FramesCount falls
		/// back to 0. Disabled layers, and layers with no resolved animation or no frames, keep
		/// their cached entry. mChanged is NGUI's rebuild flag: once any layer's frame differs it
		/// stays set, so every later layer in the loop also refreshes its cached frame and rect.
		/// </summary>
		private void UpdateFrame(int index, bool force)
		{
            if (!force && index == _currentFrameIndex)
                return;

            EnsureFrameBuffers();

			if (index < 0 || index > _framesCount)
			{
				index = 0;
			}

            _currentFrameIndex = index;

            for (var i = 0; i < AnimationsNames.Count; i++)
            {
                var animationWithGroup = AnimationsNames[i];
                if (animationWithGroup.CurrentlyDisabled)
                    continue;

                var anim = animationWithGroup.ReferencedAnimation;

                if (anim == null || anim.FrameCount == 0)
                    continue;

                var newFrame = anim.GetFrame(_currentFrameIndex);

                if (!mChanged && _lastFrames[i] != newFrame)
                {
                    mChanged = true;
                }

                if (!mChanged)
                    continue;

                _lastFrames[i] = newFrame;
                var region = newFrame.GetRect(anim);
                _frameRects[i] = region;
            }
		}

		protected override void OnStart()
		{
			base.OnStart();

            if (!_running && AutoStart && CanPlay)
			{
			    // The per-layer buffers are sized here; UpdateFrame and OnFill size them on
			    // demand otherwise.
			    _lastFrames = new SpriteFrame[AnimationsNames.Count];
			    _frameRects = new Rect[AnimationsNames.Count];

                // Random group choices are applied only when more than one group exists.
                if (Groups.Count > 1)
                    ApplyRandomSet();

				StartAnimation();
            }
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			// While playback is stopped the time window is reset, so counting starts from zero
			// when it resumes.
			if (!CanPlay || !_running)
			{
                _lastChangedTime = 0f;
				return;
			}

            // The start delay runs out before any time is added to the window.
            if (_playDelay > 0f)
            {
                _playDelay -= Time.deltaTime;
                return;
            }
            else
            {
                _playDelay = 0f;
            }

            _lastChangedTime += Time.deltaTime;
            // Convert.ToInt32 rounds to the nearest integer. At 30 frames per second and 0.1 s
            // elapsed this gives 3. If the last value was 1, the index moves on by 2, so a slow
            // frame skips sprite frames instead of slowing the animation.
            int currentFrame = Convert.ToInt32(FramesPerSecond * _lastChangedTime);

            if (currentFrame != _lastFrame)
            {
                int nextFrame = _currentFrameIndex + (currentFrame - _lastFrame);

                // Wraps at _framesCount, after the last counted frame has been shown.
                if (nextFrame >= _framesCount)
                {
                    // Any overshoot past the end is dropped and playback restarts at frame 0.
                    // Without Loop it stops there. With ApplyDelayOnEachLoop, a new random delay
                    // is drawn before the next pass.
                    if (!Loop)
                    {
                        _running = false;
                    }
                    else if (ApplyDelayOnEachLoop)
                    {
                        ResetPlayDelay();
                    }
                    nextFrame = 0;
                }

                UpdateFrame(nextFrame, false);
                _lastFrame = currentFrame;
            }

            // After one second the window restarts. Setting _lastFrame to -1 makes the next update
            // advance the index by at least one.
            if (_lastChangedTime >= 1f)
            {
                _lastChangedTime = 0f;
                _lastFrame = -1;
            }
        }

		#region OnFill
		/// <summary>
		/// Draws one quad per layer in AnimationsNames order, so later layers are emitted after
		/// earlier ones. Each layer's pixel rect is converted to texture coordinates, and its
		/// vertices come from that layer's padding; the draw region is applied only when
		/// NeedUseDrawRegion holds. Nothing is drawn without a playable sprite or a main texture.
		/// </summary>
		public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			if (!CanPlay) 
				return;

			var tex = _atlas.SpriteMaterial.mainTexture;

			if (tex == null)
				return;

	        EnsureFrameBuffers();
	        var backupPivotOffset = pivotOffset;
            var color = drawingColor;
	        var useDrawRnj = NeedUseDrawRegion();

            for (var i = 0; i < _frameRects.Length; i++)
            {
                // The current frame is set before GetDrawingDimensions so that it uses this
                // layer's padding, and it is cleared after the loop.
                _currentDrawingFrame = _lastFrames[i];
                if (ReferenceEquals(_currentDrawingFrame, null))
                    continue;

                var uv = _frameRects[i];

                NGUIMath.ConvertToTexCoords(ref uv, tex.width, tex.height);
                var vert = !useDrawRnj ? GetDrawingDimensions(backupPivotOffset) : GetDrawingDimensions(backupPivotOffset, mDrawRegion);

                SimpleFill(verts, uvs, cols, color, ref vert, ref uv);
            }

            _currentDrawingFrame = null;
        }
        #endregion

        [Serializable]
        public class AnimationWithGroup
        {
            /// <summary>
            /// This is an auto-property, which Unity does not serialize, so it is empty after
            /// loading until ResetFrame fills it.
            /// </summary>
            public Animation ReferencedAnimation { get; set; }

            public string Name;

            /// <summary>
            /// This flag is not saved, so every layer starts enabled after loading until
            /// ApplyRandomSet runs.
            /// </summary>
            [NonSerialized]
            public bool CurrentlyDisabled;

            /// <summary>
            /// Matches GroupSettings.Id; ApplyRandomSet switches all layers with the same id
            /// together.
            /// </summary>
            public int GroupId;
        }

        [Serializable]
        public class GroupSettings
        {
            public int Id;

            public bool Random;

            /// <summary>
            /// Copies only the Random flag and leaves Id as it was.
            /// </summary>
            public void CopySettings(GroupSettings other)
            {
                this.Random = other.Random;
            }
        }
    }
}
