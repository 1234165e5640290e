/*
 * Marks the layer root in the scene and exposes, read-only, its serialized reference resolution
 * (1080 by 1920 unless changed) and its initial layer offset.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.Navigation
{
    public class LayerManagerRoot : MonoBehaviour
    {
        [SerializeField]
        private Vector2 _referenceResolution = new Vector2(1080, 1920);

        [SerializeField]
        private Vector3 _initialLayerOffset = Vector3.zero;

        public Vector2 ReferenceResolution { get { return _referenceResolution; } }
        public Vector2 InitialLayerOffset { get { return _initialLayerOffset; } }
    }
}
