/*
 * Scene side of layers: Init, a main root object, adding a target or prefab under a parent at a
 * depth, creating a layer camera, and returning root sizes and initial layer offsets.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public interface ILayerManagerView
    {
        void Init();

        GameObject MainRoot { get; }
        GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth);
        Camera InitLayer(GameObject layer, string layerName, int depth);
        Vector2 GetRootSize(GameObject layerRoot);
        Vector2 GetMainRootSize();
        Vector3 GetInitialLayerOffset(LayerId layer);
    }
}
