/*
 * Builds the sector's building view-models: six dedicated building contexts, keyed by building
 * type id, are each bound to the slot that holds that type in the user's sector, and every other
 * static slot feeds the general Buildings collection. Lookups by scene object id or slot id search
 * both sets together. MoveToBuilding and MoveToSlot store a target and mark the context dirty, and
 * the next Refresh raises OnMoveToPosition once a handler is attached. When the sector move
 * finishes, the stored target is selected and the target fields go back to -1, while starting a
 * move or hiding the navigation layer clears all selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using JetBrains.Annotations;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector
{
    public class StormfallSectorContext : SectorContext
    {
        /// <summary>
        /// Maps each building type id to its dedicated context; the constructor fixes these six
        /// entries.
        /// </summary>
        private readonly Dictionary<int, StormfallSectorBuildingContext> _presetBuildingsTypeIds;
        private SectorSlotPos? _moveToPosition;
        /// <summary>
        /// -1 means no pending target, and OnSectorMoveFinished returns early on it.
        /// </summary>
        private int _moveToSlotId = -1;
        /// <summary>
        /// Kept as a fallback so the target can still be found by scene object id when the slot
        /// lookup fails.
        /// </summary>
        private long _moveToBuildingId = -1;
        /// <summary>
        /// Receives the target position on the sector and the target slot id.
        /// </summary>
        public event Action<SectorSlotPos, int> OnMoveToPosition;

        public readonly StormfallSectorBuildingContext CommandCenter = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly StormfallSectorBuildingContext Gate = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Leveled);
        public readonly StormfallSectorBuildingContext Hospital = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly StormfallSectorBuildingContext Bunker = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly StormfallSectorBuildingContext Embassy = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Default);
        public readonly StormfallSectorBuildingContext ResearchCenter = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);

        public readonly Collection<StormfallSectorBuildingContext> Buildings = new Collection<StormfallSectorBuildingContext>();
        public readonly BoolProperty HasDragonBuilding = new BoolProperty();

        public StormfallSectorContext()
        {
            _presetBuildingsTypeIds = new Dictionary<int, StormfallSectorBuildingContext>
                                     {
                                         {BuildingTypeId.BuildingIdCommandCenter, CommandCenter},
                                         {BuildingTypeId.BuildingIdWallLevel1Gate, Gate},
                                         {BuildingTypeId.BuildingIdHospital, Hospital},
                                         {BuildingTypeId.BuildingIdBunker, Bunker},
                                         {BuildingTypeId.BuildingIdConsulate, Embassy},
                                         {BuildingTypeId.BuildingIdResearchCenter, ResearchCenter}
                                     };
        }

        protected override void Initialize(UserReadGuard user)
        {
            base.Initialize(user);

            // Lets HideAllPointers drop the pending target and clear selections when the
            // navigation layer turns off.
            AppViewModel.Layers.LayerEnableChanged += HideAllPointers;

            var usedSlots = RefreshPresetBuildings(user);

            // Keeps every static slot not taken by a dedicated building; for example, if the
            // dedicated buildings sit in slots 3 and 7, all other slots go to Buildings, and with
            // no dedicated buildings TrueForAll on the empty list passes every slot.
            var buildingSlots = StaticData.Current.SlotData.Slots.Where(slot => usedSlots.TrueForAll(uS => uS != slot.Id));
            Buildings.Set(buildingSlots);

            // Set here and again on each Refresh, so the flag follows buildings added or removed
            // later.
            HasDragonBuilding.Set(IsDragonBuildingOnSector(user));
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The position is cleared only after a handler has received it; with no subscriber it
            // stays pending for a later Refresh.
            if (_moveToPosition.HasValue && OnMoveToPosition != null)
            {
                OnMoveToPosition(_moveToPosition.Value, _moveToSlotId);
                _moveToPosition = null;
            }

            HasDragonBuilding.Set(IsDragonBuildingOnSector(user));
        }

        private bool IsDragonBuildingOnSector(UserReadGuard user)
        {
            // Null entries are skipped and the scan stops at the first building of the dragon
            // type.
            foreach (var so in user.Sector.Buildings)
            {
                if (so != null && so.TypeId == BuildingTypeId.BuildingIdDragon)
                {
                    return true;
                }
            }

            return false;
        }

        [NotNull]
        private List<int> RefreshPresetBuildings(UserReadGuard user)
        {
            var res = new List<int>();
            foreach (var kvp in _presetBuildingsTypeIds)
            {
                // A missing building type binds nothing and adds no slot id, so no slot is held
                // back from Buildings for it.
                var so = user.Sector.GetBuildingByType(kvp.Key);
                if (so == null)
                {
                    continue;
                }

                // First throws when no static slot has this id, so each existing building's
                // graphics slot id must be present in the static slot data.
                var slot = StaticData.Current.SlotData.Slots.First(s => s.Id == so.GraphicsInfo.SlotId);
                if (slot == null)
                {
                    continue;
                }

                // The slot id is recorded so Initialize keeps this slot out of the general
                // Buildings collection.
                kvp.Value.Set(slot);
                res.Add(slot.Id);
            }

            return res;
        }

        [CanBeNull]
        protected override SectorBuildingContext GetTargetBuildingBySceneObject(long soId)
        {
            // Union drops repeated context references; SingleOrDefault returns null when nothing
            // matches and throws if two contexts hold the same building id.
            return
                Buildings.Union(_presetBuildingsTypeIds.Values).SingleOrDefault(
                    b => b.Context.Value != null && b.Context.Value.Building.Value != null && b.Context.Value.Building.Value.BuildingId == soId);
        }

        [CanBeNull]
        protected override SectorBuildingContext GetTargetBuildingBySlot(int slotId)
        {
            // Any bound context is expected to have a non-null Slot value, since its SlotId is
            // read directly.
            return Buildings.Union(_presetBuildingsTypeIds.Values).SingleOrDefault(b => b.Context.Value != null && b.Context.Value.Slot.Value.SlotId == slotId);
        }

        protected override IEnumerable<SectorBuildingContext> GetBuildings() { return Buildings.Union(_presetBuildingsTypeIds.Values).Cast<SectorBuildingContext>(); }

        public override void MoveToBuilding(long soId)
        {
            var targetBuilding = GetTargetBuildingBySceneObject(soId);
            if (targetBuilding == null)
            {
                return;
            }

            // All three target fields come from the found context, so an unknown soId leaves the
            // previous target untouched.
            _moveToBuildingId = soId;
            _moveToSlotId = targetBuilding.Context.Value.Slot.Value.SlotId;
            _moveToPosition = targetBuilding.Context.Value.Slot.Value.PositionOnSector;
            MarkAsDirty();
        }

        public override void MoveToSlot(int slotId)
        {
            // Unlike MoveToBuilding, only the slot and position are stored here.
            var building = GetTargetBuildingBySlot(slotId);
            if (building != null)
            {
                _moveToSlotId = building.Context.Value.Slot.Value.SlotId;
                _moveToPosition = building.Context.Value.Slot.Value.PositionOnSector;
                MarkAsDirty();
            }
        }

        private void HideAllPointers(LayerId layerId, bool isActive)
        {
            // Only the navigation layer being disabled matters; other layers and enabling are
            // ignored.
            if (layerId == LayerId.Navigation && !isActive)
            {
                _moveToSlotId = -1;
                HideAllSelectors();
            }
        }

        public override void OnSectorMoveFinished()
        {
            if (_moveToSlotId == -1)
            {
                return;
            }

            var currentBuilding = GetTargetBuildingBySlot(_moveToSlotId);
            // The slot is tried first, then the stored building id, so a target is still selected
            // if it is no longer found in the recorded slot.
            currentBuilding = currentBuilding ?? GetTargetBuildingBySceneObject(_moveToBuildingId);
            if (currentBuilding != null)
            {
                currentBuilding.Context.Value.ToggleSelection(true);
            }

            // Both fields reset so a later move that was not requested through MoveToBuilding or
            // MoveToSlot selects nothing.
            _moveToSlotId = -1;
            _moveToBuildingId = -1;
        }

        public override void OnSectorMoveStarted() { HideAllSelectors(); }

        /// <summary>
        /// Contexts without a bound Context value are skipped, since they have nothing to deselect.
        /// </summary>
        public override void HideAllSelectors()
        {
            foreach (var building in GetBuildings())
            {
                if (building.Context.Value != null)
                {
                    building.Context.Value.ToggleSelection(false);
                }
            }
        }

        protected void DragonCaveClick()
        {
            // Opens the dragon info form on its Info tab.
            AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.Info));
        }
    }
}
