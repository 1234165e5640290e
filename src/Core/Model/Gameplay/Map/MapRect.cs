using Json;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// A rectangle of map cells as the server sends it, edges included. Unlike MapRectStruct it
    /// is built as (x1, y1, x2, y2). A rect whose X1 lies above X2 (as one built from
    /// int.MaxValue, int.MaxValue, int.MinValue, int.MinValue) contains no cell.
    /// </summary>
    public class MapRect
    {
        [Json("x1")]
        public int X1;

        [Json("y1")]
        public int Y1;

        [Json("x2")]
        public int X2;

        [Json("y2")]
        public int Y2;

        public MapRect()
        {
        }

        public MapRect(int x1, int y1, int x2, int y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public bool IsInside(int x, int y)
        {
            return X1 <= x && x <= X2 && Y1 <= y && y <= Y2;
        }

        /// <summary>
        /// A null position is never inside.
        /// </summary>
        public bool IsInside(MapPos pos)
        {
            return pos != null && IsInside(pos.X, pos.Y);
        }

        /// <summary>
        /// True when the whole rect lies inside, edges included.
        /// </summary>
        public bool IsInside(MapRectStruct rect)
        {
            return IsInside(rect.X1, rect.Y1) && IsInside(rect.X2, rect.Y2);
        }

        public override string ToString()
        {
            return string.Format("[{{X1: {0}, Y1: {1}}}, {{X2: {2}, Y2: {3}}}]", X1, Y1, X2, Y2);
        }
    }
}
