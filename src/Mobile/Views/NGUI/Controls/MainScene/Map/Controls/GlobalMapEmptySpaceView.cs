/*
 * Shows one empty-space sprite on the global map and places it by map cell. Init stores the id and
 * looks up its sprite data, while Start applies that data from the global map atlas. Whichever of
 * the two runs second does the work, because each checks the other's flag, so Init may come before
 * or after Unity calls Start. If no atlas sprite can be applied, the view falls back to loading a
 * bundle object chosen by the same id.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.NGUI.Extensions.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapEmptySpaceView : MonoBehaviour
    {
        #region Fields

        public UISprite Target;
        public ModuleLoader Loader;

        public List<string> BundleNames;

        private GlobalSpritesList.SpriteData _data;
        private bool _inited;
        private bool _started;

        #endregion

        #region Properties

        public MapPosStruct CurrentPosition { get; private set; }

        public int EmptinessId { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// If Unity has already run Start, the sprite is applied again here with the new data.
        /// </summary>
        public void Init(int emptinessId)
        {
            EmptinessId = emptinessId;

            _inited = true;

            if (Target != null)
            {
                var spritesList =
                    GlobalSpritesList.GetsSprites(GlobalSpritesList.SpritesType.GlobalMapEmptiness);

                if (null != spritesList)
                {
                    _data = spritesList[EmptinessId];
                }
            }

            // Before Unity's first Start, this is skipped and Unity's own Start call applies the
            // data.
            if (_started)
            {
                Start();
            }
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        protected void Start()
        {
            _started = true;

            if (!_inited)
            {
                return;
            }

            if (Target != null && _data != null)
            {
                var atlas =
                    AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);

                if (atlas != null)
                {
                    var atl = atlas.GetAtlas(_data.FrameName);

                    if (null != atl)
                    {
                        Target.atlas = atl;
                        Target.spriteName = _data.FrameName;
                        Target.width = _data.Width;
                        Target.height = _data.Height;

                        // With the data cleared, a later Start without a new Init goes straight to
                        // the bundle fallback.
                        _data = null;

                        return;
                    }
                }
            }

            // try load from bundle if sprite data did not load
            TryLoadFromBundle();
        }

        private void TryLoadFromBundle()
        {
            // A negative id or one with no list entry leaves the sprite as it is.
            if (EmptinessId < 0 || BundleNames == null || EmptinessId >= BundleNames.Count)
            {
                return;
            }

            var bundleName = BundleNames[EmptinessId];
            if (bundleName == null)
            {
                return;
            }

            Loader.BundleObjectName = bundleName;
            Loader.LoadOnDemand(true);
        }

        public void SetPosition(MapPosStruct pos)
        {
            CurrentPosition = pos;

            // With EmptySpaceSize 2 and CellSize 10, posOffset is 10, so cell (3,4) is placed at
            // (40,50), the middle of the two-cell block it starts.
            var posOffset = GlobalMapUtils.EmptySpaceSize * 0.5f * GlobalMapUtils.CellSize;

            transform.localPosition = new Vector3(pos.X * GlobalMapUtils.CellSize + posOffset,
                                                  pos.Y * GlobalMapUtils.CellSize + posOffset);
        }

        #endregion
    }
}
