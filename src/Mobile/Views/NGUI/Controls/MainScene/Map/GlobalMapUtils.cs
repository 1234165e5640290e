/*
 * Holds the global map's layout settings as a scene singleton and turns grid coordinates into
 * local positions for item views. The static size properties read the serialized fields through
 * Instance, so the singleton must exist before they are used. The Virtual conversions subtract the
 * virtual block origin of CurrentController, which NGUIGlobalMapView swaps when the map mode
 * changes. GetOffset spreads an item inside its cell by a pseudo-random amount seeded with the
 * coordinate, and sprite sizes for it come from the GlobalMap atlas holder.
 */
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.NGUI.Extensions.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapUtils : SingletonBehavior<GlobalMapUtils>
    {
        public static readonly MapPosStruct[] EmptinessPositions = new[]
        {
            new MapPosStruct(5, 19),
            new MapPosStruct(8, 4),
            new MapPosStruct(12, 12),
            new MapPosStruct(17, 25),
            new MapPosStruct(21, 15),
            new MapPosStruct(23, 7)
        };
        
        //!!! Is distance between map blocks
        [SerializeField]
        private int _cellSize = 300;
		
		[SerializeField]
        private int _emptySpaceSize = 3;

        //!!! Ввели как одиночку из-за вертикальной карты, см. UI_atlas_supplement.MainMap_sector prefab NGUIGlobalMapSectorView component
        [SerializeField]
        private int _mapBlockSize = 30;

        /// <summary>
        /// Serialized in the same units as the cell size; MapTowerCellSize divides it by 30 before
        /// returning it.
        /// </summary>
        [SerializeField]
        private int _mapTowerCellSize = 300;

        public GlobalMapScrollViewController CurrentController;
        public bool InvertMapAxisY;
        public static int DefaultSectorSize
        {
            // Sector sprites fill 80% of a cell: a cell size of 300 gives 240.
            get { return (int)(CellSize*0.8f); }
        }

        public static Vector2 DefaultSectorSizeVec2
        {
            get { return new Vector2(CellSize*0.8f, CellSize*0.8f); }
        }

        public static int CellSize
        {
            get { return Instance._cellSize; }
        }

	    public static int EmptySpaceSize
	    {
		    get { return Instance._emptySpaceSize; }
	    }

        public static int MapBlockSize
        {
            get { return Instance._mapBlockSize; }
        }

        public static int MapTowerCellSize
        {
            // Integer division: the default 300 gives 10, and any value under 30 gives 0.
            get { return Instance._mapTowerCellSize / 30; }
        }

        protected override bool DestroyOnLoad
        {
            get { return false; }
        }

        protected override void OnAwaking()
        {
            // Caches the scroll controller on the same GameObject. The Virtual conversions
            // dereference it, and NGUIGlobalMapView replaces it when the mode changes.
            CurrentController = GetComponent<GlobalMapScrollViewController>();
        }

        public static int GetEmptinessId(int index)
        {
            // The C# remainder keeps the sign, so a negative index yields -1 or -2 rather than a
            // value in 0..2.
            return index%3;
        }

        public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, float size, Vector2 offset)
        {
            // The position is relative to the controller's virtual block origin, with map X in x,
            // map Y in z and y left at 0. Example: pos (12, 7), origin (10, 5), size 300 and
            // offset (150, 150) give (750, 0, 750).
            var posVec3 = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size + offset.x, 0, (pos.Y - CurrentController.VirtualCoordBlockY) * size + offset.y);

            if (InvertMapAxisY)
                posVec3.y = -posVec3.y;

            return posVec3;
        }

        public Vector3 ConvertToRealPositionReal(MapPosStruct pos, float size, Vector2 offset)
        {
            // Absolute placement with no virtual origin; here map Y goes into y, which the flag
            // negates.
            var posVec3 = new Vector3(pos.X * size + offset.x, pos.Y * size + offset.y);

            if (InvertMapAxisY)
                posVec3.y = -posVec3.y;

            return posVec3;
        }

        public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, Vector2 size)
        {
            var posVec3 = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size.x, (pos.Y - CurrentController.VirtualCoordBlockY) * size.y);

            if (InvertMapAxisY)
                posVec3.y = -posVec3.y;

            return posVec3;
        }

        public Vector3 ConvertToRealPositionReal(MapPosStruct pos, Vector2 size)
        {
            // Absolute per-axis variant; for example, pos (2, 3) with size (100, 50) gives (200,
            // 150), or (200, -150) when inverted.
            var posVec3 = new Vector3(pos.X * size.x, pos.Y * size.y);

            if (InvertMapAxisY)
                posVec3.y = -posVec3.y;

            return posVec3;
        }

        private static int _cnt;

        /// <summary>
        /// The index depends only on how many calls came before, through a counter shared by all
        /// callers. The counter cycles through 1..101 and then 0, and it is tested against 3, 5 and
        /// 13 in that order, so every result is in 0..5.
        /// </summary>
        public static int GetRandomTileIndex(MapPosStruct pos, int tileCount)
        {
            if (_cnt > 100)
                _cnt = -1;

            _cnt++;

            if (_cnt % 3 == 0)
                return 2;
            if (_cnt % 5 == 0)
                return 3;
            // This line is reached only when the counter is not divisible by 3 or 5. For example,
            // 13 gives 5 and 26 gives 4, while 15 has already returned 2 above.
            if (_cnt % 13 == 0)
                return _cnt % 2 != 0 ? 5 : 4;

            return _cnt % 2 == 0 ? 0 : 1;
        }

        public static Vector2 GetSpriteSize(string spriteName)
        {
            var spriteData = GetSpriteDataForSprite(spriteName);
            if (spriteData == null)
            {
                // A missing holder and an unknown sprite name both end here with a zero size.
                return Vector2.zero;
            }

            return new Vector2(spriteData.width, spriteData.height);
        }

        public static string GetMineLocationSpriteName(MineKindId kindId, int level, bool isDynamicMine)
        {
            var listType = isDynamicMine
                ? GlobalSpriteNamesList.IconsListType.DynamicLocations
                : GlobalSpriteNamesList.IconsListType.Locations;

            var icons = GlobalSpriteNamesList.GetIconsNames(listType);

            // Icons are indexed by the kind's numeric value. Biochips also add level-1, so
            // Biochips level 1 takes the kind's own entry and level 3 takes the entry two past it.
            return icons[(int) kindId + (kindId == MineKindId.Biochips ? level-1 : 0)];
        }

        public static UIAtlas GetMapAtlasForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            if (holder == null)
                return null;

            return holder.GetAtlas(spriteName);
        }

        public static UISpriteData GetSpriteDataForSprite(string spriteName)
        {
            var holder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
            if (holder == null)
                return null;

            return holder.GetSpriteData(spriteName);
        }

        public static int GetOffset(int pos, int dim)
        {
            // This is the free space left in a cell once an item of size dim is placed; cell 300
            // and dim 240 leave 60.
            var diff = CellSize - dim;
            // The coordinate is the seed. Under C#'s default unchecked conversion, a negative
            // coordinate wraps to a large unsigned seed.
            var rnd = (int)RandomHelper.GetSimplePseudoRandom((uint)pos, diff);
            // The offset is half the free space minus the pseudo-random amount; diff 60 and rnd 10
            // give 20.
            return diff / 2 - rnd;
        }

        public static Vector2 GetOffset(MapPosStruct mapPos, Vector2 size)
        {
            return new Vector2(GetOffset(mapPos.X, (int)size.x), GetOffset(mapPos.Y, (int)size.y));
        }

        public static Vector2 GetSectorOffset(MapPosStruct mapPos)
        {
            return new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
        }

        public static Vector2 GetRaidLocationOffset(MapPosStruct mapPos , bool isDestroyed, int typeId, bool isStory = false, bool isAttacking = false)
        {
            // Computes the same value as GetSectorOffset, from the position alone.
            return new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
        }

        public static Vector2 GetLocationOffset(MapPosStruct mapPos, MineKindId kindId, int level, bool isDynamicMIne)
        {
            var spriteName = GetMineLocationSpriteName(kindId, level, isDynamicMIne);
            if (spriteName == null)
            {
                return default(Vector2);
            }
            // If the sprite lookup fails, this size is zero, so GetOffset treats the whole cell as
            // free space.
            var size = GetSpriteSize(spriteName);
            return new Vector2(GetOffset(mapPos.X, (int)size.x), GetOffset(mapPos.Y, (int)size.y));
        }

        public static Vector2 GetTowerOffset(MapPosStruct mapPost, int level)
        {
            return Vector2.zero;
        }
    }
}
