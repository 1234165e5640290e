/*
 * Geometry and wrap-around helpers for a tiled map: distance labels, point and edge tests against
 * quads and rectangles, grid-aligned bounding boxes, conversion between map cells and world
 * positions, and folding coordinates or chunks back into a square map of the given width. Because
 * C# integer division and % truncate toward zero, negative inputs take separate branches that turn
 * truncation into flooring. Width and point validation read the configured TilesMapDescriptor
 * singleton. The width passed to the folding methods must be non-zero.
 */
using System;

using Assets.Core.Dependencies.Config;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Map;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Units;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Map
{
    public class MapHelper : IMapHelper
    {
        public string GetDistanceString(MapPos pos1, MapPos pos2)
        {
            return GetDistanceString(new MapPosStruct(pos1), new MapPosStruct(pos2));
        }
            
        public string GetDistanceString(MapPosStruct pos1, MapPosStruct pos2)
        {
            double distance = pos1.GetDistance(pos2);
            return GetDistanceString(distance);
        }


        /// <summary>
        /// Three bands. 12345.6 becomes 12345 / 1000 = 12.345, is rounded to 12.3 and uses the
        /// thousands key. 456.7 is floored to 456. 12.37 is cut to one decimal as 123 / 10 = 12.3,
        /// truncating rather than rounding.
        /// </summary>
        public string GetDistanceString(double distance)
        {
            if (distance >= 100)
            {
                if (distance >= 1000)
                {
                    distance = (long)distance / 1000f;
                    return Localizer.Instance.Localize("forms-globalMap-goHomeButton-1000kilometers", Math.Round(distance, 1));
                }
                distance = Math.Floor(distance);
            }
            else
            {
                distance = ((long) (distance*10))/10.0;
            }
            return Localizer.Instance.Localize("forms-globalMap-goHomeButton-kilometers", distance);
        }

        public int Width
        {
            get
            {
                return ProjectConfigurationObject<TilesMapDescriptor>.Instance.Width;
            }
        }

        public bool ValiadatePoint(int x, int y)
        {
            return ProjectConfigurationObject<TilesMapDescriptor>.Instance.ValiadatePoint(x, y);
        }

        public bool ValiadatePoint(MapPosStruct mapPos)
        {
            return ProjectConfigurationObject<TilesMapDescriptor>.Instance.ValiadatePoint(mapPos);
        }

        public Vector2 BisectrixPoint(Vector2 a, Vector2 b, Vector2 c)
        {
            // d lies on ray b→a at the same distance from b as c, so the midpoint of d and c sits
            // on the bisector of the angle at b. For example, b=(0,0), a=(2,0), c=(0,1) give
            // d=(1,0) and the result (0.5,0.5). a must differ from b or the ratio divides by zero.
            var ratio = Vector2.Distance(b, c) / Vector2.Distance(b, a);
            var d = new Vector2(b.x + (a.x - b.x) * ratio, b.y + (a.y - b.y) * ratio);
            return new Vector2((d.x + c.x) / 2, (d.y + c.y) / 2);
        }

        public Vector2 LineIntersectLine(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            var v1 = a2.x - a1.x;
            var v2 = b2.x - b1.x;
            var v3 = b1.x - a1.x;
            var v4 = a2.y - a1.y;
            var v5 = b2.y - b1.y;
            var v6 = b1.y - a1.y;
            // v7 is the parameter along a1→a2 where the two infinite lines meet, by Cramer's rule.
            // For example, a (0,0)-(2,2) and b (0,2)-(2,0) give -4 / -8 = 0.5, which is (1,1).
            // Parallel lines make the denominator zero.
            var v7 = (v3 * v5 - v2 * v6) / (v1 * v5 - v2 * v4);
            return new Vector2(a1.x + v7 * v1, a1.y + v7 * v4);
        }

        public MapPosStruct CalculateRectOffset(MapRectStruct chunk, int width)
        {
            // Floors X1 and Y1 to a multiple of width: with width 100, 250 → 200, -30 → -100 and
            // -200 → -200.
            int xOffset = chunk.X1 >= 0 ? UpConstrainOffset(chunk.X1, width) : DownConstrainOffset(chunk.X1, width);
            int yOffset = chunk.Y1 >= 0 ? UpConstrainOffset(chunk.Y1, width) : DownConstrainOffset(chunk.Y1, width);
            return new MapPosStruct(xOffset, yOffset);
        }

        public bool QuadIntersectRect(MapRectStruct rect, int tileWidth, int tileHeight, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            // Tile indices become world units shifted back by half a tile, so a tile's centre lies
            // at index × size; for example X1=2, X2=4 and tileWidth 10 give 15..35. Half sizes use
            // integer division.
            int halfTileWidth = tileWidth / 2;
            int halfTileHeight = tileHeight / 2;
            var rectMinX = rect.X1 * (double) tileWidth - halfTileWidth;
            var rectMaxX = rect.X2 * (double) tileWidth - halfTileWidth;
            var rectMinY = rect.Y1 * (double) tileHeight - halfTileHeight;
            var rectMaxY = rect.Y2 * (double) tileHeight - halfTileHeight;
            // Only the four edges p1-p2, p2-p3, p3-p4 and p4-p1 are tested, so a quad that wholly
            // encloses the rectangle returns false. TrapeziumInRect tests rectangle corners inside
            // the quad instead.
            return LineIntersectRect(rectMinX, rectMinY, rectMaxX, rectMaxY, p1.x, p1.y, p2.x, p2.y) ||
                LineIntersectRect(rectMinX, rectMinY, rectMaxX, rectMaxY, p2.x, p2.y, p3.x, p3.y) ||
                LineIntersectRect(rectMinX, rectMinY, rectMaxX, rectMaxY, p3.x, p3.y, p4.x, p4.y) ||
                LineIntersectRect(rectMinX, rectMinY, rectMaxX, rectMaxY, p4.x, p4.y, p1.x, p1.y);
        }

        public bool QuadIntersectRect(MapRectStruct rect, Tetragon tetr)
        {
            // Same edge test, but the rectangle is used in the tetragon's own units, without tile
            // scaling.
            return LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p1.x, tetr.p1.y, tetr.p2.x, tetr.p2.y) ||
                LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p2.x, tetr.p2.y, tetr.p3.x, tetr.p3.y) ||
                LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p3.x, tetr.p3.y, tetr.p4.x, tetr.p4.y) ||
                LineIntersectRect(rect.X1, rect.Y1, rect.X2, rect.Y2, tetr.p4.x, tetr.p4.y, tetr.p1.x, tetr.p1.y);

        }

        public bool PointInTrapezium(Vector2 target, Tetragon tetr)
        {
            // Splits the quad along diagonal p1–p3 into two triangles, which covers the whole quad
            // when that diagonal lies inside it, as in any convex quad.
            bool b1 = PointInTriangle(target, tetr.p1, tetr.p2, tetr.p3);
            bool b2 = PointInTriangle(target, tetr.p3, tetr.p4, tetr.p1);
            return b1 || b2;
        }

        public bool TrapeziumInRect(MapRectStruct rect, Tetragon tetr)
        {
            // True when any of the rectangle's four corners lies inside the tetragon.
            return PointInTrapezium(new Vector2(rect.X1, rect.Y1), tetr) ||
                PointInTrapezium(new Vector2(rect.X1, rect.Y2), tetr) ||
                PointInTrapezium(new Vector2(rect.X2, rect.Y2), tetr) ||
                PointInTrapezium(new Vector2(rect.X2, rect.Y1), tetr);
        }

        public bool PointInTriangle(Vector2 target, Vector2 v1, Vector2 v2, Vector2 v3)
        {
            // Each Sign value is a cross product telling which side of an edge the target is on,
            // and the target is inside when all three agree, so either winding works. A zero
            // counts with the negative side, so whether a point on an edge counts as inside
            // depends on the winding.
            var d1 = Sign(target, v1, v2);
            var d2 = Sign(target, v2, v3);
            var d3 = Sign(target, v3, v1);
            var side1 = d1 < float.Epsilon;
            var side2 = d2 < float.Epsilon;
            var side3 = d3 < float.Epsilon;

            return side1 == side2 && side2 == side3;
        }

        public Vector2 ResizeLine(Vector2 start, Vector2 end, float length)
        {
            // Extends past end: the result is end moved by length along start→end, not a segment
            // of that length. For example (0,0), (3,4) and 5 give (6,8). Equal start and end give
            // a zero direction and return end.
            return (end - start).normalized * length + end;
        }

        public MapRectStruct RoundBoundingBox(MapRectStruct bbox, int divider)
        {
            // Widens the box outward to multiples of divider. Non-positive minimums first drop a
            // full divider, so with divider 10, -5 → -10, while 0 and -10 go a cell further to -10
            // and -20. Positive maximums use RoundOn, so 23 → 30 and an exact 20 → 30, and
            // non-positive maximums truncate upward, so -5 → 0.
            int x1 = bbox.X1 <= 0 ? RoundOff(bbox.X1 - divider, divider) : RoundOff(bbox.X1, divider);
            int x2 = bbox.X2 <= 0 ? RoundOff(bbox.X2, divider) : RoundOn(bbox.X2, divider);
            int y1 = bbox.Y1 <= 0 ? RoundOff(bbox.Y1 - divider, divider) : RoundOff(bbox.Y1, divider);
            int y2 = bbox.Y2 <= 0 ? RoundOff(bbox.Y2, divider) : RoundOn(bbox.Y2, divider);
            return new MapRectStruct(x1, x2, y1, y2);
        }

        public MapRectStruct BuildBoundingBox(MapPosStruct pos, int divider)
        {
            // Returns the divider-sized cell holding pos. Subtracting divider - 1 makes the
            // truncating division floor for non-positive values. With divider 10, -5 → -10, -10 →
            // -10, 0 → 0 and 7 → 0, and the box spans x..x+10.
            int x = pos.X <= 0 ? RoundOff(pos.X - divider + 1, divider) : RoundOff(pos.X, divider);
            int y = pos.Y <= 0 ? RoundOff(pos.Y - divider + 1, divider) : RoundOff(pos.Y, divider);
            return new MapRectStruct(x, x + divider, y, y + divider);
        }

        public MapRectStruct BuildBoundingBox(MapPosStruct pos, int dividerWeight, int dividerHeight)
        {
            // Same as the square version, with separate cell width and height per axis.
            int x = pos.X <= 0 ? RoundOff(pos.X - dividerWeight + 1, dividerWeight) : RoundOff(pos.X, dividerWeight);
            int y = pos.Y <= 0 ? RoundOff(pos.Y - dividerHeight + 1, dividerHeight) : RoundOff(pos.Y, dividerHeight);
            return new MapRectStruct(x, x + dividerWeight, y, y + dividerHeight);
        }

        public MapRectStruct BuildBoundingBox(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            // Casting to int truncates toward zero, so -2.5 becomes -2 and 3.7 becomes 3.
            int x1 = (int)GetSmaller(p1.x, p2.x, p3.x, p4.x);
            int x2 = (int)GetBigger(p1.x, p2.x, p3.x, p4.x);
            int y1 = (int)GetSmaller(p1.y, p2.y, p3.y, p4.y);
            int y2 = (int)GetBigger(p1.y, p2.y, p3.y, p4.y);

            return new MapRectStruct(x1, x2, y1, y2);
        }

        public MapRectStruct RoundBoundingBox(MapRectStruct bbox, int dividerWeight, int dividerHeight)
        {
            // Per-axis form of the square RoundBoundingBox, with the same outward widening.
            int x1 = bbox.X1 <= 0 ? RoundOff(bbox.X1 - dividerWeight, dividerWeight) : RoundOff(bbox.X1, dividerWeight);
            int x2 = bbox.X2 <= 0 ? RoundOff(bbox.X2, dividerWeight) : RoundOn(bbox.X2, dividerWeight);
            int y1 = bbox.Y1 <= 0 ? RoundOff(bbox.Y1 - dividerHeight, dividerHeight) : RoundOff(bbox.Y1, dividerHeight);
            int y2 = bbox.Y2 <= 0 ? RoundOff(bbox.Y2, dividerHeight) : RoundOn(bbox.Y2, dividerHeight);
            return new MapRectStruct(x1, x2, y1, y2);
        }

        public Vector3 MapPosToRealPos(MapPosStruct position, int scale)
        {
            // Map Y becomes world Z, and the height is always 0.
            return new Vector3(position.X * scale, 0, position.Y * scale);
        }

        public MapPosStruct RealPosToMapPos(Vector2 position, int scale)
        {
            // Inverse of MapPosToRealPos using the 2D x and y, rounding to the nearest cell; for
            // example (27,14) with scale 10 gives (3,1).
            return new MapPosStruct(Mathf.RoundToInt(position.x / scale), Mathf.RoundToInt(position.y / scale));
        }

        /// <summary>
        /// Folds the chunk into the map in place and returns the multiple of width that was
        /// removed, which equals CalculateRectOffset's result. With width 100, X1=-30 and X2=20
        /// give offset -100 and 70..120, so X2 can exceed width. X1=250 and X2=300 give offset 200
        /// and 50..100.
        /// </summary>
        public MapPosStruct RestrictOnMap(ref MapRectStruct chunk, int width)
        {
            int offsetX;
            if (chunk.X1 < 0)
            {
                offsetX = DownConstrainOffset(chunk.X1, width);
                chunk.X2 = DownConstrain(chunk.X2, width);
                chunk.X1 = DownConstrain(chunk.X1, width);

                // An exact negative multiple such as -100 maps to 100 through DownConstrain and is
                // reset to 0.
                if (chunk.X1 == width)
                {
                    chunk.X1 = 0;
                }
            }
            else
            {
                offsetX = UpConstrainOffset(chunk.X1, width);
                chunk.X1 = chunk.X1 % width;
                chunk.X2 = chunk.X2 % width;

                // A maximum on a multiple of width, such as 300 → 0, becomes width so the range
                // stays non-empty.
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
                chunk.Y1 = chunk.Y1 % width;
                chunk.Y2 = chunk.Y2 % width;

                if (chunk.Y2 == 0)
                {
                    chunk.Y2 = width;
                }
            }

            return new MapPosStruct(offsetX, offsetY); 
        }

        public MapPosStruct RestrictOnMap(MapPosStruct pos, int width)
        {
            return RestrictOnMap(pos.X, pos.Y, width);
        }

        /// <summary>
        /// Wraps a point into 0..width-1 on both axes: with width 100, -30 → 70, -100 → 0 and 250 →
        /// 50.
        /// </summary>
        public MapPosStruct RestrictOnMap(int posX, int posY, int width)
        {
            int x;
            if (posX < 0)
            {
                x = DownConstrain(posX, width);
                if (x == width)
                {
                    x = 0;
                }
            }
            else
               x = UpConstrain(posX, width);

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
                y = UpConstrain(posY, width);

            return new MapPosStruct(x, y);
        }

        /// <summary>
        /// Clips the segment's x span to the rectangle, evaluates the line at the clipped ends to
        /// get its y span, and clips that too. Any overlap left means an intersection, touching
        /// included. For example, rect 0..10 and segment (-5,5)-(5,15): x clips to 0..5 and y runs
        /// 10..15, which clips to 10..10, so the result is true.
        /// </summary>
        public bool LineIntersectRect(double rectMinX, double rectMinY, double rectMaxX, double rectMaxY, double p1X, double p1Y, double p2X, double p2Y)
        {
            double minX = p1X;
            double maxX = p2X;

            if (p1X > p2X)
            {
                minX = p2X;
                maxX = p1X;
            }

            if (maxX > rectMaxX)
            {
                maxX = rectMaxX;
            }

            if (minX < rectMinX)
            {
                minX = rectMinX;
            }

            if (minX > maxX)
            {
                return false;
            }

            double minY = p1Y;
            double maxY = p2Y;

            double dx = p2X - p1X;
            // Near-vertical segments skip the slope and keep their endpoint y values, which are
            // ordered below.
            if (Math.Abs(dx) > 0.0000001)
            {
                double a = (p2Y - p1Y) / dx;
                double b = p1Y - a * p1X;
                minY = a * minX + b;
                maxY = a * maxX + b;
            }

            if (minY > maxY)
            {
                double tmp = maxY;
                maxY = minY;
                minY = tmp;
            }

            if (maxY > rectMaxY)
            {
                maxY = rectMaxY;
            }

            if (minY < rectMinY)
            {
                minY = rectMinY;
            }

            if (minY > maxY)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rounds toward zero to a multiple of width: 250 → 200 but -30 → 0, which is why negatives
        /// go through DownConstrainOffset.
        /// </summary>
        private static int UpConstrainOffset(int value, int width)
        {
            int whole = value / width;
            return whole * width;
        }
        private static int RoundOff(int i, int divider)
        {
            return (i / divider) * divider;
        }
        /// <summary>
        /// Always moves up a full step before truncating, so 20 → 30 and 23 → 30 with divider 10.
        /// </summary>
        private static int RoundOn(int i, int divider)
        {
            return RoundOff(i + divider, divider);
        }

        private static float GetSmaller(float f1, float f2, float f3, float f4)
        {
            var f5 = f1 < f2 ? f1 : f2;
            var f6 = f3 < f4 ? f3 : f4;
            return f5 < f6 ? f5 : f6;
        }

        private static float GetBigger(float f1, float f2, float f3, float f4)
        {
            var f5 = f1 > f2 ? f1 : f2;
            var f6 = f3 > f4 ? f3 : f4;
            return f5 > f6 ? f5 : f6;
        }

        /// <summary>
        /// Steps one width lower unless already on a multiple, turning truncation into flooring:
        /// -30 → -130 → -100.
        /// </summary>
        private static int DownConstrainOffset(int value, int width)
        {
            if (value % width != 0)
            {
                value -= width;
            }
            return UpConstrainOffset(value, width);
        }

        /// <summary>
        /// For negative values this gives value mod width in 1..width. An exact multiple yields
        /// width, which callers reset to 0.
        /// </summary>
        private static int DownConstrain(int value, int width)
        {
            return value % width + width;
        }

        /// <summary>
        /// Plain remainder, used only for non-negative values.
        /// </summary>
        private static int UpConstrain(int value, int width)
        {
            value %= width;
            return value;
        }

        private static float Sign(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // Twice the signed area of triangle p1,p2,p3; its sign tells which side of the line
            // through p3 and p2 the point p1 lies on.
            return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
        }
    }
}
