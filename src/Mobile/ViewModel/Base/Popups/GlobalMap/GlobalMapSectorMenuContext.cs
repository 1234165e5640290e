/*
 * Shows another player's base on the global map and turns taps into troop orders, resource
 * transfers or mail. Refresh reads the player's note, the user's alliance and its help requests,
 * and runs again when any of them changes. Each action first closes the menu through
 * IsPreparationSucces and stops if the game is inactive or the note is gone. Attacks and spying
 * pass a novice-protection check before the troop-sending form opens.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Alliances.Help.Data;
	using Core.Model.Gameplay.Troops;
	using Core.Model.Gameplay.Users.Notes;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes.Core;
	using Controls;
	using Controls.MainScene.Map;
	using Forms.MailDialog;
	using Forms.SendResources;
	using Helpers;
	using Helpers.TroopsHelpers;

	/// <summary>
	/// Menu of another player's base on the global map. Members of the user's alliance get
	/// reinforcements and resources; other players get attacks, robberies and spies.
	/// </summary>
	public class GlobalMapSectorMenuContext : RequestsGlobalMapMenuContext<UserNote>
	{
		public readonly UserNoteContext			User					= new UserNoteContext();
		public readonly StringProperty			SectorName				= new StringProperty();
		public readonly BoolProperty			IsAllianceMember		= new BoolProperty();
		public readonly BoolProperty			IsUnderNoviceProtection	= new BoolProperty();

		/// <summary>
		/// The kind of alliance help request this menu deals with; the base class reads it.
		/// </summary>
		protected override AllianceHelpRequestTypeId	RequestTypeId
		{
			get { return AllianceHelpRequestTypeId.AttackSector; }
		}

		//--------------------------------------------------------------------------
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<long>(AppModel.UserNotes.NoteChanged, id => id == Note.Id);
			Subscriber.Enable(user.Alliance.OnChanged);
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			// The base part runs first, then this menu's own values are set.
			base.Refresh(user);

			User.Set(Note);
			SectorName.Set(TeleportHelper.GetSectorName(Note));
			// The player is a member only when the user has an alliance and the player's alliance
			// id is set and equals the user's.
			IsAllianceMember.Set(user.Alliance.HasAlliance && Note.AllianceId.HasValue && Note.AllianceId == user.Alliance.UserAllianceId);
			IsUnderNoviceProtection.Set(AppModel.UserNotes.IsUserUnderNoviceProtection(Note));
		}

		//--------------------------------------------------------------------------
		public void	OnAttack()
		{
			SendWithWarning(TroopsOrderId.Attack);
		}

		public void	OnIntelligence()
		{
			SendWithWarning(TroopsOrderId.Intelligence);
		}

		public void	OnReinforcement()
		{
			// Reinforcement goes through SendTroops and gets no novice warning.
			SendTroops(Note.Id, TroopsOrderId.Reinforcement);
		}

		/// <summary>
		/// Robberies are counted per day, so the player is warned before one is spent.
		/// </summary>
		public void	OnRobbery()
		{
			if (!IsPreparationSucces())
				return;

			TroopsSendingHelper.CheckAndOpenRobbery(Note, GetSendingState(Note.Id, TroopsOrderId.Robbery));
		}

		public void	OnSendResources()
		{
			if (!IsPreparationSucces())
				return;

			SendResourcesContext.CheckAndOpenSendResources(Note.Id);
		}

		public void	OnWriteMessage()
		{
			if (!IsPreparationSucces())
				return;

			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = Note.Id });
		}

		/// <summary>
		/// Players under novice protection, and the user while under it, are asked before an
		/// attack.
		/// </summary>
		private void	SendWithWarning(TroopsOrderId orderId)
		{
			if (!IsPreparationSucces())
				return;

			// The read guard is disposed before the warning or the form opens.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
					return;
			}

			// The note is kept in a local because the callback may run later, after the menu has
			// been set to another object.
			var note = Note;
			TroopsSendingHelper.CheckAndWarnNewbie(note, orderId,
				() => AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetSendingState(note.Id, orderId)));
		}
	}
}
