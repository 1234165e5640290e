using System;
using Assets.Core.Model.Gameplay.Map;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	/// <summary>
	/// Map coordinates wrap with period width; the wrap helpers need width &gt; 0, and width 0
	/// throws DivideByZeroException.
	/// </summary>
	public static class GlobalMapHelper
	{
		/// <summary>
		/// Строит точку на биссектриссе угла, образованного отрезками a-b и b-c
		/// </summary>
		public static Vector2 BisectrixPoint(Vector2 a, Vector2 b, Vector2 c)
		{
			// midPoint lies on ray b→a at distance |bc| from b, so it and c are equidistant from b
			// and their midpoint falls on the bisector. a must differ from b.
			float ratio = Vector2.Distance(b, c)/Vector2.Distance(b, a);
			var midPoint = new Vector2(b.x + (a.x - b.x)*ratio, b.y + (a.y - b.y)*ratio);
			return new Vector2((midPoint.x + c.x)/2, (midPoint.y + c.y)/2);
		}

		/// <summary>
		/// Возвращает точку пересечения двух линий, каждая из которых задана двумя точками
		/// </summary>
		public static Vector2 LineIntersectLine(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			float dbx = b2.x - b1.x;
			float dby = b2.y - b1.y;
			float dax = a2.x - a1.x;
			float day = a2.y - a1.y;
			float dx = b1.x - a1.x;
			float dy = b1.y - a1.y;
			// det1 is zero for parallel lines. Example: a (0,0)-(2,0), b (1,-1)-(1,1) gives det 2,
			// det1 4, r 0.5, point (1,0).
			float det = dx*dby - dy*dbx;
			float det1 = dax*dby - day*dbx;
			float r = det/det1;
			return new Vector2(a1.x + r*dax, a1.y + r*day);
		}

		/// <summary>
		/// Изменение длины вектора
		/// </summary>
		public static Vector2 ResizeLine(Vector2 start, Vector2 end, float length)
		{
			// Yields a point past end: start (0,0), end (1,0), length 2 gives (3,0).
			return (end - start).normalized*length + end;
		}

		/// <summary>
		/// Проверка на попадание в трапецию хотя бы одной точки MapChunk
		/// </summary>
		public static bool TrapeziumInRect(MapRectStruct rect, Tetragon tetr)
		{
			// Only rect corners are tested, so a quad inside the rect that covers no corner gives
			// false.
			return PointInTrapezium(new Vector2(rect.X1, rect.Y1), tetr) || PointInTrapezium(new Vector2(rect.X1, rect.Y2), tetr) ||
			       PointInTrapezium(new Vector2(rect.X2, rect.Y2), tetr) || PointInTrapezium(new Vector2(rect.X2, rect.Y1), tetr);
		}

		/// <summary>
		/// Проверка попадания точки в трапецию
		/// </summary>
		public static bool PointInTrapezium(Vector2 target, Tetragon tetr)
		{
			// Split along diagonal p1–p3, so the points must run in order around the outline.
			bool band1 = PointInTriangle(target, tetr.p1, tetr.p2, tetr.p3);
			bool band2 = PointInTriangle(target, tetr.p3, tetr.p4, tetr.p1);
			return band1 || band2;
		}

		/// <summary>
		/// Проверка попадания точки в треугольник
		/// </summary>
		public static bool PointInTriangle(Vector2 target, Vector2 v1, Vector2 v2, Vector2 v3)
		{
			// Inside when all three signs agree, so either winding works; zero counts with
			// negatives, so edge points are inside for one winding only.
			bool b1 = Sign(target, v1, v2) < float.Epsilon;
			bool b2 = Sign(target, v2, v3) < float.Epsilon;
			bool b3 = Sign(target, v3, v1) < float.Epsilon;

			return ((b1 == b2) && (b2 == b3));
		}

		//вспомогательный метод для PointInTriangle
		static float Sign(Vector2 p1, Vector2 p2, Vector2 p3)
		{
			return (p1.x - p3.x)*(p2.y - p3.y) - (p2.x - p3.x)*(p1.y - p3.y);
		}

		/// <summary>
		/// Проверка на попадание хотя бы одной стороны трапеции в MapRect
		/// </summary>
		public static bool QuadIntersectRect(MapRectStruct rect, Tetragon tetr)
		{
			return LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p1.x, tetr.p1.y, tetr.p2.x, tetr.p2.y) || 
				LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p2.x, tetr.p2.y, tetr.p3.x, tetr.p3.y) ||
				LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p3.x, tetr.p3.y, tetr.p4.x, tetr.p4.y) ||
				LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p4.x, tetr.p4.y, tetr.p1.x, tetr.p1.y);
		}

		/// <summary>
		/// Проверка пересечения отрезка с MapRect
		/// </summary>
		public static bool LineIntersectRect(double rectMinX, double rectMinY, double rectMaxX, double rectMaxY, double p1X, double p1Y, double p2X, double p2Y)
		{
			// Orders the x range and clips it to the rect; a segment wholly left or right of it
			// returns false.
			double minX = p1X;
			double maxX = p2X;

			if (p1X > p2X)
			{
				minX = p2X;
				maxX = p1X;
			}

			if (maxX > rectMaxX)
				maxX = rectMaxX;

			if (minX < rectMinX)
				minX = rectMinX;

			if (minX > maxX)
				return false;

			double minY = p1Y;
			double maxY = p2Y;

			double dx = p2X - p1X;

			// Near-vertical segments keep their endpoint y values. Example: (-5,0)-(5,10) against
			// rect 0..10 clips x to 0..5, y to 5..10, true.
			if (Math.Abs(dx) > 0.0000001)
			{
				double a = (p2Y - p1Y)/dx;
				double b = p1Y - a*p1X;
				minY = a*minX + b;
				maxY = a*maxX + b;
			}

			if (minY > maxY)
			{
				double tmp = maxY;
				maxY = minY;
				minY = tmp;
			}
			if (maxY > rectMaxY) maxY = rectMaxY;

			if (minY < rectMinY) minY = rectMinY;

			// Both checks are strict, so touching an edge counts as a hit.
			if (minY > maxY) return false;

			return true;
		}

		/// <summary>
		/// Построить минимальный MapRect, который включает в себя Чанк и лежащие у него в основании точки
		/// </summary>
		public static MapRectStruct BuildBoundingBox(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
		{
			// Casts truncate toward zero: a minimum of -2.5 becomes -2, a maximum of 3.7 becomes
			// 3.
			int minX = (int) GetSmaller(p1.x, p2.x, p3.x, p4.x);
			int maxX = (int) GetBigger(p1.x, p2.x, p3.x, p4.x);
			int minY = (int) GetSmaller(p1.y, p2.y, p3.y, p4.y);
			int maxY = (int) GetBigger(p1.y, p2.y, p3.y, p4.y);
			return new MapRectStruct(minX, maxX, minY, maxY);
		}

		/// <summary>
		/// Построить MapRect вокруг точки, округляя границы до divider
		/// </summary>
		public static MapRectStruct BuildBoundingBox(MapPosStruct pos, int divider)
		{
			// Subtracting divider-1 makes truncating division floor for non-positive input.
			// Divider 10: -3 gives -10..0, 0 gives -10..0, 15 gives 10..20.
			int x = pos.X <= 0 ? RoundOff(pos.X - divider + 1, divider) : RoundOff(pos.X, divider);
			int y = pos.Y <= 0 ? RoundOff(pos.Y - divider + 1, divider) : RoundOff(pos.Y, divider);
			return new MapRectStruct(x, x + divider, y, y + divider);
		}

		/// <summary>
		/// Округляет границы MapRect до divider
		/// </summary>
		public static MapRectStruct RoundBoundingBox(MapRectStruct bbox, int divider)
		{
			// Divider 10: X1 -3 or 0 gives -10, X1 7 gives 0; X2 -3 gives 0, X2 13 gives 20, X2 20
			// gives 30.
			int x1 = bbox.X1 <= 0 ? RoundOff(bbox.X1 - divider, divider) : RoundOff(bbox.X1, divider);
			int x2 = bbox.X2 <= 0 ? RoundOff(bbox.X2, divider) : RoundOn(bbox.X2, divider);

			int y1 = bbox.Y1 <= 0 ? RoundOff(bbox.Y1 - divider, divider) : RoundOff(bbox.Y1, divider);
			int y2 = bbox.Y2 <= 0 ? RoundOff(bbox.Y2, divider) : RoundOn(bbox.Y2, divider);
			return new MapRectStruct(x1, x2, y1, y2);
		}

		//округляет в - ю сторону
		private static int RoundOff(int i, int divider)
		{
			// Truncates toward zero, so it floors only for i ≥ 0; -7 with divider 10 gives 0.
			return ((i)/divider)*divider;
		}

		//округляет в + ю сторону
		private static int RoundOn(int i, int divider)
		{
			return RoundOff(i + divider, divider);
		}

		private static float GetSmaller(float f1, float f2, float f3, float f4)
		{
			float res1 = f1 < f2 ? f1 : f2;
			float res2 = f3 < f4 ? f3 : f4;
			return res1 < res2 ? res1 : res2;
		}

		private static float GetBigger(float f1, float f2, float f3, float f4)
		{
			float res1 = f1 > f2 ? f1 : f2;
			float res2 = f3 > f4 ? f3 : f4;
			return res1 > res2 ? res1 : res2;
		}

		/// <summary>
		/// Преобразование координат точек в unity
		/// </summary>
		public static Vector3 MapPosToRealPos(MapPosStruct position, int scale)
		{
			return new Vector3(position.X*scale, 0, position.Y*scale);
		}

		/// <summary>
		/// Обратное преобразование координат точек в unity
		/// </summary>
		public static MapPosStruct RealPosToMapPos(Vector2 position, int scale)
		{
			// Rounds to the nearest cell; position.y pairs with map Y, which MapPosToRealPos puts
			// on world z.
			return new MapPosStruct(Mathf.RoundToInt(position.x/scale), Mathf.RoundToInt(position.y/scale));
		}


		/// <summary>
		/// Возвращает смещение карты для расчета необходимых чанков, разворачивая it для отрицательных координат
		/// </summary>
		public static MapPosStruct CalculateRectOffset(MapRectStruct chunk, int width)
		{
			// Floors X1 and Y1 to a multiple of width: width 100, 250 gives 200, -30 and -100 both
			// give -100.
			int x = chunk.X1 >= 0 ? UpConstrainOffset(chunk.X1, width) : DownConstrainOffset(chunk.X1, width);
			int y = chunk.Y1 >= 0 ? UpConstrainOffset(chunk.Y1, width) : DownConstrainOffset(chunk.Y1, width);
			return new MapPosStruct(x, y);
		}

		/// <summary>
		/// Возвращает смещение карты и ограничивает координаты максимумом map
		/// </summary>
		public static MapPosStruct RestrictOnMap(ref MapRectStruct chunk, int width)
		{
			int offsetX;
			if (chunk.X1 < 0)
			{
				// Width 100: X1 -30, X2 -10 become 70, 90 with offset -100; a range crossing zero
				// such as -30..20 becomes 70..120.
				offsetX = DownConstrainOffset(chunk.X1, width);
				chunk.X2 = DownConstrain(chunk.X2, width);
				chunk.X1 = DownConstrain(chunk.X1, width);
				// DownConstrain maps exact multiples to width; only the start is reset to 0.
				if (chunk.X1 == width)
				{
					chunk.X1 = 0;
				}
			}
			else
			{
				offsetX = UpConstrainOffset(chunk.X1, width);
				chunk.X1 %= width;
				chunk.X2 %= width;
				// An end on a multiple of width is kept as width: 250..300 becomes 50..100.
				if (chunk.X2 == 0)
				{
					chunk.X2 = width;
				}
			}
			int offsetY;
			if (chunk.Y1 < 0)
			{
				offsetY = DownConstrainOffset(chunk.Y1, width);
				chunk.Y2 = DownConstrain(chunk.Y2, width);
				chunk.Y1 = DownConstrain(chunk.Y1, width);
				if (chunk.Y1 == width)
				{
					chunk.Y1 = 0;
				}
			}
			else
			{
				offsetY = UpConstrainOffset(chunk.Y1, width);
				chunk.Y1 %= width;
				chunk.Y2 %= width;
				if (chunk.Y2 == 0)
				{
					chunk.Y2 = width;
				}
			}
			return new MapPosStruct(offsetX, offsetY);
		}

		/// <summary>
		/// Возвращает смещение карты и ограничивает координаты позиции максимумом карты
		/// </summary>      
		public static MapPosStruct RestrictOnMap(MapPosStruct pos, int width)
		{
			return RestrictOnMap(pos.X, pos.Y, width);
		}

		/// <summary>
		/// Возвращает смещение карты и ограничивает координаты позиции максимумом карты
		/// </summary>      
		public static MapPosStruct RestrictOnMap(int posX, int posY, int width)
		{
			int x;
			if (posX < 0)
			{
				// Width 100: -1 gives 99, -100 gives 100, which is reset to 0.
				x = DownConstrain(posX, width);
				if (x == width)
				{
					x = 0;
				}
			}
			else
			{
				x = UpConstrain(posX, width);
			}

			int y;
			if (posY < 0)
			{
				y = DownConstrain(posY, width);
				if (y == width)
				{
					y = 0;
				}
			}
			else
			{
				y = UpConstrain(posY, width);
			}
			return new MapPosStruct(x, y);
		}

		private static int UpConstrainOffset(int value, int width)
		{
			return (value/width)*width;
		}

		private static int DownConstrainOffset(int value, int width)
		{
			if (value % width != 0)
			{
				value -= width;
			}
			return UpConstrainOffset(value, width);
		}


		private static int DownConstrain(int value, int width)
		{
			return (value%width) + width;
		}

		private static int UpConstrain(int value, int width)
		{
			value %= width;
			return value;
		}		
	}
}
