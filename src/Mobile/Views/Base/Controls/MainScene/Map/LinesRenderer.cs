using UnityEngine;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
		/// <summary>
		/// Представляет собой отрисовщик толстой линии
		/// </summary>
		[RequireComponent(typeof(MeshRenderer))]
        [RequireComponent(typeof(MeshFilter))]
		public class LinesRenderer : MonoBehaviour
		{
                /// <summary>
                /// Stored lines are indexed in parallel with _colorList, so _colorList[k] is the
                /// colour of _linesList[k]; Rebuild relies on this to regenerate geometry.
                /// </summary>
                public float PixelPerMetr = 1;
                public float LineWidth = 1;

				/// <summary>
				/// Расчетный якорь к тексуре
				/// </summary>
				protected Vector2 _pixelMetrSize;

				/// <summary>
				/// Полтолщины линии (для расчета герометрии в полигонах)
				/// </summary>
				protected float _halfSize;

				/// <summary>
				/// Ссылка на фильтр отображения
				/// </summary>
                private MeshFilter _meshFilter;
				/// <summary>
				/// Ссылка на отображаемую сетку
				/// </summary>
				protected Mesh _mesh;

				/// <summary>
				/// Ссылка на рендерер линии
				/// </summary>
				private MeshRenderer _meshRender;

                private readonly List<BetterList<Vector3>> _linesList = new List<BetterList<Vector3>>();
				/// <summary>
				/// Список цветов линий
				/// </summary>
                private readonly List<Color> _colorList = new List<Color>();

				/// <summary>
				/// Буфер вершин
				/// </summary>
				protected readonly BetterList<Vector3> _verts = new BetterList<Vector3>();
				/// <summary>
				/// Буфер текстурных координат
				/// </summary>
				protected readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
				/// <summary>
				/// Буфер цветов
				/// </summary>
				protected readonly BetterList<Color> _cols = new BetterList<Color>();
				/// <summary>
				/// Буфер индексов треугольников
				/// </summary>
                protected readonly BetterList<int> _indices = new BetterList<int>();

                /// <summary>
                /// MakeLineRect returns this shared array, and every call overwrites it, so copy
                /// the points before the next call.
                /// </summary>
                private static readonly Vector3[] Rect = new Vector3[4];

				protected virtual void Awake()
				{
						Init();
				}

				/// <summary>
				/// Инициализирует сетку
				/// </summary>
				protected void Init()
				{
						_meshFilter = GetComponent<MeshFilter>();
						_meshRender = GetComponent<MeshRenderer>();

						_mesh = new Mesh();
						// The mesh is marked dynamic because Flush refills it on every call.
						_mesh.MarkDynamic();

						_meshFilter.mesh = _mesh;

						InitLineProperties();
				}

				/// <summary>
				/// Инициализирует параметры, отвечающие за возможность регулирования толщины линии для любого разрешения или пиксельного пересчета
				/// </summary>
				private void InitLineProperties()
				{
						// UV scale is the texture size divided by PixelPerMetr. For example, a
						// 64x64 texture with PixelPerMetr 32 gives (2, 2), so 2 world units span
						// the texture once. With no texture, one world unit spans it once.
						if(_meshRender.material.mainTexture)
						{
								_pixelMetrSize = new Vector2(_meshRender.material.mainTexture.width/PixelPerMetr, _meshRender.material.mainTexture.height/PixelPerMetr);
						}
						else
						{
								_pixelMetrSize = Vector2.one;
						}

						// The segment is offset by half the width to each side, so LineWidth 2
						// gives offsets of ±1 and a quad 2 units wide.
						_halfSize = LineWidth*0.5f;
				}

				/// <summary>
				/// Сбросить все буферы
				/// </summary>
				public void Clear()
				{
						// The current mesh stays on screen until the next Flush.
						_linesList.Clear();
						_colorList.Clear();

						ClearBuffers();
				}

				/// <summary>
				/// Сбросить всю сетку и все буферы
				/// </summary>
				public void ClearAll()
				{
						_mesh.Clear();

						Clear();
				}

				private void ClearBuffers()
				{
						_verts.Clear();
						_uvs.Clear();
						_cols.Clear();
						_indices.Clear();
				}

				/// <summary>
				/// Добавляет линию и ее геометрию в буферы
				/// </summary>
				/// <param name="linePoints">Точки линии</param>
				/// <param name="color">Цвет линии</param>
				public void AddLine(BetterList<Vector3> linePoints, Color color)
                {
                        _linesList.Add(linePoints);
                        _colorList.Add(color);

						AddLineGeometry(linePoints, color);
                }

				private void AddLineGeometry(BetterList<Vector3> linePoints, Color color)
				{
						// Each segment adds 4 vertices and 6 indices. A line with fewer than two
						// points adds nothing.
						_verts.Reserve(_verts.size + (linePoints.size - 1)*4);
						_uvs.Reserve(_verts.size + (linePoints.size - 1)*4);
						_cols.Reserve(_verts.size + (linePoints.size - 1)*4);
						_indices.Reserve(_verts.size + (linePoints.size - 1)*6);

						for(var k = 0; k < linePoints.size - 1; k++)
						{
								// Each segment is a separate quad, with no joins between
								// neighbours.
								AddLine(MakeLineRect(linePoints.buffer[k], linePoints.buffer[k + 1], _halfSize));

								for(var a = 0; a < 4; a++)
								{
										// Colours are added after the quad so _cols stays
										// index-aligned with _verts.
										_cols.Add(color);
								}
						}
				}

				/// <summary>
				/// Подготавливает данные сетки
				/// </summary>
				public virtual void Flush()
				{
						// The mesh is cleared first so old triangles never point past the new
						// vertex count.
						_mesh.Clear();

						_mesh.vertices = _verts.ToArray();
						_mesh.uv = _uvs.ToArray();
						_mesh.colors = _cols.ToArray();
						_mesh.triangles = _indices.ToArray();

						_mesh.RecalculateBounds();
				}

				/// <summary>
				/// Перестроить все заново
				/// </summary>
				[ContextMenu("Rebuild")]
				public void Rebuild()
				{
						// LineWidth and the texture are read again so inspector changes apply to
						// the stored lines.
						InitLineProperties();
						ClearBuffers();

						for(var k = 0; k < _linesList.Count; k++)
						{
								var linePoints = _linesList[k];

								AddLineGeometry(linePoints, _colorList[k]);
						}

						Flush();
				}

				/// <summary>
				/// These static scratch vectors are shared by all instances, so MakeLineRect must
				/// not run concurrently.
				/// </summary>
				private static Vector3 _n;
				private static Vector3 _l;

				/// <summary>
				/// Создает четыре точки прямоугольника для линии между двумя точками с учетом заддной толщины (ширины)
				/// </summary>
				public static Vector3[] MakeLineRect(Vector3 s, Vector3 e, float w)
				{
					// The side direction is perpendicular to the segment and lies in the plane
					// through the origin, s and e. If s and e are parallel as vectors, the first
					// cross product is zero.
					MathHelper.CrossFast(s, e, ref _n);
					MathHelper.CrossFast(_n, e - s, ref _l);
					MathHelper.NormalizeFast(ref _l);

					var v1 = _l*-w;
					var v2 = _l*w;

					Rect[0].Set(s.x + v2.x, s.y + v2.y, s.z + v2.z);
					Rect[1].Set(s.x + v1.x, s.y + v1.y, s.z + v1.z);
					Rect[2].Set(e.x + v2.x, e.y + v2.y, e.z + v2.z);
					Rect[3].Set(e.x + v1.x, e.y + v1.y, e.z + v1.z);

					return Rect;
				}

				/// <summary>
				/// Добавляет в сетку полигона треугольники
				/// </summary>
				/// <param name="quad"></param>
				protected void AddLine(Vector3[] quad)
				{
						var idx = _verts.size;

						_verts.AddRange(quad);

                        float dx;
                        float dy;
                        
                        // u spans the quad's width and v its length. For example, a 10-unit
                        // segment with scale (2, 2) gets v from 0 to 5.
                        var diag = quad[0] - quad[1];
						dx = diag.magnitude/_pixelMetrSize.x;
						dy = (quad[3] - quad[1]).magnitude/_pixelMetrSize.y;

						_uvs.Resize(idx + 4);

						_uvs.buffer[idx].Set(dx, 0);
						_uvs.buffer[idx + 1].Set(0, 0);
						_uvs.buffer[idx + 2].Set(dx, dy);
						_uvs.buffer[idx + 3].Set(0, dy);

						var sz = _indices.size;

						_indices.Resize(_indices.size + 6);

						// Triangles (0,1,2) and (1,3,2) share the edge 1–2 and have the same
						// winding.
						_indices.buffer[sz] = idx;
						_indices.buffer[sz + 1] = idx + 1;
						_indices.buffer[sz + 2] = idx + 2;

						_indices.buffer[sz + 3] = idx + 1;
						_indices.buffer[sz + 4] = idx + 3;
						_indices.buffer[sz + 5] = idx + 2;
				}
		}
}
