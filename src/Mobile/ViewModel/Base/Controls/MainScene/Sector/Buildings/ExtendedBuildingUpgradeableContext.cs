/*
 * Overrides slot info for two special slot kinds. A dragon hatchery slot and a uranium preparation
 * factory slot each open the building info form with a fixed main object type and the slot id.
 * Every other slot kind falls back to the base behaviour.
 */
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings {
    class ExtendedBuildingUpgradeableContext : SectorBuildingUpgradeableContext {

        protected override void OpenSlotInfo() {
            switch (_slot.KindId) {
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.DragonHatchery: {
                    var mainObjectType = StaticData.GetObjectType(118);
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(mainObjectType, _slot.Id));
                } break;
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.UraniumPreparationFactory: {
                    var mainObjectType = StaticData.GetObjectType(Core.Model.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdUraniumPreparationFactory);
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(mainObjectType, _slot.Id));
                }
                break;
                default:
                    base.OpenSlotInfo();
                    break;
            }
        }
    }
}
