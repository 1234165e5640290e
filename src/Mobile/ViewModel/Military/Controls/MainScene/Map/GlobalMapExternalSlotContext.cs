/*
 * A tappable slot on the global map for external buildings. OnClick opens an alert chosen by
 * HasBuilding first, then by CanBuild. An occupied slot and an unusable one get an OK-only
 * message, while a usable slot asks for confirmation. On Yes, OnUseSlot reads the building
 * selected on the military map and sends a construct or deploy command at this slot's position. It
 * then leaves slot mode.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Helpers;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
  public class GlobalMapExternalSlotContext : RefreshableContext, ISettableContext<bool>
  {
    public readonly MapPosProperty Position = new MapPosProperty();
    public readonly BoolProperty HasBuilding = new BoolProperty();
    public readonly BoolProperty CanBuild = new BoolProperty();

    public void Set(bool value)
    {

    }

    private void OnUseSlot(DialogResult dialogResult)
    {
      // Any answer other than Yes sends nothing and leaves the slots shown.
      if (dialogResult != DialogResult.Yes) return;

      // If the map is not the military one, no command is sent, but the slots are still hidden
      // below.
      var global = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap as MilitaryGlobalMapContext;
      if (global != null)
      {
        // None (not built yet) builds a new building of the selected type; InStorage deploys the stored building
        // by its id. Any other status sends nothing, yet the slots are still hidden.
        BuildingStatus status = (BuildingStatus)global.SelectedBuildingStatus.Value;
        switch (status)
        {
          case BuildingStatus.None:
            new ConstructExternalBuildingCmd((ExternalBuildingTypeId)global.SelectedBuildingId.Value,
                                             new MapPos(Position.Value.X, Position.Value.Y)).Execute();
            break;
          case BuildingStatus.InStorage:
            new DeployExternalBuildingCmd(global.ExternalBuildingId,
                                          new MapPos(Position.Value.X, Position.Value.Y)).Execute();
            break;
        }
      }
      HideSlots();
    }

    public void OnClick()
    {

      // An occupied slot takes priority, even when CanBuild is also set.
      if (HasBuilding.Value)
      {
        AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
        {
          Message = Localizer.Instance.Localize("popups-globalMapAlert-externalSlotHasBuilding"),
          Buttons = DialogResult.Ok,
          IsCancellable = true,
        });
      } else if (CanBuild.Value)
      {
        AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
        {
          Message = Localizer.Instance.Localize("popups-globalMapAlert-confirmUseExternalSlot"),
          Buttons = DialogResult.Yes | DialogResult.No,
          IsCancellable = true,
          OnDialogResult = OnUseSlot
        });
      }
      else
      {
        AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
        {
          Message = Localizer.Instance.Localize("popups-globalMapAlert-badExternalSlot"),
          Buttons = DialogResult.Ok,
          IsCancellable = true,
        });
      }
    }

    private void HideSlots()
    {
      // Switches the map out of external-slot mode by passing it parameters built with false.
      AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.ChangeExternalSlotsMode(new BaseGlobalMapContext.ExternalBuildingParams(false));
    }
  }
}
