/*
 * Builds the view state for one friend row in the virality friends lists. Set takes a Parameters
 * record and fills in the group header, the friend's user note and display name, the alliance
 * action buttons and the invitation date. The On* handlers act on the friend stored in UserNote:
 * they open the mail, troop-sending or resource-sending forms, or run the alliance invite command.
 * Set must run before any handler, because every handler reads UserNote.UserId.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Model = Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Base.Forms.SendResources;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
	/// <summary>
	/// A SimpleContext that is filled through ISettableContext2, so a list of these items can be
	/// built from Parameters records.
	/// </summary>
	public class InvitedFriendItemContext : SimpleContext, ISettableContext2<InvitedFriendItemContext.Parameters>
	{
		public readonly UserNoteContext UserNote = new UserNoteContext();
		public readonly BoolProperty IsFirstelementInScope = new BoolProperty();
		public readonly BoolProperty IsMenuOpened = new BoolProperty();
		public readonly BoolProperty IsShowMenu = new BoolProperty();
		public readonly BoolProperty ShowInvitationButton = new BoolProperty();
		public readonly BoolProperty ShowSendResourcesButton = new BoolProperty();
		public readonly IntProperty NetworkId = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty GroupItemTitle = new StringProperty();
		public readonly StringProperty WhenInvited = new StringProperty();
		public readonly StringProperty LastOnline = new StringProperty();

		public void Set(Model.Gameplay.UserReadGuard user, Parameters value)
		{
			// Only the first item of each group gets a header, so the header title is built just
			// for that item.
			IsFirstelementInScope.Set(value.IsFirst);
			// NetworkId has to be stored before SetUserNote runs, because SetUserNote switches on
			// NetworkId.Value to choose which social network's notes to search for the name.
			NetworkId.Set((int) value.NetworkId);

			if (value.IsFirst)
			{
				// Accepted invitations and level-reached invitations use different headers, and
				// the second title has the number 15 put into its format string.
				GroupItemTitle.Set(
					value.InvitationAccepted
						? Localizer.Instance.Localize("forms-viralityForm-invitedFriends")
						: string.Format(Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevelTitle"), 15));
			}

			// This must come before the alliance checks below, because they read UserNote.OldNote
			// and UserNote.UserId, which this call sets.
			SetUserNote(value.UserId, value.Note);

			if (user.Alliance.HasAlliance)
			{
                // The alliance's own required member level wins. The static-data minimum is used
                // only when the alliance sets none.
                var minUserLevelToInvite = user.Alliance.Membership.RequiredMemberLevel ?? StaticData.Current.AllianceData.MinimumMemberLevel;

				// The invite button shows only when all of these hold: the viewer is Leader or
				// Deputy, the friend's note is known and at or above the level limit, and no
				// pending invitation already targets this friend.
				ShowInvitationButton.Set(
					user.Alliance.HasAlliance && user.Alliance.UserRankId.HasValue && (user.Alliance.UserRankId == AllianceMemberRankId.Leader || user.Alliance.UserRankId == AllianceMemberRankId.Deputy) &&
					  UserNote.OldNote != null && UserNote.OldNote.Level >= minUserLevelToInvite &&
					  user.Alliance.Membership.Invitations.All(i => i.UserId != UserNote.UserId));
				// The send-resources button shows only when the friend's note names the same
				// alliance as the viewer's.
				ShowSendResourcesButton.Set(user.Alliance.HasAlliance && UserNote.OldNote != null && UserNote.OldNote.AllianceId.HasValue && user.Alliance.Id == UserNote.OldNote.AllianceId.Value);
			}
			if (value.InvitedDate.HasValue)
			{
				WhenInvited.Set(Localizer.GetLocalDateString(value.InvitedDate.Value));
			}
		}

		/// <summary>
		/// An explicit userNote takes precedence, and userId is used only to look one up when none
		/// is given. With neither, Name is cleared and UserNote is set to null.
		/// </summary>
		protected void SetUserNote(long? userId, UserNote userNote = null)
		{
			if (userNote == null && userId.HasValue)
			{
				userNote = Model.AppModel.UserNotes[userId.Value];
			}

			if (userNote != null)
			{
				switch ((SocialInvitationNetworkId) NetworkId.Value)
				{
					// Unknown is handled the same way as Facebook. The name is wrapped in
					// parentheses, for example "(Alex)", or left empty when the network has no
					// note for that social id.
					case SocialInvitationNetworkId.Unknown:
					case SocialInvitationNetworkId.Facebook:
						var fbNote = Model.AppModel.Social.Facebook.Notes.GetBySocialId(userNote.SocialId);
						Name.Set(fbNote == null ? string.Empty : string.Format("({0})", fbNote.Name));
						break;
					case SocialInvitationNetworkId.Viber:
						var viberNote = Model.AppModel.Social.Viber.Notes.GetBySocialId(userNote.SocialId);
						Name.Set(viberNote == null ? string.Empty : string.Format("({0})", viberNote.Name));
						break;
				}
			}
			else
			{
				Name.Set(string.Empty);
			}

			UserNote.Set(userNote);
		}

		public void OnSendMessage()
		{
			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = UserNote.UserId });
		}

		public void OnToggleMenu()
		{
			IsMenuOpened.Set(!IsMenuOpened);
		}

		public void OnInviteToAlliance()
		{
			var cmd = new AllianceInviteUserCmd(UserNote.UserId);
			// The button is hidden only after the command finishes, so the same friend cannot be
			// invited twice from this row.
			cmd.IfFinished(cmd1 => { ShowInvitationButton.Set(false); });
			cmd.Execute();
		}

		public void OnSendUnits()
		{
            if (UserNote == null)
                return;

            // The note is fetched again from the model to get the friend's current map position.
            var userNote = Model.AppModel.UserNotes[UserNote.UserId];

            if (userNote == null || userNote.MapPos == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-messageBox-playerIsNotOnMap"), DialogResult.Ok);
                return;
            }

		    using (var user = Model.AppModel.ReadUserOrUseCurrent())
		    {
		        // Sending troops also needs the viewer's own presence on the map. The helper
		        // decides this and returns false when it fails.
		        if (!TroopsSendingHelper.IfUserOnMap(user))
		            return;
		    }

			// Opens the troop form as a reinforcement order aimed at the friend, with the list
			// filtered to all of the viewer's own troops.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings {TargetId = UserNote.UserId, MapObjTypeId = MapObjectTypeId.UserOrLocation, OwnerId = Model.AppModel.UserId},
				Filter = new TroopsFilterHelper.Filter {CategoryFilter = TroopsFilterCategories.ThisUserAll, KindIdfilter = Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All},
				OrderId = Model.Gameplay.Troops.TroopsOrderId.Reinforcement,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public void OnSendResources()
		{
			SendResourcesContext.CheckAndOpenSendResources(UserNote.UserId);
		}

		/// <summary>
		/// Either UserId or Note identifies the friend. Social friend lists pass Note, and
		/// invitation lists pass UserId, which is then resolved through the user-notes model.
		/// </summary>
		public class Parameters
		{
			public long? UserId;
			public UserNote Note;

			public DateTime? InvitedDate;
			public bool IsFirst;
			public bool InvitationAccepted;

			public SocialInvitationNetworkId NetworkId;
		}
	}
}
