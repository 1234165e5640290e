using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	/// <summary>
	/// One kind filter of a troops selection. A click on a selected kind unselects its troops, on
	/// any other selects them.
	/// </summary>
	public class TroopsSendingFilterItemContext : SimpleContext, ISettableContext<TroopsKindId>
	{
		public readonly BoolProperty TroopsExistance = new BoolProperty();
		public readonly BoolProperty IsSelected = new BoolProperty();

		internal TroopsSendingFiltersContext Owner;

		public TroopsKindId KindId { get; private set; }

		public void Set(TroopsKindId value)
		{
			KindId = value;
		}

		public void SetSelection(bool isSelected)
		{
			IsSelected.Set(isSelected);
		}

		public void OnClick()
		{
			if (IsSelected.Value)
				Owner.OnUnselectTroops(KindId);
			else
				Owner.OnSelectTroops(KindId);
		}
	}
}
