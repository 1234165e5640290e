/*
 * Picks which building info context a sector slot needs and supplies the military versions of the
 * three context factories. Resource slots are checked by slot kind. Standard slots with a building
 * are checked by building type. Every other case falls through to the base rules.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings
{
    internal class MilitarySectorBuildingContext : ExtendedSectorBuildingContext
    {
        public MilitarySectorBuildingContext()
        {}

        protected override SectorBuildingInfoContext GetWithSpecialClickerContext()
        {
            return new MilitarySectorBuildingSpecialClickerContext();
        }

        protected override SectorBuildingInfoContext GetWithClickerContext()
        {
            return new MilitarySectorBuildingClickerContext();
        }

        protected override SectorBuildingInfoContext GetUpgradeableContext()
        {
            return new MilitaryBuildingUpgradeableContext();
        }

        /// <summary>
        /// A null slot gives Default; titanium and uranium resource slots give Upgradeable;
        /// consulate slots give WithSpecialClicker.
        /// </summary>
        protected override SectorBuildingContextType GetCurrentNeededContextType(UserReadGuard user, SlotInfo slot)
        {
            if (slot == null)
            {
                return SectorBuildingContextType.Default;
            }

            switch (slot.KindId)
            {
                case SlotKindId.ResourceTitanium:
                case SlotKindId.ResourceUranium:
                    return SectorBuildingContextType.Upgradeable;

                case SlotKindId.Consulate:
                    return SectorBuildingContextType.WithSpecialClicker;

                default:
                    var building = user.Sector.GetBuildingOnSlot(slot.Id);

                    // Slots of any other non-standard kind, and standard slots with no building,
                    // are decided by the base context.
                    if (slot.KindId != SlotKindId.Standard || building == null)
                    {
                        return base.GetCurrentNeededContextType(user, slot);
                    }

                    switch (building.TypeId)
                    {
                        // The two processing buildings get the resource clicker that gathers from
                        // their mines.
                        case BuildingTypeId.BuildingIdUraniumPreparationFactory:
                        case BuildingTypeId.BuildingIdMetallurgicalComplex:
                            return SectorBuildingContextType.WithClicker;
                        case BuildingTypeId.BuildingIdBarracks:
                        case BuildingTypeId.BuildingIdMotorizedInfantryFactory:
                        case BuildingTypeId.BuildingIdArtillerySystemsCenter:
                        case BuildingTypeId.BuildingIdAirbase:
                        case BuildingTypeId.BuildingIdMainHospital:
                            return SectorBuildingContextType.WithSpecialClicker;
                    }
                    // Standard-slot buildings of any type not listed above use the base rules.
                    return base.GetCurrentNeededContextType(user, slot);
            }
        }
    }
}
