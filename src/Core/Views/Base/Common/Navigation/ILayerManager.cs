/*
 * Manages UI layers by LayerId. It hides or shows lower layers, attaches and detaches elements per
 * layer, and takes listener subscriptions; LayerEnableChanged passes a layer and a bool.
 */
using System;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public interface ILayerManager
    {
        event Action<LayerId, bool> LayerEnableChanged;
        void HideLower(LayerId layerId);
        void AttachElementToLayer(LayerId layer);
        void DetachElementFromLayer(LayerId layer);
        void ShowLower(LayerId layer);
        void SubscribeOnLayersStateChange(ILayerStateListener listener);
        void UnsubscribeOnLayersStateChange(ILayerStateListener listener);
    }
}
