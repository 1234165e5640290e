/*
 * Alliance resources: Cash (0, the default) and TechPoints.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum AllianceResourceType
    {
        Cash,
        TechPoints
    }
}
