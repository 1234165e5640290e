/*
 * Reports whether it sits on a given LayerId, and can be bound and unbound.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface ILayerStateListener
    {
        bool IsOnLayer(LayerId layerId);
        void Bind();
        void Unbind();
    }
}
