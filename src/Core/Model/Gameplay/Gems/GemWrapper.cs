/*
 * Writable view of the player's gem data, built on the read-only accessors. Every change goes
 * through GetOrInitData, which creates the data and both gem lists on first need. Gems move
 * between the kept list and the active list by Activate and Deactivate. Changes to the gem lists
 * queue OnChanged; the slot, counter and id changes do not.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Gems.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Gems
{
    public class GemWrapper : GemWrapperReadOnly
    {
        public GemWrapper(User user)
            : base(user)
        {
        }

        public new int? ActiveGemsCount
        {
            get { return base.ActiveGemsCount; }
            // Setting creates the gem data if it is absent, so even a null count ends up in
            // freshly made data.
            set { GetOrInitData().ActiveGemsCount = value; }
        }

        public long IncrementNextObjectId()
        {
            // Post-increment returns the current id and stores the next one, e.g. 7 is returned
            // and 8 kept.
            return GetOrInitData().NextObjectId++;
        }

        public void Add(List<SceneObject> gems)
        {
            // A null list changes nothing and raises no event.
            if (gems == null)
                return;
            GetOrInitData().Gems.AddRange(gems);
            OnChanged.Enqueue();
        }

        /// <summary>
        /// The kept gems become the given ones.
        /// </summary>
        public void UpdateGems(CachedList<SceneObject, long> gems)
        {
            var data = GetOrInitData();
            // The kept list is cleared in place, and a null argument leaves it empty.
            data.Gems.Clear();
            if (gems != null)
                data.Gems.AddRange(gems);
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Sets a kept gem into its slot.
        /// </summary>
        public void Activate(SceneObject gem)
        {
            var data = GetOrInitData();
            // The gem is taken from the kept list before it is added to the active list, so it
            // sits in one list only.
            data.Gems.Remove(gem);
            data.ActiveGems.Add(gem);
            OnChanged.Enqueue();
        }

        public void Deactivate(SceneObject gem)
        {
            var data = GetOrInitData();
            data.ActiveGems.Remove(gem);
            data.Gems.Add(gem);
            OnChanged.Enqueue();
        }

        /// <summary>
        /// Opens one more gem slot.
        /// </summary>
        public void AddSlot(int slotId)
        {
            var data = GetOrInitData();
            if (data.ActivatedSlots == null)
                data.ActivatedSlots = new List<int>();
            data.ActivatedSlots.Add(slotId);
            // A null count is taken as zero, so opening the first slot gives 1.
            data.ActiveGemsCount = (data.ActiveGemsCount ?? 0) + 1;
        }

        private UserGemData GetOrInitData()
        {
            // Each missing piece is created separately, so loaded data that lacks only its gem
            // lists still gets them.
            if (GameData.GemData == null)
                GameData.GemData = new UserGemData();
            if (GameData.GemData.Gems == null)
                GameData.GemData.Gems = new CachedList<SceneObject, long>();
            if (GameData.GemData.ActiveGems == null)
                GameData.GemData.ActiveGems = new List<SceneObject>();
            return GameData.GemData;
        }
    }
}
