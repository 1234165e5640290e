/*
 * Shows the radar button only when the sector holds an industrial radar building and the global
 * map is allowed. Its amount is the mine count plus the raid location count. A click opens the
 * radar form on the raid locations tab.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
  using Assets.Mobile.ViewModel.Base.Forms.Radar;
  using Assets.Core.Model.Gameplay;
  using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
  using Assets.Core.ViewModel;
  using Assets.Mobile.ViewModel.Base.Helpers;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Core.ViewModel.Common.Contextes.Core;
  using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

  public class RadarButtonContext : MainUiButtonContext
  {
    public override void Set(UserReadGuard user)
    {
      base.Set(user);

      // When base.Set leaves the button hidden, the counting step is skipped and Amount keeps its
      // previous value.
      if (!(bool)(ReadProperty<bool>)IsVisible)
      {
        return;
      }

      Amount.Set(LocationsHelper.GetMineCount(user) + LocationsHelper.GetRaidLocationsCount(user));
    }

    protected override bool GetVisibility(UserReadGuard user)
    {
      return user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdIndustrialRadar, 0) != null && GlobalMapSectorsHelper.IsMapAllowed();
    }

    public override void OnClick()
    {
      AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
    }
  }
}
