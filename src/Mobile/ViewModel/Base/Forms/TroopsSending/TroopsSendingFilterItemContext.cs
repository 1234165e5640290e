/*
 * Holds one troop kind's filter state for the view and hands its clicks to the owner. Set keeps
 * the kind both as the enum and as an int for binding; the owner sets selection and troop
 * existence.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	/// <summary>
	/// One troop-kind filter button of TroopsSendingFiltersContext.
	/// </summary>
	public class TroopsSendingFilterItemContext : SimpleContext, ISettableContext<TroopsKindId>
	{
		public readonly IntProperty KindIdValue = new IntProperty();
		public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty TroopsExistance = new BoolProperty();

		public TroopsKindId KindId { get; private set; }

		public Action<TroopsSendingFilterItemContext> OnClick;

		public void Set(TroopsKindId kindId)
		{
			KindId = kindId;
			KindIdValue.Set((int)kindId);
		}

		public void SetSelection(bool isSelected)
		{
			IsSelected.Set(isSelected);
		}

		/// <summary>
		/// Does nothing without an OnClick handler; the selection is not toggled here but reported
		/// back by the owner.
		/// </summary>
		public void OnFilterClick()
		{
			if (OnClick != null)
				OnClick(this);
		}
	}
}
