/*
 * Builds alliance help request lists for the embassy screen. The generic base tab takes a fixed
 * set of request types and builds one State per request, from the user's own requests and the
 * alliance's requests of each type. It sorts these and pushes them into a ContextList of item
 * contexts, refreshing whenever the alliance help model changes. Each item context copies a State
 * into bindable properties and shows the time left until expiry. A click on the user's own request
 * asks to cancel it; any other click runs the subclass action. The derived tab class adds type
 * matching for tab selection and a flag for whether a new request may be created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public abstract class AllianceHelpRequestBaseTabContext<T> :
		Core.ViewModel.Common.Contextes.RefreshableContext
		where T : AllianceHelpRequestItemBaseContext, new()
	{
		public readonly ContextList<T> AllianceHelpRequests =
			new ContextList<T>();

		protected readonly List<int> RequestTypes = new List<int>();

		protected AllianceHelpRequestBaseTabContext(params AllianceHelpRequestTypeId[] requestTypes)
		{
			// A tab must cover at least one type; otherwise it could never match a type and would
			// always show an empty list.
			if (EnumerableUtility.IsNullOrEmpty(requestTypes))
			{
				throw new ClientLogicException("Hasn't any AllianceHelpRequestTypeId");
			}
			for (var i = 0; i < requestTypes.Length; i++)
			{
				RequestTypes.Add((int)requestTypes[i]);
			}
		}

		protected virtual bool ReturnCompleted
		{
			// Passed to GetUserRequestsByTypeId, letting subclasses choose whether the user's
			// completed requests are listed.
			get { return true; }
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			AllianceHelpRequests
			.GetSetter(GetSortedAllianceHelpRequests(user))
			.Set<T>(user);
		}

		protected virtual IEnumerable<AllianceHelpRequestItemBaseContext.State> GetSortedAllianceHelpRequests(UserReadGuard user)
		{
			// OrderBy on a bool puts false first, so other members' requests come before the
			// user's own. Within each group, requests are ordered by ascending RankId, where -1
			// marks no alliance or an unknown member and sorts first.
			return GetAllianceHelpRequests(user)
				.OrderBy(x => x.IsOwnRequest)
				.ThenBy(x => x.RankId);
		}

		protected List<AllianceHelpRequestItemBaseContext.State> GetAllianceHelpRequests(UserReadGuard user)
		{
			var states = new List<AllianceHelpRequestItemBaseContext.State>();

			// Types are processed in constructor order; for each type, the user's own requests are
			// added before the alliance's requests.
			foreach (var requestType in RequestTypes)
			{
				var allianceHelpRequestTypeId = (AllianceHelpRequestTypeId)requestType;
				var userHelpRequests = user.Alliance.Help.GetUserRequestsByTypeId(allianceHelpRequestTypeId, ReturnCompleted);
				var allianceHelpRequests = user.Alliance.Help.GetAllianceRequestsByTypeId(allianceHelpRequestTypeId);

				if (!userHelpRequests.IsNullOrEmpty())
				{
					states.AddRange(userHelpRequests.Select(x => new AllianceHelpRequestItemBaseContext.State(user, x)));
				}
				if (!allianceHelpRequests.IsNullOrEmpty())
				{
					states.AddRange(allianceHelpRequests.Select(x => new AllianceHelpRequestItemBaseContext.State(user, x)));
				}
			}

			return states;
		}

		public int GetRequestsCount(UserReadGuard user)
		{
			// Sums only GetAllianceRequestsCount for each configured type. The user's own
			// requests, fetched separately in GetAllianceHelpRequests, are not added here.
			var result = 0;

			foreach (var requestType in RequestTypes)
			{
				result += user.Alliance.Help.GetAllianceRequestsCount((AllianceHelpRequestTypeId)requestType);
			}

			return result;
		}
	}

	public abstract class AllianceHelpRequestItemBaseContext :
		Core.ViewModel.Common.Contextes.RefreshableContext,
		Core.ViewModel.Common.Contextes.ISettableContext2<AllianceHelpRequestItemBaseContext.State>
	{
		public class State
		{
			public long Id;
			public AllianceHelpRequestTypeId TypeId;
			public string Description;
			public DateTime RequestTime;
			public DateTime? ValidUntil;
			public int ResponsesCount;
			public List<long> RespondedUserIds;

			public AllianceHelpObjBuildingInfo BuildingInfo;
			public AllianceHelpObjResourcesInfo ResourcesInfo;
			public AllianceHelpObjAttackInfo AttackInfo;

			public AllianceHelpRequestType Type;

			public readonly bool IsOwnRequest;
			public int RankId;
			public long UserId;

			public State(
				UserReadGuard user,
				AllianceHelpRequest allianceHelpRequest)
			{
				// With a null request the object keeps default values: Id 0, RankId 0,
				// IsOwnRequest false.
				if (allianceHelpRequest == null)
				{
					return;
				}
				Id = allianceHelpRequest.Id;
				TypeId = allianceHelpRequest.TypeId;
				Description = allianceHelpRequest.Description;
				RequestTime = allianceHelpRequest.RequestTime;
				ValidUntil = allianceHelpRequest.ValidUntil;
				ResponsesCount = allianceHelpRequest.ResponsesCount;
				RespondedUserIds = allianceHelpRequest.RespondedUserIds;

				BuildingInfo = allianceHelpRequest.BuildingInfo;
				ResourcesInfo = allianceHelpRequest.ResourcesInfo;
				AttackInfo = allianceHelpRequest.AttackInfo;

				Type = allianceHelpRequest.Type;
				UserId = allianceHelpRequest.UserId;

				// Own requests are detected by comparing the author with the logged-in user id.
				IsOwnRequest = allianceHelpRequest.UserId == AppModel.UserId;
				RankId = GetRankId(user, UserId);
			}

			public State(
				UserReadGuard user,
				UserAllianceHelpRequest userHelpRequest)
			{
				if (userHelpRequest == null)
				{
					return;
				}
				Id = userHelpRequest.Id;
				TypeId = userHelpRequest.TypeId;
				Description = userHelpRequest.Description;
				RequestTime = userHelpRequest.RequestTime;
				ValidUntil = userHelpRequest.ValidTill;
				ResponsesCount = userHelpRequest.ResponsesCount;
				RespondedUserIds = userHelpRequest.RespondedUserIds;

				BuildingInfo = userHelpRequest.BuildingInfo;
				ResourcesInfo = userHelpRequest.ResourcesInfo;
				AttackInfo = userHelpRequest.AttackInfo;

				Type = userHelpRequest.Type;
				// Requests from the user's own list are always marked as own and attributed to the
				// current user, whatever the request holds.
				IsOwnRequest = true;

				RankId = GetRankId(user, AppModel.UserId);
				UserId = AppModel.UserId;
			}

			/// <summary>
			/// Returns -1 when the user has no alliance, when the own rank is null, or when the
			/// author is not found in the membership; otherwise it returns the numeric member rank.
			/// </summary>
			private static int GetRankId(UserReadGuard user, long userId)
			{
				if (!user.Alliance.HasAlliance)
				{
					return -1;
				}

				if (userId == AppModel.UserId)
				{
					return (int)(user.Alliance.UserRankId ?? (AllianceMemberRankId)(-1));
				}

				var member = user.Alliance.Membership.GetMember(userId);

				return (int)(member == null ? (AllianceMemberRankId)(-1) : member.RankId);
			}
		}

		protected AllianceHelpRequestTypeId TypeId;
		protected long RequestId;
		protected long UserId;

		public readonly IntProperty RankId =
			new IntProperty();

		public readonly AvatarContext Avatar =
			new AvatarContext();

		public readonly StringProperty Name =
			new StringProperty();

		public readonly StringProperty Time =
			new StringProperty();

		public readonly StringProperty Description =
			new StringProperty();

		public readonly IntProperty SendedCount =
			new IntProperty();

		public readonly BoolProperty IsOwnRequest =
			new BoolProperty();

		private DateTime? _time;

		protected AllianceHelpRequestItemBaseContext() { }

		public virtual void Set(UserReadGuard user, State state)
		{
			if (state == null)
			{
				return;
			}
			TypeId = state.TypeId;
			RequestId = state.Id;
			UserId = state.UserId;

			RankId.Set(state.RankId);

			_time = state.ValidUntil;
			Description.Set(state.Description);
			IsOwnRequest.Set(state.IsOwnRequest);
			SendedCount.Set(state.ResponsesCount);

			// Avatar and name come from the note cache keyed by author id; if no note exists, both
			// keep their previous values.
			var note = AppModel.UserNotes[state.UserId];

			if (note != null)
			{
				Avatar.Set(note);
				Name.Set(note.SectorName);
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		/// <summary>
		/// Recomputed on each normalized update, so the countdown text moves while the stored
		/// expiry stays fixed.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			Time.Set(GetTime(_time));
		}

		private static string GetTime(DateTime? dateTime)
		{
			if (!dateTime.HasValue)
			{
				return string.Empty;
			}

			// Example: an expiry 90 seconds after server now gives a positive span, which is
			// formatted. An expiry at or before now, or none at all, gives an empty string.
			var value = dateTime.Value - AppModel.ServerTime.UtcNow;
			return value.TotalSeconds <= 0 ? string.Empty :
				FormatHelper.GetDateTimeString(
					value,
					DateFormatModes.ThreeValues, false, false, true);

		}

		#region Input

		public virtual void OnClick()
		{
			// Clicking the user's own request never runs DoAction; it only offers cancellation.
			if (IsOwnRequest)
			{
				TryCancelRequest();
				return;
			}

			DoAction();
		}

		protected abstract void DoAction();

		private void TryCancelRequest()
		{
			// The remove command is sent only after the user confirms with Yes.
			AppViewModel.Dialogs.OpenMessageBox(
			Localizer.Instance.Localize("clanHelp-requestItem-cancelAlert"),
			DialogResult.Yes | DialogResult.No,
			callback: result =>
			{
				if (result == DialogResult.Yes)
				{
					CancelRequest();
				}
			},
			buttonColor: ButtonColor.Red);
		}

		private void CancelRequest()
		{
			var cmd = new RemoveRequestAllianceHelpCmd(RequestId);
			cmd.Execute();
		}

		#endregion
	}

	public abstract class AllianceHelpRequestTabContext<T> :
		AllianceHelpRequestBaseTabContext<T>,
		Core.ViewModel.Common.Contextes.Core.IContext,
		Core.ViewModel.Common.Contextes.Tabs.ITabBaseContext<AllianceHelpRequestTypeId>
		where T : AllianceHelpRequestItemBaseContext, new()
	{
		public readonly BoolProperty CanCreateNewRequest = new BoolProperty();

		protected AllianceHelpRequestTabContext(params AllianceHelpRequestTypeId[] requestTypes)
			: base(requestTypes)
		{
		}

		public bool TrySetData(AllianceHelpRequestTypeId typeId)
		{
			// True only when the type is one this tab was built with; a tabs root can use this to
			// find the tab for a requested type.
			return RequestTypes.Contains((int)typeId);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Updated before the list so the create flag reflects the same user snapshot as the
			// rows.
			CanCreateNewRequest.Set(CanCreateRequest(user));

			base.Refresh(user);
		}

		protected override IEnumerable<AllianceHelpRequestItemBaseContext.State> GetSortedAllianceHelpRequests(UserReadGuard user)
		{
			return GetAllianceHelpRequests(user)
			.OrderBy(x => x.IsOwnRequest)
			.ThenBy(x => x.RankId);
		}

		protected bool CanCreateRequest(UserReadGuard user)
		{
			// Creation is allowed if at least one of the tab's types allows a new request.
			return RequestTypes.Any(x => user.Alliance.Help.CanCreateNewRequest((AllianceHelpRequestTypeId)x));
		}

		public abstract void OpenPopup();
	}
}
