/*
 * Drives the military reports tab: the dropdown filter, the report list, edit mode and a wizard
 * highlight of the troops-sent-back report. Each enable restores the dropdown to the static
 * MilitaryType, subscribes its selection to MarkAsDirty and fetches the newest military messages.
 * When that succeeds, it attempts the client-side quest completions, marks the context dirty and
 * clears IsWaiting. Refresh reads the dropdown index into MilitaryType, rebuilds Reports,
 * reapplies edit mode to the new items and then looks for the reinforcement report to highlight.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public class MilitaryMailContext : RefreshableContext, IMailTabItem
	{
		public readonly BoolProperty MessagesEditMode = new BoolProperty(); 
		public readonly ContextList<MilitaryReportItemContext> Reports = new ContextList<MilitaryReportItemContext>();
		public readonly DropDownContext DropDown = new DropDownContext();
		public readonly IntProperty ScrollIndex = new IntProperty();
		public readonly IntProperty DropDownIndex = new IntProperty();
		public readonly BoolProperty IsWaiting = new BoolProperty();

		/// <summary>
		/// Static, so the chosen filter lasts across openings; its numeric value is the dropdown
		/// index.
		/// </summary>
		public static MailHelper.MilitaryReportsTypes MilitaryType = MailHelper.MilitaryReportsTypes.All;

		protected override void Initialize(UserReadGuard user)
		{
			DropDown.Set(MailHelper.MilitaryFilters, 0, true, true);
			DropDown.SetIndex(0);

			if(AppModel.Triggers.Enabled)
				AppModel.Triggers.BattleReportsVisit();
		}

		protected override void OnEnabled()
		{
			MessagesEditMode.Set(false);
			DropDown.Set(MailHelper.MilitaryFilters, (int)MilitaryType, true, true);
			// Paired with the removal in OnDisabled so that repeated enables don't stack handlers.
			DropDown.OnItemSelected += MarkAsDirty;
			IsWaiting.Set(true);

			var cmd = new GetNewestMessagesCmd(AdviserTypeId.Military);
			cmd.IfOk(cmd1 =>
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					// Each completion is attempted only when its MailHelper check returns false.
					if (!MailHelper.ContainsReinforcementReport(user))
					{
						QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 1);
					}

					if (!MailHelper.ContainsFirstBattleReport(user))
					{
						QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBattleReport, 0);
					}

				}
				MarkAsDirty();
				IsWaiting.Set(false);
			}).Execute();
		}

		protected override void OnDisabled()
		{
			DropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Messages.OnMessagesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			DropDownIndex.Set(DropDown.Index);
			// The dropdown index is cast straight to the enum, so the order of MilitaryFilters
			// must match MilitaryReportsTypes.
			MilitaryType = (MailHelper.MilitaryReportsTypes)DropDown.Index;
			SetReports(user);

			SetPropertyForWizard(user);
		}

		private void SetPropertyForWizard(UserReadGuard user)
		{
			// Uses the first TroopsSentBack message in the whole repository; if the current filter
			// hides its report, no row matches and nothing is highlighted.
			Message reinforcementMessage = user.Messages.Repository.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.TroopsSentBack);
			if (reinforcementMessage == null) return;
			foreach (MilitaryReportItemContext report in Reports)
			{
				if (report.MessageId == reinforcementMessage.Header.Id)
				{
					// ScrollIndex is set only here, so without a match it keeps its previous
					// value.
					ScrollIndex.Set(Reports.List.IndexOf(report));
					report.FirstReinforcement.Set(true);
					report.SetPointerVisibility(true);
					break;
				}
			}
		}

		protected virtual void SetReports(UserReadGuard user)
		{
			Reports.Set(user , MailHelper.GetMilitaryReports(user, MilitaryType, null));
			// The items were just rebuilt, so the current edit mode is pushed onto them again.
			UpdateDialogsItemList();
		}

		public void UpdateEditMode()
		{
			MessagesEditMode.Set(!MessagesEditMode.Value);
			UpdateDialogsItemList();
		}

		public void ReadAll()
		{
			// Each report is marked read locally first; an empty list returns before the user is
			// opened for editing.
			var indexes = new List<long>();
			foreach (var report in Reports)
			{
				indexes.Add(report.MessageId.Value);
				report.IsRead.Set(true);
			}
			if (indexes.Count == 0) return;
			using (var user = AppModel.EditUser())
			{
				user.Messages.MarkMessagesAsRead(indexes);
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 1);
			}
		}

		public void RemoveAllReports()
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-MailClient-AreYouSureAboutRemoveAll"), DialogResult.Yes | DialogResult.No, true, (result =>
			{
				// Only Yes proceeds; edit mode is switched off before each report deletes itself.
				if (result != DialogResult.Yes) return;
				MessagesEditMode.Set(false);
				foreach (var report in Reports)
				{
					report.Delete();
				}
			}), null, null, false , ButtonColor.Red);
		}

		private void UpdateDialogsItemList()
		{
			foreach (MilitaryReportItemContext report in Reports)
			{
				report.UpdateEditMode(MessagesEditMode.Value);
			}
		}
	}
}
