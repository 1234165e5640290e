/*
 * Keeps one building context per static slot, keyed by slot id, and drives camera moves to a slot.
 * MoveToBuilding or MoveToSlot store a pending slot id and mark the context dirty. Each Refresh
 * then raises MoveToSlotRequested for that id until OnSectorMoveFinished resets it to -1 and
 * selects the building there. Starting a move or disabling the context clears every building's
 * selection. Refresh also publishes the race of the user's character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector
{
    public class NordsSectorContext : SectorContext
    {
        private readonly Dictionary<int, SectorBuildingContext> _contexts = new Dictionary<int, SectorBuildingContext>();
        /// <summary>
        /// -1 means no move is pending. Refresh raises the event only for ids above 0.
        /// </summary>
        private int _moveToSlotId = -1;
        public readonly IntProperty Race = new IntProperty();
        public event Action<int> MoveToSlotRequested;

        /// <summary>
        /// Returns null for an unknown slot id instead of throwing.
        /// </summary>
        public SectorBuildingContext this[int slotId]
        {
            get
            {
                SectorBuildingContext context;
                return _contexts.TryGetValue(slotId, out context) ? context : null;
            }
        }

        protected override void Initialize(UserReadGuard user)
        {
            base.Initialize(user);

            foreach (var slot in StaticData.Current.SlotData.Slots)
            {
                var item = new ExtendedSectorBuildingContext();
                item.Set(slot);
                // A later slot with the same id replaces the earlier entry.
                _contexts[slot.Id] = item;
                ((IContext) item).Enable();
            }
        }

        protected override void Subscribe(UserReadGuard user)            
        {
            base.Subscribe(user);
            // Also subscribes to character changes, which is the data Refresh reads to set Race.
            Subscriber.Enable(user.Character.OnCharacterChanged);
        }

        protected override void OnDisabled()
        {
            HideAllSelectors();
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            if (_moveToSlotId > 0 && MoveToSlotRequested != null)
            {
                MoveToSlotRequested(_moveToSlotId);
            }
            // If the user's character type has no static entry, Race keeps its previous value.
            var character = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == user.Character.CharacterTypeId);
            if (character == null)
            {
                return;
            }

            Race.Set((int) character.CharacterRace);
        }

        protected override void EnableChildren()
        {
            foreach (IContext context in _contexts.Values)
            {
                context.Enable();
            }
        }

        protected override void DisableChildren()
        {
            foreach (IContext context in _contexts.Values)
            {
                context.Disable();
            }
        }

        protected override SectorBuildingContext GetTargetBuildingBySceneObject(long soId)
        {
            // SingleOrDefault returns null when no slot holds the building and throws if two slots
            // hold it.
            return _contexts.Values.SingleOrDefault(sbc => sbc.Context != null && sbc.Context.Value != null && sbc.Context.Value.Building.Value != null && sbc.Context.Value.Building.Value.BuildingId == soId);
        }

        protected override SectorBuildingContext GetTargetBuildingBySlot(int slotId)
        {
            return this[slotId];
        }

        protected override IEnumerable<SectorBuildingContext> GetBuildings()
        {
            return _contexts.Values;
        }

        public override void MoveToBuilding(long soId)
        {
            var target = GetTargetBuildingBySceneObject(soId);
            if (target != null)
            {
                // Stores the slot id of the found building, not the scene object id.
                _moveToSlotId = target.Context.Value.Slot.Value.SlotId;
                MarkAsDirty();
            }
        }

        public override void MoveToSlot(int slotId)
        {
            // Slot ids with no context are ignored, and any pending move stays in place.
            if (_contexts.ContainsKey(slotId))
            {
                _moveToSlotId = slotId; 
                MarkAsDirty();
            }
        }

        public override void OnSectorMoveFinished()
        {
            // The pending id is cleared before selecting, so later refreshes stop requesting the
            // move. A finish with no move pending looks up -1 and selects nothing.
            var slotId = _moveToSlotId;
            _moveToSlotId = -1;
            SectorBuildingContext item;
            if (_contexts.TryGetValue(slotId, out item))
            {
                if (item.Context.Value != null)
                {
                    item.Context.Value.ToggleSelection(true);
                }
            }
        }

        public override void OnSectorMoveStarted()
        {
            HideAllSelectors();
        }

        public override void HideAllSelectors()
        {
            foreach (var item in GetBuildings())
            {
                if (item.Context.Value != null)
                {
                    item.Context.Value.ToggleSelection(false);
                }
            }
        }
    }
}
