/*
 * Presents the sector of whichever user is being visited. When the visited user is the player,
 * each query goes to the player's live sector. Otherwise queries are answered from a
 * slot-to-object map that Update rebuilds from the visited user's scene objects; the state reads
 * as Guest and resource buildings cannot be clicked.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Users;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.UserVisit
{
    public abstract class VisitedSectorWrapperReadOnly
    {
        protected UserWrapper Wrapper;
        protected VisitedUserWrapper CurrentUserWrapper;
        /// <summary>
        /// Filled only by the derived class, and read for guests in GetBuildingOnSlot.
        /// </summary>
        protected Dictionary<int, SceneObject> SlotsForSceneObjects;


        protected VisitedSectorWrapperReadOnly(UserWrapper wrapper, VisitedUserWrapper visitedUserWrapper)
        {
            Wrapper = wrapper;
            CurrentUserWrapper = visitedUserWrapper;
        }

        public SectorState State
        {
            get
            {
                return CurrentUserWrapper.IsPlayer ? Wrapper.Sector.State : SectorState.Guest;
            }
        }

        public SceneObject GetBuildingOnSlot(int slotId)
        {
            return CurrentUserWrapper.IsPlayer ?
                Wrapper.Sector.GetBuildingOnSlot(slotId) :
                SlotsForSceneObjects[slotId];
        }

        public bool CanClickResourceBuilding(SceneObject so)
        {
            return CurrentUserWrapper.IsPlayer && Wrapper.Sector.CanClickResourceBuilding(so);
        }
    }

    public class VisitedSectorWrapper : VisitedSectorWrapperReadOnly
    {
        public VisitedSectorWrapper(UserWrapper wrapper, VisitedUserWrapper visitedUserWrapper) : base(wrapper, visitedUserWrapper)
        {
            // Capacity is sized to the static slot count. Entries are created in Update.
            SlotsForSceneObjects = new Dictionary<int, SceneObject>(StaticData.Current.SlotData.Slots.Count);
        }

        public void Update(User user)
        {
            // Every static slot is reset to null first, so objects from the previously visited
            // user do not linger.
            foreach (var slot in StaticData.Current.SlotData.Slots)
            {
                SlotsForSceneObjects[slot.Id] = null;
            }

            foreach (var element in user.GameData.Sector.SectorScene.SceneObjects)
            {
                // If two objects share a slot id, the last one wins. A slot id missing from static
                // data is added as a new key.
                SlotsForSceneObjects[element.GraphicsInfo.SlotId] = element;
            }
        }
    }
}
