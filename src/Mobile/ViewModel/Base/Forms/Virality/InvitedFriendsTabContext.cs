/*
 * Supplies the contents of the friends tab inside the virality form. The tab has three sub-tabs,
 * chosen by TabIndex: Facebook friends, Viber friends, and friends the user invited. Changing
 * TabIndex, a social login, or a change to the user notes marks the context dirty, and Refresh
 * then rebuilds the lists. The Facebook and Viber sub-tabs turn social ids into
 * InvitedFriendItemContext parameters. The invited sub-tab lists accepted invitations and
 * level-reached invitations, newest first, with the first entry of each group flagged so that its
 * row shows a group header. If a social sub-tab cannot be used, TabIndex is set back to
 * InvitedFriends.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Model = Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Settings;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
	public class InvitedFriendsTabContext : RefreshableContext
	{
		public enum Tab
		{
			FbFriends,
			ViberFriends,
			InvitedFriends
		}

		/// <summary>
		/// InvitedFriends is the fallback tab, used at start-up and whenever a social network check
		/// fails.
		/// </summary>
		private const int DefaultTab = (int)Tab.InvitedFriends;

		public readonly BoolProperty ShowDefaultActions = new BoolProperty();
		public readonly BoolProperty ShowWaitinView = new BoolProperty();
		public readonly BoolProperty CanSwitchCluster = new BoolProperty();
		public readonly BoolProperty ViberAvailable = new BoolProperty(AppViewModel.Viber.IsAvailable);
		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
		public readonly IntProperty TabIndex = new IntProperty(DefaultTab);
		public readonly ContextList<InvitedFriendItemContext> Friends = new ContextList<InvitedFriendItemContext>();
		public readonly ContextList<InvitedFriendItemContext> FriendsAcceptedInvitations = new ContextList<InvitedFriendItemContext>();
		public readonly ContextList<InvitedFriendItemContext> FriendsLevelReached = new ContextList<InvitedFriendItemContext>();

		protected override void Initialize(Model.Gameplay.UserReadGuard user)
		{
			// Switching tabs marks the context dirty, so the next Refresh rebuilds the list for
			// the new tab.
			TabIndex.OnChange += MarkAsDirty;
		}

		protected override void Subscribe(Model.Gameplay.UserReadGuard user)
		{
			Subscriber.Enable(Model.AppModel.Social.Facebook.OnLogInOut);
			Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
			Subscriber.Enable(Model.AppModel.UserNotes.NotesChanged);
		}

		protected override void Refresh(Model.Gameplay.UserReadGuard user)
		{
			ViberAvailable.Set(AppViewModel.Viber.IsAvailable);

			var canSwitchCluster = Model.AppModel.Auth.GetClusters();
			// The server info block is filled only when more than one cluster exists, because
			// otherwise there is nothing to switch to.
			CanSwitchCluster.Set(canSwitchCluster != null && canSwitchCluster.Count > 1);

			if (CanSwitchCluster)
			{
				ServerInfo.Set();

				ServerInfo.SetInvitesList();
			}

			ShowDefaultActions.Set(!AppViewModel.Facebook.IsConnected);
			// The waiting view covers the gap where Facebook is connected but the friend list has
			// not loaded yet.
			ShowWaitinView.Set(AppViewModel.Facebook.IsConnected && Model.AppModel.Social.Facebook.Friends == null);
			switch ((Tab)TabIndex.Value)
			{
				case Tab.FbFriends:
					// If permissions are missing, the callback sets the tab back to the default.
					// Refresh stops here and leaves Friends as it was.
					if (!AppViewModel.Facebook.CheckFacebookPermissions(() => TabIndex.Set(DefaultTab)))
						return;

					Friends.Set(user,
						AppViewModel.Facebook.IsConnected && Model.AppModel.Social.Facebook.Friends != null ? 
						GetFriends(Model.AppModel.Social.Facebook.Friends.Select(note => note.SocialId), SocialInvitationNetworkId.Facebook) 
						: Enumerable.Empty<InvitedFriendItemContext.Parameters>());
					break;
				case Tab.ViberFriends:
					Friends.Set(user, CheckViber() ? GetFriends(Model.AppModel.Social.Viber.Notes.Get().Select(note => note.SocialId), SocialInvitationNetworkId.Viber) : Enumerable.Empty<InvitedFriendItemContext.Parameters>());
					break;
				case Tab.InvitedFriends:
					// Friends gets the two groups joined together, while the other two lists hold
					// each group separately. Each group is built twice, so each is sorted again.
					Friends.Set(user, GetInvitedFriends(user));
					FriendsAcceptedInvitations.Set(user, GetInvitedFriendsWithAcceptedInvitations(user));
					FriendsLevelReached.Set(user, GetInvitedFriendsWithLevelReached(user));
					break;
			}
		}

		private bool CheckViber()
		{
			var available = AppViewModel.Viber.IsAvailable && AppViewModel.Viber.IsConnected;
			if (!available)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-viberFriends-viberNotConnected"),
					DialogResult.Ok);

				TabIndex.Set(DefaultTab);
			}

			return available;
		}

		/// <summary>
		/// Sorts newer invitations before older ones: when a's date is later than b's, the result
		/// is -1. If either date is missing, or the dates are equal, the result is 1.
		/// </summary>
		private static int SortMethod(SocialInvitation a, SocialInvitation b)
		{
			if (a.Date.HasValue && b.Date.HasValue)
			{
				if (a.Date.Value > b.Date.Value)
					return -1;

				if (a.Date.Value < b.Date.Value)
					return 1;
			}

			return 1;
		}
		/// <summary>
		/// Runs lazily. Empty social ids, and ids that match no user note, are skipped, so friends
		/// who are not in the game produce no row.
		/// </summary>
		private static IEnumerable<InvitedFriendItemContext.Parameters> GetFriends(IEnumerable<string> ids, SocialInvitationNetworkId networkId)
		{
			foreach (var socialId in ids)
			{
				if (string.IsNullOrEmpty(socialId))
					continue;

				var userNote = Model.AppModel.UserNotes.GetBySocialId(socialId);

				if(userNote == null)
					continue;

				yield return
					new InvitedFriendItemContext.Parameters
					{
						Note = userNote,
						NetworkId = networkId
					};
			}
		}

		private static IEnumerable<InvitedFriendItemContext.Parameters> GetInvitedFriends(Model.Gameplay.UserReadGuard user)
		{
			var acceptedInvitations = GetInvitedFriendsWithAcceptedInvitations(user);
			var reachedLevelInvitations = GetInvitedFriendsWithLevelReached(user);

			return acceptedInvitations.Concat(reachedLevelInvitations);
		}

		private static IEnumerable<InvitedFriendItemContext.Parameters> GetInvitedFriendsWithAcceptedInvitations(Model.Gameplay.UserReadGuard user)
		{
			// The invitations are copied into a list before sorting, so the model's collection is
			// left unchanged. The header flag goes to index 0, which after sorting is the newest
			// invitation.
			var invitations = user.Invitation.AcceptedInvitations.ToList();
			invitations.Sort(SortMethod);

			for (int i = 0; i < invitations.Count; i++)
				yield return GetNewItemContext(invitations[i], true, i == 0);
		}

		private static IEnumerable<InvitedFriendItemContext.Parameters> GetInvitedFriendsWithLevelReached(Model.Gameplay.UserReadGuard user)
		{
			var invitations = user.Invitation.ReachedLevelInvitations.ToList();
			invitations.Sort(SortMethod);

			for (int i = 0; i < invitations.Count; i++)
				yield return GetNewItemContext(invitations[i], false, i == 0);
		}
		/// <summary>
		/// Invitation entries carry only a UserId, and the item context resolves the UserId to a
		/// note later.
		/// </summary>
		private static InvitedFriendItemContext.Parameters GetNewItemContext(SocialInvitation invitation, bool invitationAccepted, bool isFirst)
		{
			return new InvitedFriendItemContext.Parameters
			{
				UserId = invitation.UserId,
				InvitedDate = invitation.Date,
				IsFirst = isFirst,
				InvitationAccepted = invitationAccepted,
				NetworkId = invitation.SocialInvitationNetworkId
			};
		}
	}
}
