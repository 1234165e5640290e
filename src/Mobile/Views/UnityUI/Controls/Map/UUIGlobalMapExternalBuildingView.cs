/*
 * Places an external building on the global map, then shifts its holder by the building's map
 * offset from its owner, scaled by PositionShift.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapExternalBuildingView : UUIGlobalMapItemView<GlobalMapExternalBuildingContext>
	{
		public int PositionShift;

		protected override void UpdatePosition(MapPosStruct pos, int cellSize)
		{
			base.UpdatePosition(pos, cellSize);

			var baseMapPos = Context.OwnerPosition.Value;
			// Owner (5,5), item (4,5) and PositionShift 10 give a shift of (10,0), and map Y goes
			// to local Z.
			var coordToShift = baseMapPos - pos;
			var shift = coordToShift * PositionShift;

			Holder.transform.localPosition = new Vector3(shift.X, 0, shift.Y);
		}
	}
}
