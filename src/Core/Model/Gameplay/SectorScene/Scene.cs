/*
 * Holds a sector's list of scene objects and merges incoming state into it, notifying the sector
 * of each object added or removed.
 */
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class Scene : IUpdatable<Scene>
    {
        [Json ("o")]
        public List<SceneObject> SceneObjects;

        public void Update(UserEditGuard user, Scene other)
        {
            UpdatableUtils.UpdateAll(user, ref SceneObjects, other.SceneObjects,
                      (t, o) => t.Id == o.Id || t.Id == -1 && t.TypeId == o.TypeId && t.GraphicsInfo.SlotId == o.GraphicsInfo.SlotId,
                      (u, o) => u.Sector.OnObjectAdded(o),
                      (u, o) => u.Sector.OnObjectRemoved(o));
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(SceneObjects, s => s.CalcHash());
        }
    }
}
