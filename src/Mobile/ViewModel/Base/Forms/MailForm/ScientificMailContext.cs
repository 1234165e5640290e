/*
 * Runs the scientific reports tab with the same flow as the military one. Enabling restores the
 * dropdown to the static ScientificType, subscribes selection changes to MarkAsDirty and fetches
 * the newest scientific messages, clearing IsWaiting once the command succeeds. Refresh resets
 * ScrollIndex to 0, stores the filter, rebuilds Reports and scrolls to the first report flagged as
 * a wizard target. Edit mode here lives in each report item, and UpdateEditMode toggles the items
 * one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public class ScientificMailContext : RefreshableContext, IMailTabItem
	{
		public readonly ContextList<ScientificReportItemContext> Reports = new ContextList<ScientificReportItemContext>();
		public readonly DropDownContext DropDown = new DropDownContext();
		public readonly IntProperty DropDownIndex = new IntProperty();
		public readonly BoolProperty IsWaiting = new BoolProperty();
		public readonly IntProperty ScrollIndex = new IntProperty();
		public static MailHelper.ScientificReportsTypes ScientificType = MailHelper.ScientificReportsTypes.All;

		protected override void Initialize(UserReadGuard user)
		{
			DropDown.Set(MailHelper.ScientificFilters, 0, true, true);
		}

		protected override void OnEnabled()
		{
			DropDown.Set(MailHelper.ScientificFilters, (int)ScientificType, true, true);
			DropDown.OnItemSelected += MarkAsDirty;
			IsWaiting.Set(true);

			var cmd = new GetNewestMessagesCmd(AdviserTypeId.Scientific);
			cmd.IfOk(cmd1 =>
			{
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
			// Reset on every refresh so the list starts at the top unless a wizard target is
			// found.
			ScrollIndex.Set(0);
			DropDownIndex.Set(DropDown.Index);
			ScientificType = (MailHelper.ScientificReportsTypes)DropDown.Index;
			SetReports(user);

			SetPropertyForWizard();
		}

		private void SetPropertyForWizard()
		{
			if (Reports.Count == 0)
			{
				return;
			}

			// Only the first flagged report counts; if none is flagged, ScrollIndex stays 0.
			ScientificReportItemContext wizardReport = Reports.List.FirstOrDefault(r => (bool) r.WizardTarget);
			if (wizardReport != null)
				ScrollIndex.Set(Reports.List.IndexOf(wizardReport));
		}

		protected virtual void SetReports(UserReadGuard user)
		{
			Reports.Set(MailHelper.GetScientificMessagesList(user, ScientificType, null));
		}

		/// <summary>
		/// Deletes every listed report without asking for confirmation, unlike the military tab.
		/// </summary>
		public virtual void RemoveAllReports()
		{
			foreach (var report in Reports)
			{
				report.Delete();
			}
		}
		public virtual void UpdateEditMode()
		{
			foreach (ScientificReportItemContext report in Reports)
			{
				report.UpdateEditMode();
			}
		}

		public void ReadAll()
		{
			var indexes = new List<long>();
			foreach (var report in Reports)
			{
				indexes.Add(report.MessageId.Value);
				report.IsRead.Set(true);
			}
			// With no ids there is nothing to send, so the editable user is never opened.
			if (indexes.Count == 0) return;
			using (var user = AppModel.EditUser())
			{
				user.Messages.MarkMessagesAsRead(indexes);
				// Uses the same quest completion code as the military tab, with a different
				// argument.
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
			}
		}
	}
}
