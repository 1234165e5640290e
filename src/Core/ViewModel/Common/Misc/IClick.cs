/*
 * Exposes one parameterless Click method.
 */
namespace Assets.Core.ViewModel.Common.Misc
{
    public interface IClick
    {
        void Click();
    }
}
