namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
  public partial class TroopIconHelper
  {
    /// <summary>
    /// How the position listed for a troop type is used: as the icon's position, or as an offset
    /// added to where the icon is.
    /// </summary>
    public enum Modes
    {
      SetPosition,
      AddOffset
    }
  }
}
