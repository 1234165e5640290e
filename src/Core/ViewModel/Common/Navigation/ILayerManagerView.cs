/*
 * Unity side of layer management. It needs Init, then adds GameObjects under a parent at a given
 * depth, either from a prefab or an existing object. It sets up one Camera per named layer and
 * reports the main root's size, each layer root's size and the initial layer offset.
 */
using UnityEngine;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface ILayerManagerView
    {
        void Init();

        GameObject MainRoot { get; }

        GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth);
        Camera InitLayer(GameObject layer, string layerName, int depth);
        Vector2 GetRootSize(GameObject layerRoot);
        Vector2 GetMainRootSize();
        Vector3 GetInitialLayerOffset();
    }
}
