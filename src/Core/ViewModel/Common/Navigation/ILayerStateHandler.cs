/*
 * Applies an on or off state to a layer and reports whether it is Active.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface ILayerStateHandler
    {
        void ApplyLayerState(bool state);
        bool Active { get; }
    }
}
