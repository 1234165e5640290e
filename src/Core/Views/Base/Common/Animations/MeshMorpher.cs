/*
 * Blends a mesh's vertices, and optionally its UVs, between MeshFrom and MeshTo by Value from 0 to
 * 1, also in edit mode. The blend is written into CurrentMesh, a copy instantiated from MeshFrom
 * and assigned to the MeshFilter, so the source assets stay unchanged. Awake calls Init, which
 * reaches UpdateValue. UpdateValue builds any missing copy and buffer, validates with CheckSetup,
 * and reapplies the stored value through SetValue, SetMorph and SetComplexMorph. The MeshData
 * buffer is sized from MeshFrom and reused for every blend.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class MeshMorpher : MonoBehaviour
    {
        public class MeshData
        {
            public readonly Vector3[] Vertices;
            public readonly Vector2[] UVs;

            /// <summary>
            /// Unity's vertices and uv getters return copies, so these arrays can be overwritten as
            /// scratch buffers.
            /// </summary>
            public MeshData(Mesh mesh)
            {
                Vertices = mesh.vertices;
                UVs = mesh.uv;
            }
        }

        public Mesh CurrentMesh { get; private set; }

        [ObservableProperty(EditedCallbackName = "UpdateMeshes")]
        public Mesh MeshFrom;
        [ObservableProperty(EditedCallbackName = "UpdateMeshes")]
        public Mesh MeshTo;
        [SerializeField]
        [ObservablePropertyFloatRange(EditedCallbackName = "UpdateValue", Min = 0, Max = 1)]
        private float _value;

        public float Value
        {
            get { return _value; }
            set{SetValue(value);}
        }

        private MeshFilter _filter;
        private MeshData _curMeshData;

        public bool MorphUVs = true;

        public void SetComplexMorph(Mesh srcMesh, Mesh dstMesh, ref MeshData meshData, float t)
        {
            // Only the blend factor is clamped; Value itself keeps whatever was set.
            t = Mathf.Clamp01(t);

            var srcVertices = srcMesh.vertices;
            var vertices = dstMesh.vertices;
            var srcUVs = srcMesh.uv;
            var uVs = dstMesh.uv;
            // UVs are blended only when all three UV arrays cover every vertex. A mesh without UVs
            // has an empty array, which turns UV blending off.
            var morphUVs = MorphUVs && srcUVs.Length >= meshData.Vertices.Length &&
                           uVs.Length >= meshData.Vertices.Length && meshData.UVs.Length >= meshData.Vertices.Length;

            for (var i = 0; i < meshData.Vertices.Length; i++)
            {
                // At t 0.25, a vertex going from (0,0,0) to (4,0,0) lands at (1,0,0).
                meshData.Vertices[i] = Vector3.Lerp(srcVertices[i], vertices[i], t);
                if (morphUVs)
                    meshData.UVs[i] = Vector2.Lerp(srcUVs[i], uVs[i], t);
            }

            CurrentMesh.vertices = meshData.Vertices;
            if (morphUVs)
            {
                CurrentMesh.uv = meshData.UVs;
            }
            // Bounds are recomputed so that culling uses the morphed extent.
            CurrentMesh.RecalculateBounds();
        }

        public void SetMorph(float t)
        {
            SetComplexMorph(MeshFrom, MeshTo, ref _curMeshData, t);
        }

        private bool CheckSetup()
        {
            if (!_filter || !MeshFrom || !MeshTo || _curMeshData == null)
            {
                Debug.LogError("MeshMorpher mesh has not been setup correctly");
                return false;
            }
            // Blending index by index requires both meshes to have the same vertex count.
            if (MeshFrom.vertexCount != MeshTo.vertexCount)
            {
                Debug.LogError("Mesh doesn't have the same number of vertices as the first mesh");
                return false;
            }

            return true;
        }

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            _filter = GetComponent<MeshFilter>();

            if (MeshFrom)
            {
                _curMeshData = new MeshData(MeshFrom);
                UpdateValue();
            }
        }

        private void SetValue(float value)
        {
            if (!CheckSetup())
                return;

            // The value is stored only after setup passes, so setting Value before the meshes are
            // ready leaves the old value in place.
            _value = value;
            SetMorph(value);
        }

        public void UpdateMeshes()
        {
            if (!MeshFrom || !_filter)
                return;

            // Each call makes a new instance and rebuilds the buffer to match it.
            CurrentMesh = Instantiate(MeshFrom);
            _filter.sharedMesh = CurrentMesh;
            _curMeshData = new MeshData(MeshFrom);
        }

        private static Mesh SerilizeMesh(Mesh mesh)
        {
            Mesh serializeMesh = null;

            if (mesh)
            {
                serializeMesh = Instantiate(mesh);
                serializeMesh.name = mesh.name + "SerializedCopy";
            }

            return serializeMesh;
        }

        [ContextMenu("CopyMeshes")]
        void CopyMeshes()
        {
            // Points the component at renamed copies instead of the original assets; a null mesh
            // stays null.
            MeshFrom = SerilizeMesh(MeshFrom);
            MeshTo = SerilizeMesh(MeshTo);
        }

        private void UpdateValue()
        {
            if (_curMeshData == null && MeshFrom)
            {
                _curMeshData = new MeshData(MeshFrom);
            }
            if (!CurrentMesh)
            {
                UpdateMeshes();
            }

            if (!CheckSetup())
                return;

            SetValue(_value);
        }
    }
}
