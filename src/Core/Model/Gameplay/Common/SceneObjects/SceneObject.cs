/*
 * Holds one game object as a set of optional info parts: construction, graphics, building, troops,
 * technology, drawing, gem and inventory item. Which parts are non-null decides the kind of
 * object, and the Is* properties only test those parts. Level, NextLevel, MaxLevel, SaleableInfo
 * and RequiredObjects combine the object's own parts with its static type, which is looked up by
 * TypeId and then cached. Update merges a newer copy into this instance and, when the broken flag
 * or the construction level changes, queues events and completion notifications on the user.
 * CalcHash folds every part into one value, and Key picks the cache key.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects
{
	public class SceneObject : INConstructible, IUpdatable<SceneObject>, ICacheEntity<long>
	{
		[JsonAttribute("i")]
		public long Id = 0;

		[JsonAttribute("t")]
		public int TypeId;

		[JsonAttribute("c")]
		public ConstructionObjInfo ConstructionInfo;

		[JsonAttribute("gi")]
		public GraphicsObjInfo GraphicsInfo;

		[JsonAttribute("bi")]
		public BuildingObjInfo BuildingInfo;

		[JsonAttribute("ti")]
		public TroopsObjInfo TroopsInfo;

		[JsonAttribute("tci")]
		public TechnologyObjInfo TechnologyInfo;

		[JsonAttribute("d")]
		public DrawingObjInfo DrawingInfo;

		[JsonAttribute("ge")]
		public GemObjInfo GemInfo;

		[JsonAttribute("ri")]
		public InventoryItemObjInfo InventoryItemInfo;

		/// <summary>
		/// Filled on the first read of Buyable and not cleared anywhere here.
		/// </summary>
		private Buyable _buyable;
		private SceneObjectType _type;


		ConstructionObjInfo INConstructible.ConstructionInfo
		{
			get { return ConstructionInfo; }
			set { ConstructionInfo = value; }
		}

		SceneObjectType INConstructible.Type
		{
			get { return Type; }
		}


		public Buyable Buyable
		{
			get { return _buyable ?? (_buyable = ConstructionWrapperReadOnly.GetBuyable(this)); }
		}


		public SceneObjectType Type
		{
			get { return _type ?? (_type = StaticData.GetObjectType(TypeId)); }

			// Writes TypeId and the cache together so both stay in agreement, then signals the
			// construction part if one exists.
			set
			{
				TypeId = value.Id;
				_type = value;
				if (ConstructionInfo != null)
				{
					ConstructionInfo.Constructable.OnTypeChanged.Enqueue();
				}
			}
		}

		/// <summary>
		/// A null LeftTime or a zero duration gives false, so only a positive remaining time
		/// counts.
		/// </summary>
		public bool HasLeftTime()
		{
			return ConstructionInfo != null && ConstructionInfo.LeftTime != null &&
				ConstructionInfo.LeftTime.Value.TotalSeconds > double.Epsilon;
		}

		/// <summary>
		/// Defensive types count as upgrading whenever progress has started; any other type counts
		/// only if its next level takes nonzero construction time.
		/// </summary>
		public bool IsUpgrading()
		{
			return ConstructionInfo != null && (ConstructionInfo.IsStartingProgress || ConstructionInfo.IsInProgress)
				&& (Type.BuildingInfo.IsDefensive || !IsObjectConstructionInstant());
		}

		// Fix для зданий с моментальным апгрейдом.
		private bool IsObjectConstructionInstant()
		{
			// NextLevel is -1 at max level, so a fully upgraded object is never treated as
			// instant; missing level info is not treated as instant either.
			if (NextLevel < 0)
				return false; // Upgrade complete.

			var levelInfo = Type.SaleableInfo.GetLevelInfo(NextLevel);
			return levelInfo != null && levelInfo.ConstructionSeconds == 0;
		}

		public int Level
		{
			// A drawing reports 1 once collected and 0 before; troops always report 0; other
			// objects report their construction level, or 0 with no construction part.
			get
			{
				if (DrawingInfo != null)
				{
					return DrawingInfo.IsCollected ? 1 : 0;
				}
				if (TroopsInfo != null)
				{
					return 0;
				}
				return ConstructionInfo != null ? ConstructionInfo.Level : 0;
			}
		}

		public int MaxLevel
		{
			get
			{
				if (DrawingInfo != null)
					return 1;

				var saleableInfo = Type.SaleableInfo;
				return saleableInfo?.LevelsCount ?? 0;
			}
		}

		public bool IsBuilt
		{
			// Unlike Level, this reads ConstructionInfo without a null check, so it expects the
			// object to have a construction part.
			get { return ConstructionInfo.Level > 0; }
		}

		public bool InProgress
		{
			get
			{
				return ConstructionInfo != null && (ConstructionInfo.IsInProgress || ConstructionInfo.IsStartingProgress);
			}
		}

		public bool IsTechnology
		{
			get { return TechnologyInfo != null; }
		}

		public bool IsBuilding
		{
			get { return BuildingInfo != null; }
		}

		public bool IsTroops
		{
			get { return TroopsInfo != null; }
		}

		public bool IsUpgradeable
		{
			// For example, Level 3 with MaxLevel 5 is upgradeable, but Level 5 is not.
			get { return BuildingInfo != null && IsBuilt && Level != MaxLevel; }
		}

		public bool IsInventoryItem
		{
			get { return InventoryItemInfo != null; }
		}

		public BuildingLevelInfo GetBuildingLevelInfo()
		{
			if (!IsBuilding)
			{
				throw new InvalidOperationException("isn't building");
			}
			return Type.BuildingInfo.GetLevelInfo(ConstructionInfo.Level);
		}

		public int NextLevel
		{
			get
			{
				// For example, with LevelsCount 5, Level 4 gives 5, but Level 5 gives 6, which is
				// greater than 5, so the result is -1.
				var nextLevel = Level + 1;
				var saleableBonus = Type.SaleableInfo;
				return (saleableBonus == null || nextLevel > saleableBonus.LevelsCount) ? -1 : nextLevel;
			}
		}

		public SaleableLevelInfo SaleableInfo
		{
			get
			{
				return NextLevel == -1 ? null : Type.SaleableInfo.GetLevelInfo(NextLevel);
			}
		}

		/// <summary>
		/// The entry at LevelInfos[Level] describes the step to the next level. At level 0, if that
		/// entry has no requirements, the type-wide requirements are used instead. At max level, or
		/// without saleable info, the result is null.
		/// </summary>
		public RequiredObject[] RequiredObjects
		{
			get
			{
				if (Type.SaleableInfo == null)
					return null;

				if (Type.SaleableInfo.LevelsCount == Level)
					return null;
				var required = Type.SaleableInfo.LevelInfos[Level].RequiredObjects;
				return required ?? (Level == 0 ? Type.SaleableInfo.RequiredObjects : null);
			}
		}

		/// <summary>
		/// Divides the free storage by the production rate, scaled by LocalStorageFactor, and reads
		/// the quotient as hours. For example, a limit of 100 with 40 stored and a scaled rate of
		/// 30 gives 2 hours. Non-resource buildings return a zero span.
		/// </summary>
		public TimeSpan GetLocalStorageFullTime()
		{
			if (!IsBuilding)
			{
				throw new InvalidOperationException("isn't building");
			}
			if (!Type.BuildingInfo.IsResource)
				return new TimeSpan();
			var levelInfo = Type.BuildingInfo.GetLevelInfo(Level);
			var limitResource = levelInfo.LocalStorageLimit.GetAny();
			var needResource = limitResource - BuildingInfo.LocalStorage.GetAny();
			return TimeSpan.FromHours(needResource / Resources.Scale(levelInfo.Resources, AppModel.Settings.Features.LocalStorage.LocalStorageFactor).GetAny());
		}

		public bool DestructionInProgress()
		{
			return ConstructionInfo != null && ConstructionInfo.IsDestruction && ConstructionInfo.ConstructionStartTime != null;
		}

		/// <summary>
		/// With the flag set, the Gate, None, Tower and Robot defensive kinds always report false;
		/// every other kind falls through to the start-time check.
		/// </summary>
		public bool BuildingInProgress(bool ignoreDefensiveDecor = false)
		{
			if (ignoreDefensiveDecor)
			{
				if (Type.BuildingInfo != null && Type.BuildingInfo.DefensiveKind != null)
				{
					switch (Type.BuildingInfo.DefensiveKind.Value)
					{
						case DefensiveKind.Gate:
						case DefensiveKind.None:
						case DefensiveKind.Tower:
						case DefensiveKind.Robot:
							return false;
					}
				}
			}
			return ConstructionInfo != null && ConstructionInfo.ConstructionStartTime != null;
		}

		public void Update(UserEditGuard user, SceneObject other)
		{
			Id = other.Id;
			TypeId = other.TypeId;

			// Both flags are read before merging because the merge overwrites the values they
			// compare.
			var buildingStateChanged = IsBuilding && other.IsBuilding && BuildingInfo.Broken != other.BuildingInfo.Broken;
			var levelChanged = ConstructionInfo != null && other.ConstructionInfo != null &&
				ConstructionInfo.Level != other.ConstructionInfo.Level;

			// These four parts are merged into the existing instances, while the four parts below
			// are replaced by reference.
			UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
			UpdatableUtils.Update(user, ref BuildingInfo, other.BuildingInfo);
			UpdatableUtils.Update(user, ref TroopsInfo, other.TroopsInfo);
			UpdatableUtils.Update(user, ref DrawingInfo, other.DrawingInfo);

			TechnologyInfo = other.TechnologyInfo;
			GraphicsInfo = other.GraphicsInfo;
			GemInfo = other.GemInfo;
			InventoryItemInfo = other.InventoryItemInfo;

			if (buildingStateChanged)
				Buyable.OnChanged.Enqueue();

			// InstantFinish suppresses only the notification; the sector and technology events are
			// still queued.
			if (levelChanged)
			{
				if (IsBuilding)
				{
					if (ConstructionInfo == null || !ConstructionInfo.InstantFinish)
						user.Notifications.BuildingCompleted(this);

					user.Sector.OnBuildingFinished.Enqueue(this);
				}

				// update technology
				if (IsTechnology)
				{
					if (ConstructionInfo == null || !ConstructionInfo.InstantFinish)
						user.Notifications.TechnologyResearchCompleted(this);

					user.Technologies.OnChanged.Enqueue(this);
				}

				// Clearing the flag makes it apply to a single level change.
				if (ConstructionInfo != null)
				{
					ConstructionInfo.InstantFinish = false;
				}
			}
		}

		public int CalcHash()
		{
			unchecked
			{
				// Uses multiply-by-397 and XOR. Overflow wraps inside unchecked, null parts add 0,
				// and the step order affects the result.
				var hash = Id.GetHashCode();
				hash = (hash*397) ^ TypeId;
				hash = (hash*397) ^ (GraphicsInfo == null ? 0 : GraphicsInfo.GetHashCode());
				hash = (hash*397) ^ (TechnologyInfo == null ? 0 : TechnologyInfo.GetHashCode());
				hash = (hash*397) ^ (GemInfo == null ? 0 : GemInfo.GetHashCode());
				hash = (hash * 397) ^ (InventoryItemInfo == null ? 0 : InventoryItemInfo.GetHashCode());
				hash = (hash * 397) ^ (ConstructionInfo == null ? 0 : ConstructionInfo.CalcHash());
				hash = (hash*397) ^ (BuildingInfo == null ? 0 : BuildingInfo.CalcHash());
				hash = (hash*397) ^ (TroopsInfo == null ? 0 : TroopsInfo.CalcHash());
				hash = (hash*397) ^ (DrawingInfo == null ? 0 : DrawingInfo.CalcHash());
				return hash;
			}
		}

		#region ICacheEntity

		public long Key
		{
			get
			{
				// Technologies are keyed by type, so each one has a distinct key even while its Id
				// is still -1.
				return TechnologyInfo != null ? TypeId : Id;
			}
		}

		#endregion
	}
}
