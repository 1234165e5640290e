/*
 * Turns a tile description into pooled map objects. GetMapTile takes an instance from the
 * ObjectPool and stamps it with the description's MapType, the grid cell and a Y-axis rotation.
 * Release parks the instance at StockPos and hands it back to the same pool. DescriptionData holds
 * the settings that every tile made from one description shares. Subclasses override both methods
 * to handle reserved cells and empty descriptions differently.
 */
using System;
using UnityEngine;
using Assets.Core.Dependencies.Utility;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public class Description
    {
        /// <summary>
        /// Every tile this description creates shares this data. Its fields are read on each
        /// GetMapTile call, so changing them affects only tiles made later.
        /// </summary>
        readonly DescriptionData _data;
        readonly ObjectPool<MapObject> _pool;

        #region Описание

        [Serializable]
        public class DescriptionData
        {
            public DescriptionData(MapObject target, int rotationDegree, byte mapType, float depth, DescriptionType descriptionType)
            {
                Target = target;
                RotationDegree = rotationDegree;
                MapType = mapType;
                Depth = depth;
                DescriptionType = descriptionType;
            }

            public static readonly Quaternion Digrees0 = new Quaternion(0f, 0f, 0f, 1f);
            public static readonly Quaternion Digrees90 = new Quaternion(0f, 0.70710677f, 0f, 0.70710677f);
            public static readonly Quaternion Digrees180 = new Quaternion(0f, 1f, 0f, 0f);
            public static readonly Quaternion Digrees270 = new Quaternion(0f, 0.70710677f, 0f, -0.70710677f);

            private const float Digree = 0.70710677f;

            public static readonly Vector3 StockPos = new Vector3(0f, 1000f, 0f);

            public byte MapType;
            public int RotationDegree;
            public float Depth;
            public MapObject Target;
            public DescriptionType DescriptionType;

            /// <summary>
            /// Only exactly 90, 180 and 270 get their own rotation. Any other value, such as 45 or
            /// -90, falls to the default and yields Digrees0.
            /// </summary>
            public Quaternion GetRotationAngle()
            {
                switch (RotationDegree)
                {
                    case 90:
                        return Digrees90;
                    case 180:
                        return Digrees180;
                    case 270:
                        return Digrees270;
                    default:
                        return Digrees0;
                }
            }
        }

        // В некоторых случаях важно знать тип описания
        public enum DescriptionType
        {
            Description,            // Описание
            DescriptionEmpty,       // Пустое описание
            DescriptionImmutable,   // Описание для неизменных тайлов
        };

        #endregion

        public Description(DescriptionData data, ObjectPool<MapObject> pool)
        {
            _data = data;
            _pool = pool;
        }

        public float Depth() { return _data.Depth;}
        public MapObject GetTarget() { return _data.Target; }

        // Создает Unity объект вида описания на позиции x, y
        public virtual MapObject GetMapTile(int x, int y, bool isReserved)
        {
            // A reserved cell gets no object, so callers receive null here.
            if (isReserved)
            {
                return null;
            }
            
            // Position is not set here; the instance keeps the position it had when taken from the
            // pool. Only type, grid cell and rotation are written.
            MapObject tileInstance = _pool.Get();
            tileInstance.MapType = _data.MapType;
            tileInstance.MapPos = new Core.Model.Gameplay.Map.MapPosStruct(x, y);

            tileInstance.CachedTransform.rotation = _data.GetRotationAngle();
            return tileInstance;
        }

        // Освобождает занимаемый карточкой объект
        public virtual bool Release(MapObject tile, bool isReserved = false)
        {
            // This base version ignores isReserved and always returns true. The tile is moved to
            // StockPos before it goes back to the pool.
            tile.CachedTransform.position = DescriptionData.StockPos;
            _pool.Release(tile);
            return true;
        }
    }
}
