/*
 * Gem crafting control that also publishes how many gems were put into crafting slots.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Military.Forms.Gems
{
	public class MilitaryGemsCraftingControlContext : GemsCraftingControlContext
	{
		public readonly IntProperty InsertedGemsCount = new IntProperty();

		public override void Clear()
		{
			base.Clear();
			InsertedGemsCount.Set(0);
		}

		public override void OnGemSelected(long gemId, int gemTypeId, int gemLevel)
		{
			// Clear runs first, so a new selection never keeps slots or a count from the previous
			// one.
			Clear();
			_gemsForCrafting = GemsHelper.GetGemIdsForCrafting(gemTypeId, gemLevel);
			// With 0 or 1 candidates the gems are inserted with the flag false and the count
			// equals the candidates. With 2 or more the flag is true and the count is fixed at 2.
			if (_gemsForCrafting.Count < 2)
			{
				InsertGemsToSlots(gemTypeId, gemLevel, false);
				InsertedGemsCount.Set(_gemsForCrafting.Count);
			}
			else
			{
				InsertGemsToSlots(gemTypeId, gemLevel, true);
				InsertedGemsCount.Set(2);
			}
		}
	}
}
