/*
 * Keeps nine slot contexts that describe a 3x3 block of map cells, starting at the minimum sector
 * position of the user's map position, and marks which hold one of the user's external buildings
 * and which can take a new one. Initialize sizes the slot list once, and Subscribe enables the
 * map-position change event and the external buildings change event. Refresh runs three passes
 * over the same slots: it assigns each slot a cell position, marks slots whose position matches an
 * existing building, and then decides CanBuild for the slots left empty.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
    using System.Collections.Generic;
    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Alliances.Cities;
    using Assets.Core.Model.Gameplay.ExternalSlots;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.Model.Gameplay.PromotionOffers.Data;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;


    public class GlobalMapExternalSlotsContext : RefreshableContext
    {
        /// <summary>
        /// Nine slots form the 3x3 grid; Refresh wraps to the next column after three rows.
        /// </summary>
        private const int MaxSlotCount = 9;
        public readonly ContextList<GlobalMapExternalSlotContext> Slots = new ContextList<GlobalMapExternalSlotContext>();
        public readonly MapPosProperty Position = new MapPosProperty();

        public GlobalMapExternalSlotsContext()
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            // The nine-element array sizes Slots so that Refresh has one context per grid cell.
            Slots.Set(new bool[MaxSlotCount]);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Map.OnChangingToMapPos);

            Subscriber.Enable(user.ExternalBuildings.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Position.Set(user.MapPos);

            // The sector's minimum position is the grid origin that every slot offset is added to.
            MapPosStruct minSectorPos = new MapPosStruct(user.MapPos).GetMinSectorPos();
            List<ExternalSlot> slots = user.ExternalBuildings.GetAllSlots();

            int col = 0;
            int row = 0;

            // Row advances first, so slot index i lands at column i / 3 and row i % 3; for
            // example, index 4 gets (minX + 1, minY + 1).
            foreach (GlobalMapExternalSlotContext slot in Slots)
            {
                if (AppModel.Map.ValidateExternalBuilding(minSectorPos.X + col, minSectorPos.Y + row))
                {
                    var pos = new MapPosStruct(minSectorPos.X + col, minSectorPos.Y + row);
                    slot.Position.Set(pos);
                }
                else
                {
                    // Cells that fail validation get this sentinel position instead of a real
                    // cell.
                    var pos = new MapPosStruct(int.MinValue, int.MinValue);
                    slot.Position.Set(pos);
                }

                // Cleared on every refresh so that only the matching pass below can set it.
                slot.HasBuilding.Set(false);

                if (++row < 3)
                {
                    continue;
                }

                ++col;
                row = 0;
            }

            // A null list leaves every slot without a building; null entries are skipped, and each
            // building marks only the first slot with an equal position.
            if (slots != null)
            {
                foreach (ExternalSlot slot in slots)
                {
                    if (slot == null)
                    {
                        continue;
                    }

                    foreach (GlobalMapExternalSlotContext externalSlot in Slots)
                    {
                        if (slot.Pos != externalSlot.Position.Value)
                        {
                            continue;
                        }

                        externalSlot.HasBuilding.Set(true);
                        break;
                    }
                }
            }

            MapRect missingMap = AppModel.Map.GetMapMissingRect(MapCacheTypeId.Map);

            // Slots with a building skip this pass, so their CanBuild keeps whatever value it
            // already had.
            foreach (GlobalMapExternalSlotContext slot in Slots)
            {
                if (slot.HasBuilding)
                {
                    continue;
                }

                MapPosStruct pos = slot.Position.Value;

                // Only this wrapped position, restricted by the map width, goes to ValiadatePoint;
                // the missing-rect and external-building checks use the raw position.
                MapPosStruct portPos = AppViewModel.AppView.MapHelper.RestrictOnMap(pos.X, pos.Y, AppViewModel.AppView.MapHelper.Width);
                // True when there is no missing rect or when pos lies
                // outside it.
                bool outsideMissingPart = missingMap == null || !missingMap.IsInside(pos.X, pos.Y);

                // All three checks must pass: outside the missing part, a valid point on the map
                // helper, and a valid external-building cell.
                if (outsideMissingPart && AppViewModel.AppView.MapHelper.ValiadatePoint(portPos.X, portPos.Y) && AppModel.Map.ValidateExternalBuilding(pos))
                {
                    slot.CanBuild.Set(true);
                }
                else
                {
                    slot.CanBuild.Set(false);
                }
            }
        }
    }
}
