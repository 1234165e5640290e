/*
 * A handler applies a bool layer state and reports Active; a listener tests its layer and binds or
 * unbinds.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public interface ILayerStateHandler
    {
        void ApplyLayerState(bool state);
        bool Active{ get;}
    }

    public interface ILayerStateListener
    {
        bool IsOnLayer(LayerId layerId);
        void Bind();
        void Unbind();
    }
}
