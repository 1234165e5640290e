/*
 * Tab context generic over an IConvertible T, updated from a UserReadGuard.
 */
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public interface IMyItemsTabContext<T> where T : System.IConvertible
    {
        void Update(UserReadGuard user);
    }
}
