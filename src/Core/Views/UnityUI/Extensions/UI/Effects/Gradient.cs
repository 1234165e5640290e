/*
 * Multiplies an Image's vertex colors by a two-color gradient running vertically or horizontally.
 * For sliced, tiled and filled images, each vertex is interpolated between Vertex2 and Vertex1 by
 * its position relative to the ends of the vertex stream. For simple images, whole colors are
 * assigned by a vertex's place within its group of four. Unless OverrideAllColor is set, only
 * vertices whose color matches the graphic's color within CompareCarefully's tolerance are tinted.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI.Effects
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class Gradient : BaseMeshEffect
    {
        public enum GradientDir
        {
            Vertical,
            Horizontal,
        }

        public GradientDir Direction;

        public Color Vertex1 = Color.white;

        public Color Vertex2 = Color.black;

        public bool OverrideAllColor;

        private Image _targetImage;

        private Image targetImage
        {
            // Looked up on first use and cached afterwards.
            get { return _targetImage ?? (_targetImage = graphic as Image); }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            var count = vh.currentVertCount;
            if (!IsActive() || count == 0)
                return;

            var verticies = new List<UIVertex>();
            vh.GetUIVertexStream(verticies);

            var vertex = new UIVertex();

            if (targetImage.type != Image.Type.Simple) {
                // The gradient's ends come from the last and first vertices of the triangle
                // stream, and t = (p - start) / (end - start). With last y = -50 and first y = 50,
                // a vertex at y = 0 gets the midpoint of Vertex2 and Vertex1. Color.Lerp clamps t
                // to 0..1.
                var start = Direction == GradientDir.Vertical
                    ? verticies[verticies.Count - 1].position.y
                    : verticies[verticies.Count - 1].position.x;

                var end = Direction == GradientDir.Vertical
                    ? verticies[0].position.y
                    : verticies[0].position.x;

                var distance = end - start;

                for (var i = 0; i < count; i++)
                {
                    vh.PopulateUIVertex(ref vertex, i);

                    // Vertices already recolored by something else are left alone. A gap of one
                    // step in 255 (about 0.0039) in any channel exceeds the 0.003 tolerance.
                    if (!OverrideAllColor && !CompareCarefully(vertex.color, graphic.color))
                        continue;

                    // The gradient multiplies the existing color rather than replacing it, so a
                    // white vertex takes the gradient color exactly.
                    vertex.color *= Color.Lerp(Vertex2, Vertex1,
                        ((Direction == GradientDir.Vertical
                            ? vertex.position.y
                            : vertex.position.x
                          ) - start) / distance);

                    vh.SetUIVertex(vertex, i);
                }
            } else {
                for (var i = 0; i < count; i++)
                {
                    vh.PopulateUIVertex(ref vertex, i);

                    if (!OverrideAllColor && !CompareCarefully(vertex.color, graphic.color))
                        continue;

                    switch (Direction)
                    {
                        case GradientDir.Vertical:
                            // Within each group of four, indices 0 and 3 get Vertex1 and indices 1
                            // and 2 get Vertex2. For example, i = 7 gives (7 - 3) % 4 == 0, so it
                            // gets Vertex1.
                            vertex.color *= ((i % 4 == 0) || ((i - 3) % 4 == 0)) ? Vertex1 : Vertex2;
                            break;
                        case GradientDir.Horizontal:
                            // Here indices 0 and 1 of each group of four get Vertex1, and indices
                            // 2 and 3 get Vertex2.
                            vertex.color *= ((i % 4 == 0) || ((i - 1) % 4 == 0)) ? Vertex1 : Vertex2;
                            break;
                    }

                    vh.SetUIVertex(vertex, i);
                }
            }
        }
        
        private bool CompareCarefully(Color col1, Color col2)
        {
            if (Mathf.Abs(col1.r - col2.r) < 0.003f &&
                Mathf.Abs(col1.g - col2.g) < 0.003f &&
                Mathf.Abs(col1.b - col2.b) < 0.003f &&
                Mathf.Abs(col1.a - col2.a) < 0.003f)
            {
                return true;
            }

            return false;
        }
    }
}
