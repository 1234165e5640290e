/*
 * Draws a solid border around the graphic's rect instead of the offset copy that Shadow normally
 * adds. ModifyMesh appends eight vertices after the existing mesh and joins them into four quads
 * that form a closed ring in effectColor. Each rect corner is paired with a point pushed outward
 * by effectDistance. SetRectCorners has to refresh _corners before GetVertex runs, because
 * GetVertex takes every position from that array.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class CustomFrame : Shadow
    {
        /// <summary>
        /// Corners in the order bottom-left, top-left, top-right, bottom-right; one array per
        /// component, overwritten on every ModifyMesh call.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];
        /// <summary>
        /// All eight ring vertices share this UV, the centre of the texture.
        /// </summary>
        private static readonly Vector2 DefaultUVs = new Vector2(0.5f, 0.5f);
        private static readonly Vector3 DefaultNormal = new Vector3(0, 0, -1);
        private static readonly Vector4 DefaultTangents = new Vector4(1f, 0f, 0f, -1f);

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            SetRectCorners();
            
            // New vertices are numbered from the current count, so the triangles below refer to
            // the ring and not to the graphic's own vertices.
            var start = vh.currentVertCount;
            for (var i = 0; i < 8; i++)
                vh.AddVert(GetVertex(i));

            // triangle strip 
           
            vh.AddTriangle(start, start + 1, start + 2);
            // Each pair of triangles fills one side of the ring: even indices lie on the rect, odd
            // ones outside it. This pair covers the left side, between corners 0 and 1.
            vh.AddTriangle(start + 1, start + 3, start + 2);

            vh.AddTriangle(start + 2, start + 3, start + 4);
            vh.AddTriangle(start + 3, start + 4, start + 5);

            vh.AddTriangle(start + 4, start + 5, start + 6);
            vh.AddTriangle(start + 5, start + 6, start + 7);

            // The last pair closes the ring by joining the bottom-right corner (6, 7) back to the
            // bottom-left one (0, 1).
            vh.AddTriangle(start + 6, start + 7, start);
            vh.AddTriangle(start + 7, start + 1, start);
        }

        private void SetRectCorners()
        {
            _corners[0] = new Vector3(
                graphic.rectTransform.rect.xMin,
                graphic.rectTransform.rect.yMin);

            _corners[1] = new Vector3(
                graphic.rectTransform.rect.xMin,
                graphic.rectTransform.rect.yMax);

            _corners[2] = new Vector3(
                graphic.rectTransform.rect.xMax,
                graphic.rectTransform.rect.yMax);

            _corners[3] = new Vector3(graphic.rectTransform.rect.xMax,
                graphic.rectTransform.rect.yMin);
        }
        
        private UIVertex GetVertex(int index)
        {
            var vertex = new UIVertex
            {
                color = effectColor,
                normal = DefaultNormal,
                tangent = DefaultTangents,
                uv0 = DefaultUVs,
                uv1 = DefaultUVs,
            };

            // Even indices are the rect corners; each odd index moves the preceding corner away
            // from the rect on both axes. For example, a rect from (-50,-25) to (50,25) with
            // effectDistance (2,3) puts vertex 1 at (-52,-28) and vertex 5 at (52,28). A negative
            // component moves that edge inward instead.
            switch (index)
            {
                case 0:
                    vertex.position = _corners[0];
                    break;
                case 1:
                    vertex.position = new Vector3(_corners[0].x - effectDistance.x,
                        _corners[0].y - effectDistance.y,
                        _corners[0].z);
                    break;
                case 2:
                    vertex.position = _corners[1];
                    break;
                case 3:
                    vertex.position = new Vector3(_corners[1].x - effectDistance.x,
                        _corners[1].y + effectDistance.y,
                        _corners[1].z);
                    break;
                case 4:
                    vertex.position = _corners[2];
                    break;
                case 5:
                    vertex.position = new Vector3(_corners[2].x + effectDistance.x,
                        _corners[2].y + effectDistance.y,
                        _corners[2].z);
                    break;
                case 6:
                    vertex.position = _corners[3];
                    break;
                case 7:
                    vertex.position = new Vector3(_corners[3].x + effectDistance.x,
                        _corners[3].y - effectDistance.y,
                        _corners[3].z);
                    break;
            }

            return vertex;
        }
    }
}
