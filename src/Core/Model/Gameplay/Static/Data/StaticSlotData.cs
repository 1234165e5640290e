/*
 * JSON-mapped slot layout: slot entries with position, id, kind and mirrored or hidden flags,
 * sizes keyed by int, and a price type combining a friends count with resources. Cache indexes
 * Slots by id and has to run before GetSlot.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticSlotData
    {
        [Json.Json("s")]
        public List<SlotInfo> Slots;

        [Json.Json("z")]
        public Dictionary<int, SlotSize> SlotSizes;

        [Json.JsonSkip]
        private Dictionary<int, SlotInfo> _slotById;

        public StaticSlotData()
        {
        }

        public void Cache()
        {
            // Rebuilt from scratch on each call; Add throws on a repeated slot id.
            _slotById = new Dictionary<int, SlotInfo>();
            foreach (var slot in Slots)
            {
                _slotById.Add(slot.Id, slot);
            }
        }

        public SlotInfo GetSlot(int slotId)
        {
            // The indexer throws KeyNotFoundException for an unknown id instead of returning null.
            return _slotById[slotId];
        }
    }

    public class SlotSize
    {
        [Json.Json("w")]
        public int Width;

        [Json.Json("h")]
        public int Height;

        public SlotSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class SlotInfo
    {
        [Json.Json("x")]
        public int X;

        [Json.Json("y")]
        public int Y;

        [Json.Json("i")]
        public int Id;

        [Json.Json("k")]
        public SlotKindId KindId;

        [Json.Json("m")]
        public bool IsMirrored;

        [Json.Json("h")]
        public bool IsHidden;
    }

    public class SlotExtensionPrice
    {
        [Json.Json("f")]
        public int Friends;

        [Json.Json("g")]
        public Resources Resources;
    }
}
