using Assets.Core.Model.Gameplay.Map;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The cell geometry the map's jobs rest on (the view rect, city and sector footprints, range
    /// to a target): edge cells belong to a rect, and distance is the straight line in cells.
    /// </summary>
    public class MapGeometryTests
    {
        [Fact]
        public void MapRects_HoldTheirEdgeCells_AndDistanceIsStraightLine()
        {
            // A 5-cell square around (10, 10); MapRectStruct takes (x1, x2, y1, y2).
            var view = new MapRectStruct(new MapPosStruct(10, 10), 5);

            Assert.Equal(new MapRectStruct(8, 12, 8, 12), view);
            Assert.True(view.Contains(new MapPos(12, 8)));                    // corner cell
            Assert.False(view.Contains(new MapPos(13, 10)));                  // one past the edge
            Assert.True(view.Contains(new MapRectStruct(8, 10, 11, 12)));
            Assert.False(view.Contains(new MapRectStruct(8, 13, 11, 12)));
            Assert.True(view.Intersects(new MapRectStruct(12, 14, 6, 8)));    // shares one corner cell
            Assert.False(view.Intersects(new MapRectStruct(13, 15, 8, 12)));  // the next column over

            // The server's form takes (x1, y1, x2, y2); turned round it holds no cell.
            var server = new MapRect(8, 8, 12, 12);
            Assert.True(server.IsInside(view));
            Assert.True(server.IsInside(new MapPos(8, 12)));
            Assert.False(server.IsInside((MapPos) null));
            Assert.False(new MapRect(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue).IsInside(0, 0));

            Assert.Equal(5, new MapPos(1, 2).GetDistance(new MapPos(4, 6)));
            Assert.Equal(0, new MapPos(3, 3).GetDistance(new MapPos(3, 3)));
        }

        [Fact]
        public void MapRects_OverlapWhenOneEnclosesTheOther_OrTheyCross()
        {
            // A 3-cell sector inside a city's wider footprint, and a cross of two bars.
            var sector = new MapRectStruct(new MapPosStruct(10, 10), 3);
            var city = new MapRectStruct(6, 14, 6, 14);

            Assert.True(sector.Intersects(city));
            Assert.True(city.Intersects(sector));
            Assert.True(new MapRectStruct(8, 12, 10, 10).Intersects(new MapRectStruct(10, 10, 8, 12)));
        }
    }
}
