using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;

namespace Assets.Mobile.ViewModel.Military.Forms.CommandCenter
{
    /// <summary>
    /// Command center of the Military flavour; its tabs are the base ones.
    /// </summary>
    public class MilitaryCommandCenterContext : CommandCenterContext
    {
    }
}
