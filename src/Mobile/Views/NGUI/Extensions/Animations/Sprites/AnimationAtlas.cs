/*
 * Holds a sprite-animation atlas: the material whose main texture contains the frames, the
 * serialized animations, a pixel size and a total frame count. Animations are found by name
 * through GetAnimation, and each Animation maps a playback frame index to one of its stored unique
 * frames. The premultiplied-alpha flag is cached in _pma and recomputed lazily after every
 * material change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Sprites
{
	public class AnimationAtlas : MonoBehaviour
	{
        [SerializeField, HideInInspector]
        private Material _material;

        [SerializeField, HideInInspector]
        private Animation[] _allAnimations;

        [HideInInspector, SerializeField]
        private int _totalFramesCount;

        [SerializeField, HideInInspector]
        private float _pixelSize = 1f;

	    /// <summary>
	    /// A value of -1 means not yet computed, 1 means premultiplied and 0 means not
	    /// premultiplied. PremultipliedAlpha fills it on first read.
	    /// </summary>
	    private int _pma = -1; // Pre-multiplied alpha.

        public Animation[] AllAnimations
        {
            get { return _allAnimations; }
        }

        public Material SpriteMaterial
        {
            get
            {
                return _material;
            }
            set
            {
                // Clearing an assigned material also drops the animations and resets the pixel
                // size and the frame total. Replacing one material with another keeps the
                // animations and resets only the alpha cache.
                if (value == null &&
                    _material != null)
                {
                    _pma = -1;
                    _material = null;
                    _allAnimations = null;
                    _pixelSize = 1f;
                    _totalFramesCount = 0;

                    MarkAsChanged();
                }
                else if (_material == null)
                {
                    // The first assignment leaves the premultiplied flag to be computed from
                    // its shader.
                    _pma = -1;
                    _material = value;
                }
                else
                {
                    MarkAsChanged();
                    _pma = -1;
                    _material = value;
                    MarkAsChanged();
                }
            }
        }

        public bool PremultipliedAlpha
        {
            get
            {
                if (_pma == -1)
                {
                    var mat = SpriteMaterial;
                    // A material whose shader name contains "Premultiplied" counts as
                    // premultiplied. A missing material or shader counts as not premultiplied.
                    _pma = (mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied")) ? 1 : 0;
                }
                return _pma == 1;
            }
        }

        public string BriefInfo
        {
            get
            {
                if (_allAnimations == null)
                {
                    return "No atlas loaded";
                }
                if (_allAnimations.Length == 0)
                {
                    return "Atlas is empty";
                }
                return String.Format("Atlas loaded. Animations: {0}, total frames: {1}", _allAnimations.Length, _totalFramesCount);
            }
        }

        public IEnumerable<string> GetAnimationNames()
        {
            // Returns null rather than an empty sequence when there are no animations, so callers
            // must check for null.
            if (_allAnimations == null ||
                _allAnimations.Length == 0)
            {
                return null;
            }

            return _allAnimations.Select(anim => anim.Name);
        }

        public int AnimationsCount
        {
            get { return _allAnimations != null ? _allAnimations.Length : 0; }
        }

        public Texture Texture
        {
            get
            {
                return _material != null ? _material.mainTexture : null;
            }
        }

	    public float PixelSize
	    {
	        get { return _pixelSize; }
	    }

	    public Animation GetAnimation(string layerName)
	    {
	        if (string.IsNullOrEmpty(layerName) ||
                _allAnimations == null)
	        {
	            return null;
	        }

	        // This is a linear search: if several animations share a name, the first one wins.
	        return _allAnimations.FirstOrDefault(a => a.Name == layerName);
	    }

        /// <summary>
        /// Replaces only the array. _totalFramesCount, and therefore the total shown in BriefInfo,
        /// is left as it was.
        /// </summary>
        public void SetAnimations(Animation[] allAnimations)
        {
            _allAnimations = allAnimations;
        }

        public void MarkAsChanged()
        {

        }
	}

    /// <summary>
    /// One animation layer. Repeated frames are stored once in UnicFrames, and Indices gives, for
    /// each playback frame, the position of its frame in that list.
    /// </summary>
    [Serializable]
    public class Animation
    {
        public string Name;
        
        public List<SpriteFrame> UnicFrames;

        public List<ushort> Indices;

        public List<SpriteSize> FrameCoords;

        public bool IsStatic;

        public int FrameCount;

        /// <summary>
        /// A static animation returns its first unique frame for any index. Otherwise, with Indices
        /// [0, 0, 1], index 2 returns UnicFrames[1] and index 3 or higher returns null.
        /// </summary>
        public SpriteFrame GetFrame(int frameIndex)
        {
            if (IsStatic)
                return UnicFrames[0];

            if (frameIndex >= Indices.Count)
                return null;

            var index = Indices[frameIndex];
            return UnicFrames[index];
        }
    }

    /// <summary>
    /// Size is read from JSON under the keys w and h; SpriteSize adds a position under x and y.
    /// </summary>
    [Serializable]
    public class Size
    {
        [Json.Json("w")]
        public int Width;

        [Json.Json("h")]
        public int Height;
    }

    [Serializable]
    public class SpriteSize : Size
    {
        [Json.Json("x")]
        public int X;

        [Json.Json("y")]
        public int Y;
    }
}
