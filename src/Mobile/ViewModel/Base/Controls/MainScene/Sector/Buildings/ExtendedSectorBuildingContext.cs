/*
 * Chooses which building panel context a sector slot gets, and supplies the extended context
 * classes for the upgradeable, clicker and special clicker panels. The choice depends on the slot
 * kind and, for standard and decor slots, on the building type placed there. Any case not handled
 * here goes to the base class.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings {
    public class ExtendedSectorBuildingContext : SectorBuildingContext {
        
        protected override SectorBuildingContextType GetCurrentNeededContextType(UserReadGuard user, SlotInfo slot) {            
            // No slot means the default panel.
            if (slot == null) {
                return SectorBuildingContextType.Default;
            }

            // Looked up before the switch but only read for standard and decor slots.
            var sceneObject = user.Sector.GetBuildingOnSlot(slot.Id);

            switch (slot.KindId) {
                case SlotKindId.Decor:                
                case SlotKindId.Standard:           
                    // Empty standard or decor slots fall through to the base. Type ids 506 to 512
                    // inclusive get the clicker panel; the bunker and the hospital get the special clicker.
                    if (sceneObject != null) {
                        // The range check runs first, so a type id in that range gets WithClicker
                        // even if it is also the bunker or hospital.
                        if (sceneObject.TypeId >= 506 && sceneObject.TypeId <= 512) {
                            return SectorBuildingContextType.WithClicker;
                        }
                        switch (sceneObject.TypeId) {
                            case BuildingTypeId.BuildingIdBunker:
                            case BuildingTypeId.BuildingIdHospital:
                                return SectorBuildingContextType.WithSpecialClicker;
                        }
                    }
                    break;
                case SlotKindId.Gate:
                case SlotKindId.CommandCenter:
                case SlotKindId.Hospital:
                case SlotKindId.Bunker:
                case SlotKindId.Radar:
                    // These slot kinds get the special clicker panel whatever building stands on
                    // them.
                    return SectorBuildingContextType.WithSpecialClicker;
                case SlotKindId.UraniumPreparationFactory:
                case SlotKindId.DragonHatchery:
                    // Upgradeable panels come from GetUpgradeableContext, which creates an
                    // ExtendedBuildingUpgradeableContext.
                    return SectorBuildingContextType.Upgradeable;
            }

            return base.GetCurrentNeededContextType(user, slot);
        }

        protected override SectorBuildingInfoContext GetUpgradeableContext() {
            return new ExtendedBuildingUpgradeableContext();
        }

        protected override SectorBuildingInfoContext GetWithClickerContext() {
            return new ExtendedSectorBuildingClickerContext();
        }

        protected override SectorBuildingInfoContext GetWithSpecialClickerContext() {
            return new ExtendedSectorBuildingSpecialClickerContext();
        }
        
    }
}
