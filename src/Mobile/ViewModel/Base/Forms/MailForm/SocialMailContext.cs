/*
 * Runs the social reports tab, which merges diplomatic and trade adviser messages into one list
 * filtered by the dropdown. Enabling restores the dropdown to the static SocialType, subscribes
 * selection changes to MarkAsDirty and requests the newest messages of both adviser types,
 * clearing IsWaiting once the command succeeds. Refresh stores the selected filter and rebuilds
 * Reports. Unlike the other report tabs it has no scroll or wizard handling, and ReadAll triggers
 * no quest completion.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public class SocialMailContext : RefreshableContext, IMailTabItem
	{
		public readonly ContextList<SocialReportItemContext> Reports = new ContextList<SocialReportItemContext>();
		public readonly DropDownContext DropDown = new DropDownContext();
		public readonly IntProperty DropDownIndex = new IntProperty();
		public readonly BoolProperty IsWaiting = new BoolProperty();
		/// <summary>
		/// Static, so the filter chosen here is restored the next time the tab is enabled.
		/// </summary>
		public static MailHelper.SocialReportsTypes SocialType = MailHelper.SocialReportsTypes.All;

		protected override void Initialize(UserReadGuard user)
		{
			DropDown.Set(MailHelper.SocialFilters, 0, true, true);
		}

		protected override void OnEnabled()
		{
			DropDown.Set(MailHelper.SocialFilters, (int)SocialType, true, true);
			DropDown.OnItemSelected += MarkAsDirty;
			IsWaiting.Set(true);

			var cmd = new GetNewestMessagesCmd(AdviserTypeId.Diplomatic, AdviserTypeId.Trade);
			cmd.IfOk(cmd1 =>
			{
				MarkAsDirty();
				IsWaiting.Set(false);
			}).Execute();
		}

		protected override void OnDisabled()
		{
			// Undoes the subscription made in OnEnabled so handlers do not pile up.
			DropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Messages.OnMessagesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			DropDownIndex.Set(DropDown.Index);
			// Casting the index relies on SocialFilters following the order of SocialReportsTypes.
			SocialType = (MailHelper.SocialReportsTypes)DropDown.Index;
			SetReports(user);
		}

		protected virtual void SetReports(UserReadGuard user)
		{
			Reports.Set(MailHelper.GetSocialReports(user, SocialType, null));
		}

		public virtual void UpdateEditMode()
		{
			foreach (SocialReportItemContext report in Reports)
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
			// Items are marked read in the view first; if there are none, the model is left
			// untouched.
			if (indexes.Count == 0) return;
			using (var user = AppModel.EditUser())
			{
				user.Messages.MarkMessagesAsRead(indexes);
			}
		}

		public virtual void RemoveAllReports()
		{
			foreach (var report in Reports)
			{
				report.Delete();
			}
		}
	}
}
