/*
 * Declares the same three tab values, 0 to 2, for the military hospital form.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.Hospital
{
    public enum Tab
    {
        BuildingInfo,
        Heailing,
        Hospital
    }
}
