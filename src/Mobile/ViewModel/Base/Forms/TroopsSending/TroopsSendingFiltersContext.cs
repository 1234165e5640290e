using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	/// <summary>
	/// One filter button per troop kind. A click on a filter selects the troops of its kind, or
	/// unselects them when the filter is already selected; the owner does the selecting through
	/// OnSelectTroops and OnUnselectTroops and reports back through each filter's SetSelection.
	/// </summary>
	public class TroopsSendingFiltersContext : SimpleContext
	{
		public readonly ContextList<TroopsSendingFilterItemContext> Filters = new ContextList<TroopsSendingFilterItemContext>();

		public Action<TroopsKindId> OnSelectTroops;
		public Action<TroopsKindId> OnUnselectTroops;

		/// <summary>
		/// Null kinds give no filters.
		/// </summary>
		public void Set(TroopsKindId[] kindIds, Dictionary<int, long> allTroops)
		{
			Filters.Set(kindIds ?? new TroopsKindId[0]);
			foreach (var filter in Filters)
			{
				filter.OnClick = OnFilterClick;
				filter.SetSelection(false);
			}

			UpdateTroopsExistence(allTroops);
		}

		/// <summary>
		/// After the troop pool changed: the selected kinds are selected again from the new pool.
		/// </summary>
		public void RefreshSelection(Dictionary<int, long> allTroops)
		{
			UpdateTroopsExistence(allTroops);
			foreach (var filter in Filters)
			{
				if (filter.IsSelected.Value && OnSelectTroops != null)
					OnSelectTroops(filter.KindId);
			}
		}

		public void UpdateTroopsExistence(Dictionary<int, long> allTroops)
		{
			foreach (var filter in Filters)
				filter.TroopsExistance.Set(TroopsKindIdFiltersHelper.CheckToopsTypeExistance(allTroops, filter.KindId));
		}

		private void OnFilterClick(TroopsSendingFilterItemContext filter)
		{
			var action = filter.IsSelected.Value ? OnUnselectTroops : OnSelectTroops;
			if (action != null)
				action(filter.KindId);
		}
	}
}
