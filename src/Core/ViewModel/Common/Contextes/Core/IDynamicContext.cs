/*
 * A context that accepts bindings as dependencies through AddBindingDependency.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IDynamicContext
    {
        void AddBindingDependency(IBinding binding);
    }
}
