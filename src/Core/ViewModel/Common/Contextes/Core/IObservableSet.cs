/*
 * A set that can be cleared and can enable or disable all of its children together.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IObservableSet
    {
        void Clear();

        void EnableChildren();

        void DisableChildren();
    }
}
