/*
 * Holds the editable view of a user's sector: a map from slot id to scene object, the name, avatar
 * and skin data read through to the stored data, and the resource-building click flow. A click
 * moves resources from a building's local storage into the user's resources and records it in
 * ClickedBuildings under a click id taken from the sector's counter. PurgeClickedBuildings later
 * drains those records as one sorted batch, and UndoPurgeClickedBuildings records again the
 * entries newer than the counter. PlaceObject and RemoveSceneObject keep the scene list, shop
 * tabs, slot map and add/remove event queues in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class SectorWrapper : SectorWrapperReadOnly
    {
        public SectorWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
		{
            // Every slot from static data is first given a null entry, so free slots have keys
            // too. The scene loop then fills the occupied ones. An object whose SlotId is not in
            // static data still gets its own key, and when two objects share a slot the later one
            // wins.
            var slots = StaticData.Current.SlotData.Slots;

            SlotsForSceneObjects = new Dictionary<int, SceneObject>(slots.Count);

            foreach (var slot in slots)
            {
                SlotsForSceneObjects[slot.Id] = null;
            }

            foreach (var so in Scene.SceneObjects)
            {
                SlotsForSceneObjects[so.GraphicsInfo.SlotId] = so;
            }

            UpdateGetters();
        }

        /// <summary>
        /// Name and Avatar write straight to Sector and then queue OnUserInfoChanged, even when the
        /// value is unchanged.
        /// </summary>
        public string Name
        {
            get { return Sector.Name; }
            set
			{
				Sector.Name = value;
				OnUserInfoChanged.Enqueue();
            }
        }

        public string Avatar
        {
            get { return Sector.Avatar; }
            set
			{
				Sector.Avatar = value;
				OnUserInfoChanged.Enqueue();
            }
        }
        
        public UserCitySkinData SkinData
        {
            get { return GameData.CitySkinsData; }
            set { GameData.CitySkinsData = value; }
        }

        #region    IO

        /// <summary>
        /// AsReadOnly wraps the live lists instead of copying them, so objects added or removed
        /// later show through Buildings without another call. Call this again only when
        /// Scene.SceneObjects or Sector.BuildingsDeletedByUserTypeIds is replaced by a new list; a
        /// null list gives a null view.
        /// </summary>
        public void UpdateGetters()
        {
            Buildings = Scene.SceneObjects != null ? Scene.SceneObjects.AsReadOnly() : null;
            BuildingsDeletedByUserTypeIds =
                Sector.BuildingsDeletedByUserTypeIds != null
                    ? Sector.BuildingsDeletedByUserTypeIds.AsReadOnly()
                    : null;
        }

        #endregion

        #region Operations

        #region ResourceBuilding

        public bool TryClickResourceBuilding(SceneObject building)
        {
            Resources resources;
            return TryClickResourceBuilding(building, out resources);
        }

        /// <summary>
        /// Returns true whenever CanClickResourceBuilding passes, even if nothing was collected. In
        /// that case resources stays null and LastClickedBuildingsTime is not touched; otherwise
        /// the building's time is set to User.Normalization.Time.
        /// </summary>
        public bool TryClickResourceBuilding(SceneObject building, out Resources resources)
        {
            resources = null;
            if (!CanClickResourceBuilding(building))
                return false;

            resources = ClickResourceBuilding(building);
            if (resources != null)
            {
                if (LastClickedBuildingsTime.ContainsKey(building.Id))
                {
                    LastClickedBuildingsTime[building.Id] = User.Normalization.Time;
                }
                else
                {
                    LastClickedBuildingsTime.Add(building.Id, User.Normalization.Time);
                }
            }

            return true;
        }

        /// <summary>
        /// When storage yields nothing, the click is still recorded with empty resources if
        /// User.Quests.GetByPrototype(-1) returns a quest. Otherwise it returns null and no click
        /// id is used.
        /// </summary>
        private Resources ClickResourceBuilding(SceneObject building)
        {
            Resources localStorage = ChangeLocalStorage(building);
            if (localStorage == null)
            {
                Quest chop = User.Quests.GetByPrototype(-1);

                if (chop != null) localStorage = new Resources();
                else return null;
            }            

            // The pre-increment gives each recorded click a fresh id: a counter at 7 records click
            // 8 and is left at 8. The clone is returned so the caller's copy stays apart from the
            // object stored in ClickedBuildings, which later clicks add into.
            AddToRequestDto(building, ++Sector.LastResourceBuildingClickId, localStorage);

            return localStorage.Clone();
        }

        /// <summary>
        /// ClickedBuildings holds one entry per building id. A repeat click adds into the stored
        /// CollectedResources and keeps the first ClickId.
        /// </summary>
        private void AddToRequestDto(SceneObject building, long clickId, Resources resources)
        {
            ClickedBuildingInfo info;
            if (ClickedBuildings.TryGetValue(building.Id, out info))
            {
                info.CollectedResources.Add(resources);
            }
            else
            {
                ClickedBuildings.Add(building.Id, new ClickedBuildingInfo
                {
                    BuildingId = building.Id,
                    ClickId = clickId,
                    CollectedResources = resources,
                    Building = building
                });
            }
        }

        /// <summary>
        /// Returns null for non-buildings, for buildings without storage, or when nothing fits.
        /// Otherwise it moves the clamped amount out of the building's storage into the user's
        /// resources and returns that amount. Free space is the limit minus the raw amount held: a
        /// limit of 100 with 80 held leaves 20.
        /// </summary>
        private Resources ChangeLocalStorage(SceneObject so)
        {
            if (!so.IsBuilding)
                return null;

            if (so.BuildingInfo.LocalStorage == null)
                return null;

            Resources free = User.Resources.ResourcesLimit.Clone();
            free.Substract(User.Resources.Raw);

            Resources localStorage = so.BuildingInfo.LocalStorage.Clone();
            localStorage.ThresholdMax(free);
            localStorage.ThresholdMin(new Resources());
            if (localStorage.Capacity() <= 0)
                return null;

            so.BuildingInfo.LocalStorage.Substract(localStorage);

            User.Resources.Add(localStorage);

            return localStorage;
        }

        /// <summary>
        /// Applies every pending record again: each scene building that has a ClickedBuildings
        /// entry and a local storage gives up its CollectedResources, which are added to the user's
        /// resources. ClickedBuildings itself is left as it is.
        /// </summary>
        public void ApplyClickedBuildings()
        {
            foreach (var building in Sector.SectorScene.SceneObjects)
            {
                if (!building.IsBuilding)
                    continue;

                ClickedBuildingInfo clickedInfo;
                if (!ClickedBuildings.TryGetValue(building.Id, out clickedInfo))
                    continue;

                Resources localStorage = building.BuildingInfo.LocalStorage;
                if (localStorage != null)
                {
                    localStorage.Substract(clickedInfo.CollectedResources);
                    User.Resources.Add(clickedInfo.CollectedResources);
                }
            }
        }

        /// <summary>
        /// Only records with a ClickId above Sector.LastResourceBuildingClickId are replayed. Each
        /// one collects again from the building's current storage instead of reusing the recorded
        /// amount. The loop stops at the first building that yields nothing.
        /// </summary>
        public void UndoPurgeClickedBuildings(List<ClickedBuildingInfo> clickedBuildings)
        {
            var newBuildings = clickedBuildings.Where(b => b.ClickId.HasValue && b.ClickId.Value > Sector.LastResourceBuildingClickId).ToList();
            if (newBuildings.Count == 0) return;

            foreach (var clickedInfo in newBuildings)
            {
                SceneObject building = GetBuilding(clickedInfo.BuildingId);

                Resources localStorage = ChangeLocalStorage(building);
                if (localStorage == null) return;

                if (!clickedInfo.ClickId.HasValue) throw new ArgumentException("click id must has value");
                AddToRequestDto(building, clickedInfo.ClickId.Value, localStorage);
            }
        }

        /// <summary>
        /// Returns null when nothing is pending, or when any pending building was collected within
        /// MinimumCollectionIntervalMinutes; in that case ClickedBuildings is kept. For example,
        /// with a 5-minute minimum and a collection 3 minutes ago, the whole batch is refused.
        /// </summary>
        public List<ClickedBuildingInfo> PurgeClickedBuildings()
        {
            if (ClickedBuildings.Count == 0)
                return null;

            double minInterval = AppModel.Settings.Features.LocalStorage.MinimumCollectionIntervalMinutes;
            foreach (var buildingPair in ClickedBuildings)
            {
                var b = buildingPair.Value;
                var building = b.Building;

                if (building.BuildingInfo.LastTimeCollected != null)
                {
                    var interval = User.Normalization.Time - building.BuildingInfo.LastTimeCollected.Value;
                    if (interval <= TimeSpan.FromMinutes(minInterval))
                    {
                        Log.Warn("PurgeClickedBuildings: ClickedBuilding wasn't added: interval <= minInterval");
                        return null;
                    }
                }
            }

            var result = new List<ClickedBuildingInfo>();
            foreach (var buildingPair in ClickedBuildings)
            {
                var b = buildingPair.Value;
                var building = b.Building;
                building.BuildingInfo.LastTimeCollected = User.Normalization.Time;
                result.Add(b);
            }

            ClickedBuildings.Clear();

            // Sorting by ascending ClickId puts the records in click order. A record without a
            // ClickId compares as equal to any other.
            result.Sort((lhs, rhs) =>
            {
                if (!lhs.ClickId.HasValue || !rhs.ClickId.HasValue) return 0;

                return lhs.ClickId.Value.CompareTo(rhs.ClickId.Value);
            });

            return result;
        }
        #endregion

        public void StartUpgrade(SceneObject obj)
        {
            OnBuildingUpgradeStarted.Enqueue(obj);
        }

        /// <summary>
        /// The scene list changes first, then the shop tabs for the type, then OnObjectAdded, which
        /// queues the event and points the slot at the object. RemoveSceneObject does the reverse
        /// and clears the slot.
        /// </summary>
        public void PlaceObject(SceneObject obj)
        {
            Scene.SceneObjects.Add(obj);
            User.Buying.TryRemoveFromShopTabs(obj.Type);
            OnObjectAdded(obj);
        }

        public void RemoveSceneObject(SceneObject obj)
        {
            Scene.SceneObjects.Remove(obj);
            User.Buying.TryAddToShopTabs(obj.Type);
            OnObjectRemoved(obj);
        }

		public void OnObjectAdded(SceneObject obj)
		{
			OnBuildingsAdded.Enqueue(obj);
			SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = obj;
		}
		
		public void OnObjectRemoved(SceneObject obj)
		{
			OnBuildingsRemoved.Enqueue(obj);
			SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = null;
		}
        #endregion
    }
}
