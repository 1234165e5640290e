/*
 * A slider view model for choosing a number of troops, where the upper limit can come from an
 * antigen budget. Set(user, sotId, maxAntigen) stores the troop type id and the budget, then calls
 * the base Set(user). When both values are present, GetAvailableQuantity turns the budget into a
 * troop count, and SetAvailableQuantity publishes that count as FringeValue. SpareCount holds
 * MaxQuantity minus the current Value, floored at zero.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class TroopsSliderContext : SliderControlBaseContext
	{
		private int? _sotId;
		private double? _maxAntigen;
		public readonly IntProperty SpareCount = new IntProperty();
		public readonly IntProperty FringeValue = new IntProperty();

		public bool IsEntirelySelected
		{
			get
			{
				// This is false when nothing is selected, so a zero maximum with a zero value does
				// not count as fully selected.
				return Value != 0 && Value == (int)this.MaxQuantity;
			}
		}

		public int SpareCountForSelection
		{
			get
			{
				var selectedTroopsCount = (int)this.MaxQuantity - Value;
				// A negative difference is clamped, for example MaxQuantity 10 and Value 12 give 0
				// rather than -2.
				return selectedTroopsCount <= 0 ? 0 : selectedTroopsCount;
			}
		}

		public void Set(UserReadGuard user, int? sotId, double? maxAntigen)
		{
			// The fields are assigned before Set(user) because GetAvailableQuantity reads them.
			_sotId = sotId;
			_maxAntigen = maxAntigen;
			Set(user);
		}

		public override void Set(int maxQuantity)
		{
			MaxQuantity.Set(maxQuantity);
			SpareCount.Set(SpareCountForSelection);

			MarkAsDirtyAndResubscribe();
		}

		protected override void SetSpareCountValue()
		{
			SpareCount.Set(SpareCountForSelection);
		}

		protected override int GetAvailableQuantity(UserReadGuard user)
		{
			// Without both a troop type and a budget, the limit falls back to MaxValue.
			if (!_sotId.HasValue || !_maxAntigen.HasValue)
			{
				return MaxValue;
			}

			var absTroopsAntigen = TroopsParametersHelper.GetSingleTroopAntigen(user, _sotId.Value);

			var maxAntigen = _maxAntigen.Value;
			// The antigen of the troops already selected is added back to the budget, so the
			// current selection does not shrink its own limit. Abs makes the sign irrelevant: a
			// budget of 100 and a selection worth -30 give 130.
			if (this.Value > 0)
			{
				maxAntigen = maxAntigen + UnityEngine.Mathf.Abs((float)TroopsParametersHelper.GetSingleTroopAntigen(user, _sotId.Value, this.Value));
			}

			var maxTroops = TroopsFilterHelper.GetAvailableForMutationTroopsAmount(absTroopsAntigen, maxAntigen, this.MaxValue);
			
			// A null result from the helper means no troops are available.
			return maxTroops != null ? (int)maxTroops.Value : 0;
		}

		protected override void SetAvailableQuantity(UserReadGuard user)
		{
			FringeValue.Set(GetAvailableQuantity(user));
		}
	}
}
