/*
 * Gives the lowest attackable user level for a given current user level.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public interface IExternalBuildingHelper
    {
        int GetMinAtackableUserLevel(int curUserLevel);
    }
}
