/*
 * Draws an arbitrary Mesh inside a UI Graphic, scaled uniformly to fit its rect. Awake assigns the
 * public Material as the graphic's material, takes TargetMesh and computes the scale factor once.
 * OnPopulateMesh then replaces the generated quad with the mesh's scaled vertices, its UVs, the
 * graphic's color and its triangles.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUIMeshHolder : Image
    {
        public Mesh TargetMesh;

        public Material Material;

        private Mesh _mesh;
        private float _scaleFactor;

        protected override void Awake()
        {
            base.Awake();

            if(!Material)
                Debug.LogWarning("UUIMeshHolder. Material missing.");

            if(!TargetMesh)
                Debug.LogWarning("UUIMeshHolder. Mesh missing.");

            material = Material;

            if (TargetMesh != null)
            {
                _mesh = TargetMesh;
            }

            // The scale is computed only here, so later changes to the rect size do not rescale
            // the mesh.
            CalculateScaleFactor();
        }

        private void CalculateScaleFactor()
        {
            if (!_mesh) return;
            
            var rect = GetPixelAdjustedRect();
            var maxMeshSize = new Vector2();
            var minMeshSize = new Vector2();

            // maxMeshSize holds the largest and smallest x, and minMeshSize the largest and
            // smallest y; all start at zero, so the measured span always includes the origin.
            for (var ll = 0; ll < _mesh.vertexCount; ll++)
            {
                var vector = _mesh.vertices[ll];
                if (vector.x > maxMeshSize.x)
                {
                    maxMeshSize.x = vector.x;
                }
                if (vector.x < maxMeshSize.y)
                {
                    maxMeshSize.y = vector.x;
                }
                if (vector.y > minMeshSize.x)
                {
                    minMeshSize.x = vector.y;
                }
                if (vector.y < minMeshSize.y)
                {
                    minMeshSize.y = vector.y;
                }
            }

            var meshWidth = Mathf.Abs(maxMeshSize.x) + Mathf.Abs(maxMeshSize.y);
            var meshHeight = Mathf.Abs(minMeshSize.x) + Mathf.Abs(minMeshSize.y);

            // Uniform fit: a 200 by 100 rect and a mesh spanning -1 to 1 on both axes give scales
            // of 100 and 50, so 50 is used. A mesh that is flat on one axis divides by zero there,
            // giving infinity, and Min picks the other axis.
            var scaleX = rect.width / meshWidth;
            var scaleY = rect.height / meshHeight;

            _scaleFactor = Mathf.Min(scaleY, scaleX);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            if(!_mesh)return;

            vh.Clear();

            for (var ll = 0; ll < _mesh.vertexCount; ll++)
            {
                Vector3 vector = new Vector3
                {
                    x = _mesh.vertices[ll].x * _scaleFactor,
                    y = _mesh.vertices[ll].y * _scaleFactor,
                    z = _mesh.vertices[ll].z * _scaleFactor
                };

                // Mesh coordinates are used as local positions, so the mesh origin sits on the
                // RectTransform's pivot; the mesh needs one UV per vertex.
                vh.AddVert(vector, color, _mesh.uv[ll]);
            }

            // Triangle indices are copied in groups of three and refer to the vertices added
            // above, in the same order.
            for (var ll = 0; ll < _mesh.triangles.Length; ll += 3)
            {
                vh.AddTriangle(
                    _mesh.triangles[ll],
                    _mesh.triangles[ll + 1],
                    _mesh.triangles[ll + 2]);
            }
        }
    }
}
