/*
 * Keeps one shared, lazily created status object per scene object, construction info, alliance
 * city technology and external building. Every caller asking about the same key gets the same
 * instance and the same change events. The caches are static dictionaries shared by all wrapper
 * instances. Each wrapper constructor clears them, so objects fetched before a new wrapper is
 * built are not the ones handed out afterwards. Buyable and AllianceObjBuyable record why a
 * purchase is blocked, and Constructable carries only construction and level events.
 * CheckLocalStorage reports whether a resource building's next level carries resources.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Purchase state for an alliance city technology: a status plus what is still missing
    /// (resources, downgrades, emitters, technologies), with OnChanged raised through its own event
    /// object.
    /// </summary>
    public class AllianceObjBuyable
    {
        public BuyableStatus Status;
        public AllianceResources MissingResources;
        public Dictionary<int, int> MissingDowngrades;
        public int MissingEmittersCount;
        public List<RequiredCityTechnology> MissingTechnologies;
        public UserEvent OnChanged = new UserEvent("AllianceBuyable.OnChanged");
    }

    /// <summary>
    /// Purchase state for a scene object. The instant-buying status and its missing resources are
    /// kept separate from the regular ones, so an object can report one result for normal buying
    /// and another for instant buying.
    /// </summary>
    public class Buyable
    {
        public BuyableStatus Status;
        public BuyableStatus StatusForInstantBuying;
        public Resources MissingResourceForInstantBuying;
        public Resources MissingResources;
        public int MissingConstructionBlocks;
        public ICollection<RequiredObject> MissingObjects;
        public UserEvent OnChanged = new UserEvent("Buyable.OnChanged");

        /// <summary>
        /// Every status other than CanBeBought, NotEnoughResources and ObjectsOfSameGroupInProgress counts
        /// as locked, including any status value added later.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return Status != BuyableStatus.CanBeBought && Status != BuyableStatus.NotEnoughResources
                    && Status != BuyableStatus.ObjectsOfSameGroupInProgress;
            }
        }
    }

    public class Constructable
    {
        public UserEvent OnLevelChanged = new UserEvent("Constructable.OnLevelChanged");
        public UserEvent OnConstructionStarted = new UserEvent("Constructable.OnConstructionStarted");
        public UserEvent OnConstructionFinished = new UserEvent("Constructable.OnConstructionFinished");
        public UserEvent OnTypeChanged = new UserEvent("Constructable.OnTypeChanged");
    }

    public abstract class ConstructionWrapperReadOnly
    {
        /// <summary>
        /// Static, so every wrapper instance shares these caches and they outlive any single
        /// wrapper.
        /// </summary>
        protected static readonly Dictionary<SceneObject, Buyable> Buyables = new Dictionary<SceneObject, Buyable>();
        protected static readonly Dictionary<ConstructionObjInfo, Constructable> Constructables = new Dictionary<ConstructionObjInfo, Constructable>();
        protected static readonly Dictionary<AllianceCityTechnology, AllianceObjBuyable> AllianceTechBuyables = new Dictionary<AllianceCityTechnology, AllianceObjBuyable>();
        protected static readonly Dictionary<ExternalBuilding, ExternalBuildingBuyable> ExternalBuildingBuyables = new Dictionary<ExternalBuilding, ExternalBuildingBuyable>();

        public UserEvent ResourceMiningBoostsChanged =
            new UserEvent("ConstructionWrapper.ResourceMiningBoostsChanged");

        protected ConstructionWrapperReadOnly(User user)
        {
            // Clearing drops every cached status object. Later lookups create fresh instances, and
            // handlers attached to the old instances are not carried over to them.
            Buyables.Clear();
            Constructables.Clear();
            AllianceTechBuyables.Clear();
            ExternalBuildingBuyables.Clear();
            UpdatableUtils.MustBeUpdatable<SceneObject>(null);
        }

        /// <summary>
        /// Get-or-create: the first call for a key stores a new Buyable, and later calls return
        /// that same one. A null key makes the dictionary throw ArgumentNullException.
        /// </summary>
        public static Buyable GetBuyable(SceneObject so)
        {
            Buyable result;
            if (!Buyables.TryGetValue(so, out result))
            {
                Buyables.Add(so, result = new Buyable());
            }

            return result;
        }

        public static Constructable GetConstructable(ConstructionObjInfo info)
        {
            Constructable result;
            if (!Constructables.TryGetValue(info, out result))
            {
                Constructables.Add(info, result = new Constructable());
            }

            return result;
        }

        /// <summary>
        /// Same get-or-create pattern, with its own cache keyed by external building.
        /// </summary>
        public static ExternalBuildingBuyable GetBuyable(ExternalBuilding building)
        {
            ExternalBuildingBuyable result;
            if (!ExternalBuildingBuyables.TryGetValue(building, out result))
            {
                ExternalBuildingBuyables.Add(building, result = new ExternalBuildingBuyable());
            }

            return result;
        }

        /// <summary>
        /// Same get-or-create pattern, with its own cache keyed by alliance city technology.
        /// </summary>
        public static AllianceObjBuyable GetBuyable(AllianceCityTechnology tech)
        {
            AllianceObjBuyable result;
            if (!AllianceTechBuyables.TryGetValue(tech, out result))
            {
                AllianceTechBuyables.Add(tech, result = new AllianceObjBuyable());
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the object has building info, a next level (a NextLevel of -1 or
        /// less returns false), a resource-type building, and that level's info holds a non-null,
        /// non-empty Resources set.
        /// </summary>
        public bool CheckLocalStorage(SceneObject so)
        {
            if (so.BuildingInfo == null ||
                so.NextLevel < 0 ||
                !so.Type.BuildingInfo.IsResource)
            {
                return false;
            }

            // The lookup uses the next level rather than the current one, so the answer describes
            // the level being built toward.
            var levelInfo = so.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(so.NextLevel);
            return levelInfo.Resources != null && !levelInfo.Resources.IsEmpty();
        }
    }

    public class ConstructionWrapper : ConstructionWrapperReadOnly
    {
        public ConstructionWrapper(User user) : base(user)
        {}
    }
}
