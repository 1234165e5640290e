/*
 * Base for popups that create one kind of alliance help request. Set looks the request type up in
 * static data, sets the title and builds one time item per allowed duration with the first one
 * selected. When the type is missing it returns before base.Set. Picking an item routes back to
 * ReselectItems, which stores DurationIndex for the subclass command and syncs every item's flag.
 * OnCreateClick asks the subclass for alerts and either shows a red message box or sends the
 * subclass command with the UI blocked, closing the popup and calling State.OnOk on success.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model.Common.Collections;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Popups.AllianceHelp
{
	public abstract class AllianceHelpPopupBaseContext : PopupContextRefreshable<AllianceHelpPopupBaseContext.State>
	{
		#region Private types

		public class State
		{
			public AllianceHelpRequestTypeId RequestTypeId;
			public long? TargetId;
			public Action OnOk;

			public State(AllianceHelpRequestTypeId typeId) : this(typeId, null)
			{
				
			}
			public State(AllianceHelpRequestTypeId typeId, long? targetId)
			{
				RequestTypeId = typeId;
				TargetId = targetId;
			}
		}
		
		#endregion
		#region Private fields


		/// <summary>
		/// The first duration is preselected, matching DurationIndex's initial value of 0.
		/// </summary>
		private const int DefaultIndex = 0;
		/// <summary>
		/// This is a position in the request type's DurationHours list, not a number of hours.
		/// </summary>
		protected int DurationIndex;

		public readonly ContextList<AllianceHelpTimeItemContext> TimeItems = new ContextList<AllianceHelpTimeItemContext>();

		public readonly StringProperty Title = new StringProperty();

		public readonly BoolProperty CanCreateRequest = new BoolProperty();

		#endregion

		#region Protected properties

		protected abstract string TitleKey { get; }

		protected abstract AllianceHelpRequestTypeId RequestTypeId { get; }

		#endregion

		#region Protected methods

		protected abstract BaseAddRequestAllianceHelpCmd GetAddRequestCommand();

		protected abstract bool HasAnyAlerts(UserReadGuard user, out string alertText);

		protected override void Set()
		{
			var requestType = GetRequestType(RequestTypeId);
			if (requestType == null)
				return;

			Title.SetLocalizedValue(TitleKey);
			TimeItems.Set(GetTimeItems(requestType.DurationHours));
			base.Set();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}

		protected bool CanCreateNewRequest(UserReadGuard user)
		{
			// Without a state the check is made with no target.
			var tragetId = CurrentState == null ? (long?)null : CurrentState.TargetId;
			return user.Alliance.Help.CanCreateNewRequest(RequestTypeId, tragetId);
		}

		#endregion

		#region Private methods

		private static AllianceHelpRequestType GetRequestType(AllianceHelpRequestTypeId typeId)
		{
			return StaticData.Current.AllianceData.AllianceHelpRequestTypes.Find(t => t.TypeId == typeId);
		}

		private static void ShowActionAlert(string text)
		{
			AppViewModel.Dialogs.OpenMessageBox(text, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
		}

		private IEnumerable<AllianceHelpTimeItemContext.State> GetTimeItems(IList<int> durationHours)
		{
			// A type with no durations yields null rather than an empty list.
			if (durationHours.IsNullOrEmpty())
				return null;

			var states = new List<AllianceHelpTimeItemContext.State>(durationHours.Count);
			for (var i = 0; i < durationHours.Count; i++)
			{
				// Each item calls back into ReselectItems with its own index when the user clicks
				// it.
				states.Add(new AllianceHelpTimeItemContext.State
				{
					Index = i,
					Selected = i == DefaultIndex,
					Hours = durationHours[i],
					SelectAction = ReselectItems
				});
			}

			return states;
		}

		/// <summary>
		/// Choosing index 2 stores 2 and clears the flag on every other item, so exactly one row
		/// stays selected.
		/// </summary>
		private void ReselectItems(int index)
		{
			DurationIndex = index;

			foreach (var item in TimeItems)
			{
				item.Selected.Set(index == item.Index);
			}
		}

		private void TryCreateRequest()
		{
			// The guard is disposed before the alert dialog or the command result is handled.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				string alertText;
				if (HasAnyAlerts(user, out alertText))
				{
					ShowActionAlert(alertText);
				}
				else
				{
					CreateRequest();
				}
			}
		}

		private void CreateRequest()
		{
			var cmd = GetAddRequestCommand();
			// A subclass that can't build a command makes the click a no-op.
			if (cmd == null)
				return;

			cmd
				.BlockUi()
				.IfOk(_ =>
				{
					ClosePopup();
					// OnOk runs only on success, after the popup has closed.
					if (CurrentState != null && CurrentState.OnOk != null)
					{
						CurrentState.OnOk();
					}
				})
				.Execute();
		}
		#endregion
		#region Commands

		public void OnCreateClick()
		{
			if (CanCreateRequest)
			{
				TryCreateRequest();
			}
		}
		#endregion
	}
}
