/*
 * Places one background tile of the global map. Init attaches the tile to a parent with unit scale
 * and zero local position and gives it a sprite. Set then moves the tile to a map cell using the
 * tile size saved in Init, so Init must run first.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapTileView : MonoBehaviour
    {
        private Vector2 _tileSize;

        public MapPosStruct CurrentMapPos { get; private set; }

        public int TileIndex { get; private set; }
        
        private Transform _targeTransform;

        private Transform Target
		{
			get { return _targeTransform ?? (_targeTransform = transform); }
		}

		public UnityEngine.SpriteRenderer SpriteTarget;

		public virtual void Init(Transform parentContainer, Sprite tex, int tileIndex, Vector2 tileTargetSize)
        {
            Target.parent = parentContainer;
            Target.localScale = Vector3.one;
            Target.localPosition = Vector3.zero;
            _tileSize = tileTargetSize;			
            TileIndex = tileIndex;
            // Falls back to a SpriteRenderer on the same object when none is assigned; if there is
            // none there either, the sprite is not applied.
            if (!SpriteTarget)
            {
                SpriteTarget = GetComponent<SpriteRenderer>();
            }
            if (SpriteTarget)
            {
                SpriteTarget.sprite = tex;
            }
        }

        public void Set(MapPosStruct pos)
        {
            CurrentMapPos = pos;
            Target.localPosition = SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionReal(pos, _tileSize);
        }
    }
}
