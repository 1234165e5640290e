/*
 * Builds new SceneObjects for client-side creation: drawings with a zeroed parts array, inventory
 * chest items (sealed by default), and buildings, troops and technologies for buying. These buying
 * objects all start with Id -1 and an empty construction part. Only buildings get their
 * instant-buying status set, based on the feature setting and BuyingWrapper.
 */
using System;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects
{
	public static class SceneObjectFactory
	{
		public static SceneObject MakeDrawing(int typeId)
		{
			return new SceneObject
			{
				TypeId = typeId,
				DrawingInfo = new DrawingObjInfo
				{
					DrawingParts = new int[StaticData.GetObjectType(typeId).DrawingInfo.PartsCount]
				},
			};
		}

		public static SceneObject MakeInventoryChestItem(int minUserLevel, int slotId, DateTime issueTime, bool @sealed = true)
		{
			return new SceneObject
			{
				ConstructionInfo = new ConstructionObjInfo(),
				InventoryItemInfo = new InventoryItemObjInfo
				{
					Sealed = @sealed,
					MinUserLevel = minUserLevel,
					SlotId = slotId,
					IssueTime = issueTime,
				}
			};
		}

		public static SceneObject MakeBuyingBuilding(SceneObjectType type)
		{
			// Initializers run in order, so the Type setter sees ConstructionInfo still null and
			// queues no OnTypeChanged event.
			var result = new SceneObject
			{
				Type = type,
				Id = -1,
				BuildingInfo = new BuildingObjInfo(),
				ConstructionInfo = new ConstructionObjInfo(),
				GraphicsInfo = new GraphicsObjInfo()
			};

			// Broken is set explicitly only for types that can break; other types keep the
			// default.
			if (type.BuildingInfo != null && type.BuildingInfo.CanBeBroken)
			{
				result.BuildingInfo.Broken = false;
			}

			// This must run after the object is fully built, because reading Buyable caches the
			// result of GetBuyable for this object.
			InitObjBuyableIfNeeded(result);

			return result;
		}

		public static SceneObject MakeBuyingBuilding(SceneObjectType type, int slotId)
		{
			var building = MakeBuyingBuilding(type);
			building.GraphicsInfo.SlotId = slotId;
			return building;
		}

		public static SceneObject MakeBuyingTroops(SceneObjectType type, long count = 0)
		{
			return new SceneObject
			{
				Id = -1,
				Type = type,
				ConstructionInfo = new ConstructionObjInfo(),
				TroopsInfo = new TroopsObjInfo
				{
					Count = count,
				}
			};
		}

		public static SceneObject MakeBuyingTechnology(SceneObjectType type)
		{
			return new SceneObject
			{
				Id = -1,
				Type = type,
				TechnologyInfo = new TechnologyObjInfo(),
				ConstructionInfo = new ConstructionObjInfo()
			};
		}

		public static AllianceCityTechnology MakeAllianceTechnology(int typeId)
		{
			return new AllianceCityTechnology(typeId);
		}

		/// <summary>
		/// Marks the object CannotBeBought when the feature is off or no instant upgrade is
		/// available; otherwise the status from GetBuyable is left unchanged.
		/// </summary>
		private static void InitObjBuyableIfNeeded(SceneObject obj)
		{
			var instantBuyingEnabled = AppModel.Settings.Features.InstantBuyingEnabled;
			if (!instantBuyingEnabled)
			{
				obj.Buyable.StatusForInstantBuying = BuyableStatus.CannotBeBought;
				return;
			}

			var available = BuyingWrapper.IsInstantUpgradeAvailable(obj);
			if (!available)
			{
				obj.Buyable.StatusForInstantBuying = BuyableStatus.CannotBeBought;
			}
		}
	}
}
