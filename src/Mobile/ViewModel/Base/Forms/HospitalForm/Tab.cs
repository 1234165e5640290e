/*
 * Declares three tab values, BuildingInfo, Heailing and Hospital, numbered 0 to 2.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.HospitalForm
{
    public enum Tab
    {
        BuildingInfo,
        Heailing,
        Hospital
    }
}
