/*
 * Maps a desired city position to the square of map cells a city covers, with side CitySize taken
 * from static data. The minimum corner shifts each axis by (CitySize - 1) / 2, and the maximum
 * corner is min + CitySize - 1. Example: with CitySize 3, (10,10) gives min (9,9) and max (11,11),
 * 9 cells. With CitySize 4, integer division gives a shift of 1, so min is (9,9) and max is
 * (12,12).
 */
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Map;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
	public static class CityPositionExtensions
	{
		public static MapPos GetMinCityPos(this MapPos desiredPos)
		{
			int minX, minY;
			GetMinCityPos(desiredPos.X, desiredPos.Y, out minX, out minY);
			return new MapPos(minX, minY);
		}

		public static MapPosStruct GetMinCityPos(this MapPosStruct desiredPos)
		{
			int minX, minY;
			GetMinCityPos(desiredPos.X, desiredPos.Y, out minX, out minY);
			return new MapPosStruct(minX, minY);
		}

		private static void GetMinCityPos(int x, int y, out int minX, out int minY)
		{
			var cityGridSize = StaticData.Current.AllianceCityData.CitySize;
			minX = x - (cityGridSize - 1) / 2;
			minY = y - (cityGridSize - 1) / 2;
		}

		public static MapPosStruct GetMinSectorPos(this MapPosStruct desiredPos)
		{
			int minX, minY;
			GetMinSectorPos(desiredPos.X, desiredPos.Y, out minX, out minY);
			return new MapPosStruct(minX, minY);
		}

		/// <summary>
		/// The sector offset is a fixed 1, independent of CitySize.
		/// </summary>
		private static void GetMinSectorPos(int x, int y, out int minX, out int minY)
		{
			minX = x - 1;
			minY = y - 1;
		}

		public static MapPos GetMaxCityPos(this MapPos desiredPos)
		{
			var cityGridSize = StaticData.Current.AllianceCityData.CitySize;
			var minPos = GetMinCityPos(desiredPos);
			return new MapPos(minPos.X + cityGridSize - 1, minPos.Y + cityGridSize - 1);
		}

		public static MapPosStruct GetMaxCityPos(this MapPosStruct desiredPos)
		{
			var cityGridSize = StaticData.Current.AllianceCityData.CitySize;
			var minPos = GetMinCityPos(desiredPos);
			return new MapPosStruct(minPos.X + cityGridSize - 1, minPos.Y + cityGridSize - 1);
		}

		/// <summary>
		/// Deferred iterator: CitySize is read on the first MoveNext. Cells are yielded with x in
		/// the outer loop, so (minX, minY), (minX, minY+1) and so on.
		/// </summary>
		public static IEnumerable<MapPos> GetCityPositions(this MapPos desiredPos)
		{
			var citySize = StaticData.Current.AllianceCityData.CitySize;
			var minPos = GetMinCityPos(desiredPos);

			for (var x = 0; x < citySize; x++)
			{
				for (var y = 0; y < citySize; y++)
				{
					yield return new MapPos(minPos.X + x, minPos.Y + y);
				}
			}
		}
	}
}
