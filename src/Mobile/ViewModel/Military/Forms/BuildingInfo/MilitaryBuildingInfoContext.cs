using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.BuildingInfo
{
    /// <summary>
    /// Building info form of the Military flavour; it shows the object as the base form does.
    /// </summary>
    public class MilitaryBuildingInfoContext : BuildingInfoContext
    {
    }
}
