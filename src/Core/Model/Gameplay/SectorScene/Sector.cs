/*
 * Holds a sector's owner info, its scene and its per-building user id lists, and merges a newer
 * copy into itself. Update fires nick and avatar notifications only for the fields that changed.
 * If either changed, it also refreshes the user notes and queues OnUserInfoChanged. It then merges
 * the scene, replaces the id lists and calls UpdateGetters last. GetNextEvent scans the scene for
 * the building whose construction finishes earliest before a given time.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class Sector : INormalizable, IUpdatable<Sector>
    {
        [Json ("i")]
        public string Name;

        [Json ("a")]
        public string Avatar;

        [Json ("s")]
        public Scene SectorScene;

        [Json ("f")]
        public List<long> BuildingRepairedByUserIds;
        
        [Json ("o")]
        public List<long> BuildingRepairedForUserIds;

        [Json ("r")]
        public List<long> BuildingsDeletedByUserTypeIds;

        [Json ("c")]
        public long LastResourceBuildingClickId;

        public void Update(UserEditGuard user, Sector sector)
        {
            var nameChanged = UpdatableUtils.Update(ref Name, sector.Name);
            var avatarChanged = UpdatableUtils.Update(ref Avatar, sector.Avatar);

            if (nameChanged) user.Notifications.NickChanged();
            if (avatarChanged) user.Notifications.AvatarChanged();
            
            // Name and Avatar have already been updated at this point, so the notes receive the
            // new values.
            if (nameChanged || avatarChanged)
            {
                AppModel.UserNotes.Update(user.Id, Name, Avatar);
                user.Sector.OnUserInfoChanged.Enqueue();
            }

            UpdatableUtils.Update(user, ref SectorScene, sector.SectorScene, null);

            // The incoming lists are assigned by reference, so both sectors share the same list
            // instances afterwards.
            BuildingRepairedByUserIds = sector.BuildingRepairedByUserIds;
            BuildingRepairedForUserIds = sector.BuildingRepairedForUserIds;
            BuildingsDeletedByUserTypeIds = sector.BuildingsDeletedByUserTypeIds;
            LastResourceBuildingClickId = sector.LastResourceBuildingClickId;

            user.Sector.UpdateGetters();
        }
        
        public int CalcHash()
        {
            // Folds each field into the hash with a multiply-by-397 and xor step; a null field
            // contributes 0.
            int hash = Name == null ? 0 : Name.GetHashCode();
            hash = (hash*397) ^ LastResourceBuildingClickId.GetHashCode();
            hash = (hash*397) ^ (SectorScene == null ? 0 : SectorScene.CalcHash());
            hash = (hash*397) ^ (BuildingRepairedByUserIds == null ? 0 : UpdatableUtils.CalcHash(BuildingRepairedByUserIds, null));
            hash = (hash*397) ^ (BuildingRepairedForUserIds == null ? 0 : UpdatableUtils.CalcHash(BuildingRepairedForUserIds, null));
            hash = (hash*397) ^ (BuildingsDeletedByUserTypeIds == null ? 0 : UpdatableUtils.CalcHash(BuildingsDeletedByUserTypeIds, null));
            return hash;
        }

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            SceneObject building = GetNextFinishedBuilding(ref time);
            return building != null ? new NEventBuildingFinished(building, time) : null;
        }

        /// <summary>
        /// The time argument is both the bound and the result. Each building that finishes strictly
        /// before it becomes the new choice and lowers the bound, so the earliest one wins. With
        /// time 10 and finish times 8, 5, 7: 8 is taken (time becomes 8), then 5 (time becomes 5),
        /// and 7 is skipped. The result is the second building, with time 5.
        /// </summary>
        private SceneObject GetNextFinishedBuilding(ref DateTime time)
        {
            SceneObject finishedBuilding = null;
            foreach (SceneObject b in SectorScene.SceneObjects)
            {
                if (b.BuildingInfo == null) continue;

                DateTime? cbFinishTime = b.ConstructionInfo.ConstructionFinishTime;
                // Skips a building with no finish time, or one that does not finish strictly
                // before the current bound, so among equal finish times the first in the list is
                // kept.
                if (cbFinishTime == null || cbFinishTime != null && cbFinishTime >= time) continue;
                
                finishedBuilding = b;
                time = (cbFinishTime ?? time);
            }

            return finishedBuilding;
        }
    }
}
