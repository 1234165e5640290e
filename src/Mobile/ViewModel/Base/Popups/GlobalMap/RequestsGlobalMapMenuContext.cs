/*
 * Adds alliance help request state to a global-map menu popup for a note. Each refresh first runs
 * the base refresh, then sets whether the add-request button is shown and whether any attack
 * request exists for the note. The add action opens the alliance help request popup for this
 * request type and note, then closes this popup.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Alliances.Help.Data;
	using Core.Model.Gameplay.Misc;
	using Core.ViewModel.Common.Contextes.Core;
	using Helpers;

	public abstract class RequestsGlobalMapMenuContext<TNote> : GlobalMapMenuContext<TNote>
		where TNote : class, INote<long>, IMapObject
	{
		public readonly BoolProperty	ShowAddRequestButton			= new BoolProperty();
		public readonly BoolProperty	HasRequest						= new BoolProperty();

		protected abstract AllianceHelpRequestTypeId	RequestTypeId	{get;}

		//--------------------------------------------------------------------------
		protected override void	Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			SetRequestsInfo(user);
		}

		private void	SetRequestsInfo(UserReadGuard user)
		{
			ShowAddRequestButton.Set(CanCreateNewRequest(user));
			// The count is looked up by the signed id from GetAvailableId, while ownership and the
			// add action use the raw note id.
			HasRequest.Set(user.Alliance.Help.GetAttackRequestsCount(GetAvailableId()) > 0);
		}

		private long	GetAvailableId()
		{
			// Positive id only for AttackSector; any other type negates it, so note id 42 is
			// looked up as 42 for a sector attack and -42 otherwise.
			if (RequestTypeId == AllianceHelpRequestTypeId.AttackSector)
				return Note.Id;
			return -Note.Id;
		}

		private bool	CanCreateNewRequest(UserReadGuard user)
		{
			// The button shows only while alliance help is enabled and the user has no request of
			// their own of this type for this note.
			return user.Alliance.Help.IsEnabled && !user.Alliance.Help.IsOwnRequest(RequestTypeId, Note.Id);
		}

		public void	OnAddRequest()
		{
			AllianceHelpRequestsHelper.OpenAllianceHelpRequestPopup(RequestTypeId, Note.Id);
			ClosePopup();
		}
	}
}
