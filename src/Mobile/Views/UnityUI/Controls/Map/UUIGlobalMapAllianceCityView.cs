/*
 * Map view for alliance cities that reserves the whole city footprint in the map builder rather
 * than a single tile.
 */
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapAllianceCityView : UUIGlobalMapItemView<GlobalMapAllianceCityContext>
	{
		protected override void RemoveGroundTile(MapPosStruct mapPos)
		{
			// Covers a citySize-by-citySize block from the city's minimum corner. With citySize 3
			// and a corner at (10, 20), the nine positions from (10, 20) to (12, 22) are reserved.
			var citySize = StaticData.Current.AllianceCityData.CitySize;
			var minCityPos = mapPos.GetMinCityPos();
			for (var i = 0; i < citySize; i++)
			{
				for (var j = 0; j < citySize; j++)
				{
					MapBuilder.AddReserved(new MapPosStruct(minCityPos.X + i, minCityPos.Y + j));
				}
			}

		}

		protected override void AddGroundTile(MapPosStruct mapPos)
		{
			// Releases the same block that RemoveGroundTile reserved.
			var citySize = StaticData.Current.AllianceCityData.CitySize;
			var minCityPos = mapPos.GetMinCityPos();
			for (var i = 0; i < citySize; i++)
			{
				for (var j = 0; j < citySize; j++)
				{
					MapBuilder.RemoveReserved(new MapPosStruct(minCityPos.X + i, minCityPos.Y + j));
				}
			}
		}
	}
}
