using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	/// <summary>
	/// The kind filters of a troops selection, one item a kind. The selection owns the troops:
	/// it hands in OnSelectTroops and OnUnselectTroops and sets each item's state.
	/// </summary>
	public class TroopsSendingFiltersContext : SimpleContext
	{
		public readonly ContextList<TroopsSendingFilterItemContext> Filters = new ContextList<TroopsSendingFilterItemContext>();

		public Action<TroopsKindId> OnSelectTroops;
		public Action<TroopsKindId> OnUnselectTroops;

		public void Set(TroopsKindId[] filters, Dictionary<int, long> allTroops)
		{
			Filters.Set(filters ?? new TroopsKindId[0]);
			foreach (var filter in Filters)
				filter.Owner = this;

			UpdateTroopsExistence(allTroops);
		}

		/// <summary>
		/// The pool changed: existence follows it, and the kinds shown selected are selected again
		/// from it.
		/// </summary>
		public void RefreshSelection(Dictionary<int, long> allTroops)
		{
			UpdateTroopsExistence(allTroops);
			foreach (var filter in Filters.List.Where(f => f.IsSelected.Value).ToList())
				OnSelectTroops(filter.KindId);
		}

		public void UpdateTroopsExistence(Dictionary<int, long> allTroops)
		{
			foreach (var filter in Filters)
				filter.TroopsExistance.Set(TroopsKindIdFiltersHelper.CheckToopsTypeExistance(allTroops, filter.KindId));
		}
	}
}
