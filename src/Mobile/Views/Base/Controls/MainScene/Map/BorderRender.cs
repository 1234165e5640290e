/*
 * Builds mesh geometry for the borders between regions of a hexagonal grid in which every cell
 * holds a long id. Init caches the hex size, one line quad per hex edge and one bridging quad per
 * edge. CalculateGeometry compares each cell with its neighbours and appends copies of those
 * quads, moved to the cell, into a Geometry, which Flush writes into the mesh. In OneLine mode a
 * single white line separates cells with different ids; otherwise each cell not holding -1
 * outlines its region in the color given for its id.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using Assets.Core.Views.Base.Common.Misc;
    using UnityEngine;

    public class BorderRender : LinesRenderer
    {
        public delegate Color IdToColorDelegate(long id);

        /// <summary>
        /// Neighbour offsets (column, row) for edge indices 0..5 on even rows; odd rows need other
        /// tables because even rows sit half a hex further right. E.g. edge 0 of cell (2,4) looks
        /// at (3,5), and of cell (2,5) at (2,6).
        /// </summary>
        private static readonly int[] CheckXeven = new[] {1, 0, -1, 0, 1, 1};

        private static readonly int[] CheckYeven = new[] {1, 1, 0, -1, -1, 0};

        private static readonly int[] CheckXodd = new[] {0, -1, -1, -1, 0, 1};

        private static readonly int[] CheckYodd = new[] {1, 1, 0, -1, -1, 0};

        /// <summary>
        /// Corners are scaled by this only when lines are cached, pulling borders inside the cell;
        /// changing it after Init has no effect.
        /// </summary>
        public float SizeScale = 0.9f;

        public bool OneLine = true;

        public float HorizontalShift;

        private float _hexWidth;

        private float _hexHeight;

        private float _hexHalfWidth;

        /// <summary>
        /// For edge k, a quad from this hex's corner k to corner (k-2) mod 6 of the neighbour in
        /// direction k, bridging the gap between two shrunken hexes of one region.
        /// </summary>
        private readonly Geometry[] _bordersUniting = new Geometry[6];

        private readonly Geometry[] _borders = new Geometry[6];

        private IdToColorDelegate _idToColorFunc;

        private static Vector2 GetVericalShift(int index, float scale)
        {
            if (index == 2)
                return new Vector2(scale, 0);
            if (index == 5)
                return new Vector2(-scale, 0);

            return Vector2.zero;
        }

        private void CacheBordersLines(Hexagon template)
        {
            var hexPoints = new Vector3[6];

            for (var i = 0; i < 6; i++)
            {
                hexPoints[i] = Hexagon.Corner(template.Center, template.Size * SizeScale, i);
            }

            var uniteHalfShift = new Vector3();

            for (var i = 0; i < 6; i++)
            {
                var dXNext = CheckXeven[i];
                var dYNext = CheckYeven[i];
                var indNext = (i - 2 + 6) % 6; // check previous

                // Offset from this cell's center to the neighbour's center in direction i, which
                // is the same for even and odd rows: dX*width within a row, dX*width - halfWidth
                // one row up or down.
                uniteHalfShift.Set(dXNext * _hexWidth + (dYNext % 2 != 0 ? 0 : _hexHalfWidth) - _hexHalfWidth, dYNext * _hexHeight, 0);

                _bordersUniting[i] = CalculateLineGeometry(hexPoints[i], hexPoints[indNext] + uniteHalfShift);
                _borders[i] = CalculateLineGeometry(hexPoints[i], hexPoints[(i + 1) % 6], GetVericalShift(i, HorizontalShift));
            }
        }

        private Geometry CalculateLineGeometry(Vector3 from, Vector3 to, Vector3 shift = new Vector3())
        {
            var result = new Geometry();

            var line = MakeLineRect(from+shift, to + shift, _halfSize);

            result.Verts.AddRange(line);
            
            float uvXSize, uvYSize;
             
            // UVs scale with the quad's length and width measured in texture pixels, so the
            // texture repeats along the line rather than stretching.
            var test = line[0] - line[1];
            uvXSize = test.magnitude/_pixelMetrSize.x; 
            uvYSize = (line[3] - line[1]).magnitude / _pixelMetrSize.y; 

            result.Uvs.Resize(4);
            result.Uvs.buffer[0].Set(uvXSize, 0);
            result.Uvs.buffer[1].Set(0, 0);
            result.Uvs.buffer[2].Set(uvXSize, uvYSize);
            result.Uvs.buffer[3].Set(0, uvYSize);

            return result;
        }

        private void AddBorderGeometry(Geometry geomToFill, Geometry border, Vector2 shift, Color color)
        {
            // Appends the quad's four vertices moved by shift, its UVs, a per-vertex color in
            // colored mode only, and the triangles (n, n+1, n+2) and (n+1, n+3, n+2).
            var n = geomToFill.Verts.size;
            geomToFill.Verts.Resize(geomToFill.Verts.size + 4);
            geomToFill.Verts.buffer[n].Set(border.Verts.buffer[0].x + shift.x, border.Verts.buffer[0].y + shift.y, 0);
            geomToFill.Verts.buffer[n + 1].Set(border.Verts.buffer[1].x + shift.x, border.Verts.buffer[1].y + shift.y, 0);
            geomToFill.Verts.buffer[n + 2].Set(border.Verts.buffer[2].x + shift.x, border.Verts.buffer[2].y + shift.y, 0);
            geomToFill.Verts.buffer[n + 3].Set(border.Verts.buffer[3].x + shift.x, border.Verts.buffer[3].y + shift.y, 0);

            geomToFill.Uvs.Resize(n + 4);
            geomToFill.Uvs.buffer[n] = border.Uvs.buffer[0];
            geomToFill.Uvs.buffer[n + 1] = border.Uvs.buffer[1];
            geomToFill.Uvs.buffer[n + 2] = border.Uvs.buffer[2];
            geomToFill.Uvs.buffer[n + 3] = border.Uvs.buffer[3];

            if (!OneLine)
            {
                geomToFill.Colors.Resize(n + 4);
                geomToFill.Colors.buffer[n] = color;
                geomToFill.Colors.buffer[n + 1] = color;
                geomToFill.Colors.buffer[n + 2] = color;
                geomToFill.Colors.buffer[n + 3] = color;
            }

            var indNew = geomToFill.Indices.size;
            geomToFill.Indices.Resize(geomToFill.Indices.size + 6);
            geomToFill.Indices.buffer[indNew] = n;
            geomToFill.Indices.buffer[indNew + 1] = n + 1;
            geomToFill.Indices.buffer[indNew + 2] = n + 2;
            geomToFill.Indices.buffer[indNew + 3] = n + 1;
            geomToFill.Indices.buffer[indNew + 4] = n + 3;
            geomToFill.Indices.buffer[indNew + 5] = n + 2;
        }

        public void Init(Hexagon template)
        {
            _hexWidth = template.Width;
            _hexHeight = template.Height;
            _hexHalfWidth = _hexWidth*0.5f;
            // The hex sizes must be set before CacheBordersLines, which uses them;
            // CalculateGeometry needs Init first, because the cached quad arrays hold nulls until
            // then.
            Init();
            CacheBordersLines(template);
        }

        /// <summary>
        /// Left empty so the base Awake does not run; setup goes through Init(Hexagon).
        /// </summary>
        protected override void Awake()
        {

        }

        public void SetColorConvertFunc(IdToColorDelegate func)
        {
            _idToColorFunc = func;
        }

        private Color IdToColor(long id)
        {
            return _idToColorFunc == null ? Color.white : _idToColorFunc(id);
        }

        /// <summary>
        /// data is laid out column by column: cell (i, j) is at i*height + j, so it needs at least
        /// width*height ids. A zero width or height returns without clearing geomToFill.
        /// </summary>
        public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
        {
            if (width == 0 || height == 0)
                return;

            geomToFill.Clear();

            var shift = Vector2.zero;

            int[] checkX = CheckXeven;
            int[] checkY = CheckYeven;
            // Three directions suffice for OneLine because edges 3..5 face opposite to 0..2, so
            // each adjacent pair is compared once; no line is drawn toward cells off the grid.
            int iterations = OneLine ? 3 : checkX.Length;

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    if (!OneLine && data[i*height + j] == -1)
                        continue;

                    var evenY = j%2 == 0;
                    checkX = evenY ? CheckXeven : CheckXodd;
                    checkY = evenY ? CheckYeven : CheckYodd;

                    Color color = OneLine ? Color.white : IdToColor(data[i*height + j]);

                    for (var k = 0; k < iterations; k++)
                    {
                        var neighbX = i + checkX[k];
                        var neighbY = j + checkY[k];
                        if (neighbX >= width || neighbX < 0 || neighbY >= height || neighbY < 0)
                            continue;

                        if (data[i*height + j] == data[neighbX*height + neighbY])
                        {
                            if (!OneLine)
                            {
                                // Same-id neighbour: a bridge is drawn only when the cell in
                                // direction (k-2) mod 6 from that neighbour is off the grid or has
                                // another id; e.g. k = 0 checks direction 4.
                                var indPrev = (k - 2 + 6) % 6;
                                var _evenY = neighbY % 2 == 0;

                                var _CheckX = _evenY ? CheckXeven : CheckXodd;
                                var _CheckY = _evenY ? CheckYeven : CheckYodd;

                                var check_neighbX = neighbX + _CheckX[indPrev];
                                var check_neighbY = neighbY + _CheckY[indPrev];

                                if (check_neighbX < width && check_neighbX >= 0 && check_neighbY < height && check_neighbY >= 0 &&
                                    data[neighbX*height + neighbY] == data[check_neighbX*height + check_neighbY])
                                {
                                    continue;
                                }
                                shift.Set(i * _hexWidth + (!evenY ? 0 : _hexHalfWidth), j * _hexHeight);
                                AddBorderGeometry(geomToFill, _bordersUniting[k], shift, color);
                            }
                        }
                        else
                        {
                            shift.Set(i*_hexWidth + (!evenY ? 0 : _hexHalfWidth), j*_hexHeight);
                            AddBorderGeometry(geomToFill, _borders[k], shift, color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UploadMeshData(false) keeps the mesh data readable on the CPU after upload.
        /// </summary>
        public void Flush(Geometry geometry)
        {
            _mesh.Clear();

            _mesh.vertices = geometry.Verts.ToArray();
            _mesh.uv = geometry.Uvs.ToArray();
            _mesh.colors = geometry.Colors.ToArray();
            _mesh.triangles = geometry.Indices.ToArray();
            _mesh.RecalculateBounds();

            _mesh.UploadMeshData(false);
        }
    }
}
