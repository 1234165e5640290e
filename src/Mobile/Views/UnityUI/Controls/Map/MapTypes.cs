/*
 * Hands out pooled map tile objects by type. Init turns the serialized data into Description
 * objects and gives them one object pool per MapType; each pool's factory instantiates the
 * description's target under this transform. GetMapTile and GetDepth find a description through
 * GetTileType, and ReleaseMapType returns a tile to the description for the tile's own MapType.
 * Init must run before the other calls.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class MapTypes : MonoBehaviour
    {
        public int Width;

        [SerializeField]
		Description.DescriptionData[] _datas;
		protected Description[] Descriptions;

        public virtual void Init()
        {
            // Pools are indexed by MapType, so each MapType must be below the number of serialized
            // entries. Entries sharing a MapType share one pool, and empty entries never create
            // it.
            var objectPools = new ObjectPool<MapObject>[_datas.Length];
            Descriptions = new Description[_datas.Length];
			for (var i = 0; i < _datas.Length; i++)
            {
                var description = _datas[i];
                var prefabType = description.MapType;

                var pool = objectPools[prefabType];
                if (pool == null && description.DescriptionType != Description.DescriptionType.DescriptionEmpty)
                {
                    pool = new ObjectPool<MapObject>(null, null, null, () => Create(prefabType));
                    objectPools[prefabType] = pool;
                }

				switch (description.DescriptionType)
				{
					case Description.DescriptionType.Description:
                        Descriptions[i] = new Description(description, pool);
						break;

					case Description.DescriptionType.DescriptionEmpty:
						Descriptions[i] = new DescriptionEmpty(description);
						break;

				    case Description.DescriptionType.DescriptionImmutable:
				        Descriptions[i] = new DescriptionImmutable(description, pool);
				        break;
				}
			}
        }

        public MapObject GetMapTile(int x, int y, bool isReserved)
	    {
		    var description = GetDescription(x, y);
			return description.GetMapTile(x, y, isReserved);
	    }

		public bool ReleaseMapType(MapObject tile, bool isReserved)
		{
		    return Descriptions[tile.MapType].Release(tile, isReserved);
		}

		public float GetDepth(int x , int y)
		{
			var description = GetDescription(x, y);
			return description.Depth();
		}
        
	    /// <summary>
	    /// Returns 0 here, so without an override every coordinate uses the first description.
	    /// </summary>
	    protected virtual int GetTileType(int x, int y)
	    {
		    return 0;
	    }

	    private Description GetDescription(int x, int y)
		{
		    var typeId = GetTileType(x, y);
            return Descriptions[typeId];
		}

        private MapObject Create(int typeId)
        {
            // Create and ReleaseMapType index Descriptions by MapType, so they reach the entry
            // whose position in the data equals that type. A null target makes the pool factory
            // return null.
            var target = Descriptions[typeId].GetTarget();
            if (target == null) return null;
            var created = Instantiate(target);
			created.CachedTransform.SetParent(transform);
			return created;            
        }
	}
}
