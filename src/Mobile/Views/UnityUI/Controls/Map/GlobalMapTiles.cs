using Assets.Core.Dependencies.Config;
using Assets.Mobile.Views.Base.Misc;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
  /// <summary>
  /// Width and tile types both come from the project's TilesMapDescriptor configuration.
  /// </summary>
  public class GlobalMapTiles : MapTypes
  {
    public override void Init()
    {
      // Width is set before base.Init, which runs afterwards.
      this.Width = ProjectConfigurationObject<TilesMapDescriptor>.Instance.Width;
      base.Init();
    }

    protected override int GetTileType(int x, int y)
    {
      return ProjectConfigurationObject<TilesMapDescriptor>.Instance.GetTileType(x, y);
    }
  }
}
