namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay.Misc;
	using Core.Model.Gameplay.Troops;
	using Core.Model.Gameplay.Units;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Forms.TroopsSending;
	using Helpers.TroopsHelpers;

	/// <summary>
	/// Menu of one object on the global map; the object's note is the popup state. Every action
	/// closes the menu first.
	/// </summary>
	public abstract class GlobalMapMenuContext<TNote> : PopupContextRefreshable<TNote>
		where TNote : class, IMapObject
	{
		protected TNote	Note
		{
			get { return CurrentState; }
		}

		protected override bool	NullableState
		{
			get { return false; }
		}

		/// <summary>
		/// A menu opened again for another object reads and follows the new note.
		/// </summary>
		protected override void	Set()
		{
			MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// Closed at once, so a form opened by the action comes up over the map.
		/// </summary>
		public override void	ClosePopup()
		{
			Close(true);
		}

		/// <summary>
		/// Closes the menu; true when the game is running and the menu still has its object.
		/// </summary>
		protected bool	IsPreparationSucces()
		{
			ClosePopup();
			return AppModel.IsActive && Note != null;
		}

		/// <summary>
		/// Opens troop sending from all of the user's troops to the target. Nothing opens while the
		/// user is not on the map.
		/// </summary>
		protected void	SendTroops(long targetId, TroopsOrderId orderId, TroopsKindId kindId = TroopsKindId.All)
		{
			if (!IsPreparationSucces())
				return;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
					return;
			}

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetSendingState(targetId, orderId, kindId));
		}

		protected static TroopsSendingContext.State	GetSendingState(long targetId, TroopsOrderId orderId, TroopsKindId kindId = TroopsKindId.All)
		{
			return new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = targetId,
					MapObjTypeId = MapObjectTypeId.UserOrLocation
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = kindId
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null,
				FromGlobalMap = true
			};
		}

		public void	OnClose()
		{
			ClosePopup();
		}
	}
}
