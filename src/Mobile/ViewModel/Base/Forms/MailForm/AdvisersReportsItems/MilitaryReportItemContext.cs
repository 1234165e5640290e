/*
 * Extends the report row for military messages: battle results, reinforcements and
 * novice-protection cases. Set(user, value) runs the base fill, then picks the report type,
 * result, avatar and loss figures from the message body. When the row is shown inside the battle
 * result form, SetNavigation must run first. It sets the flag that Delete checks and fills
 * _nearestReports, which the next and previous click handlers read. Showing a report either plays
 * the battle animation through TryOpenBattle or opens the battle result form, and closing the
 * animation queues a form to open afterward.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
	public class MilitaryReportItemContext : BaseReportContext, ISettableContext2<BaseReportContext.Parameters>
	{
		public readonly IntProperty ResultType = new IntProperty();
		public readonly AvatarExtendedContext Avatar = new AvatarExtendedContext();

		public readonly BoolProperty ShowPreviousReport = new BoolProperty();
		public readonly BoolProperty ShowNextReport = new BoolProperty();

		public readonly BoolProperty ShowLabel = new BoolProperty();
		public readonly BoolProperty ShowResultDetails = new BoolProperty(true);

		public readonly BoolProperty FirstReinforcement = new BoolProperty();
		public readonly BoolProperty FirstAttack = new BoolProperty();
		public readonly IntProperty State = new IntProperty();

		public readonly StringProperty Description = new StringProperty(string.Empty);
		public readonly StringProperty LeftValue = new StringProperty(string.Empty);
		public readonly StringProperty RightValue = new StringProperty(string.Empty);

		public readonly BoolProperty BattleCaBeShow = new BoolProperty();

		/// <summary>
		/// Two neighbour ids filled by SetNavigation, with -1 marking no neighbour. Slot 0 holds
		/// the id after the current one in the report list and drives ShowPreviousReport. Slot 1
		/// holds the id before it and drives ShowNextReport. The click handlers index this list
		/// directly, so SetNavigation must have run before they are called.
		/// </summary>
		private readonly System.Collections.Generic.List<long> _nearestReports = new System.Collections.Generic.List<long>();

		public enum ActionType
		{
			Robbery,
			Intelligence,
			Reinforcement,
			Occupation
		}

		public enum States
		{
			Win,
			Lose,
			Reinforcement,
		}

		public enum Result
		{
			Positive,
			Negative,
		}

		/// <summary>
		/// Set by SetNavigation; it makes Delete reroute the forms to the military mail tab.
		/// </summary>
		private bool _isBattleResultForm;

		public MilitaryReportItemContext()
		{
		}

		public void Set(UserReadGuard user, Parameters value)
		{
			// The base fill runs before the null check, and the base returns on null, so nothing
			// changes for a null value.
			base.Set(value);
			if (value == null)
				return;

			// Message types not listed here keep whatever ReportType and ResultType the row
			// already had.
			switch (value.Message.Body.TypeId)
			{
				case MessageTypeId.ReinforcmentArrived:
				case MessageTypeId.TroopsSentBack:
					FirstReinforcement.Set(false);
					ReportType.Set((int)ActionType.Reinforcement);
					ResultType.Set((int)Result.Positive);
					break;
				case MessageTypeId.BattleResult:
					ResultType.Set(AdvisersReportHelper.GetWonState(value.Message) ? (int)Result.Positive : (int)Result.Negative);
					SetReportType(value.Message.Body.BattleResult.AttackerTroopsOrder);
					// True when the attacker id equals the current user id negated.
					FirstAttack.Set(value.Message.Body.BattleResult.AttackerUserId == -1 * AppModel.UserId);
					break;
				case MessageTypeId.UserUnderNoviceProtection:
					ResultType.Set((int)Result.Negative);
					// Battle data is optional for this type, so the report type is set only when
					// that data exists.
					if (value.Message.Body.BattleResult != null)
					{
						SetReportType(value.Message.Body.BattleResult.AttackerTroopsOrder);
					}
					break;			
			}

			// The avatar takes the first available source in this order: user note, location note,
			// raid location, then the Morgana flag. With none of them it is left as it was.
			var notes = AdvisersReportHelper.GetNotes(value.Message);
			if (notes.UserNote != null)
			{
				Avatar.Set(notes.UserNote);
			}
			else if (notes.LocationNote != null)
			{
				Avatar.Set(notes.LocationNote);
			}
			else if (notes.RaidLocation != null)
			{
				Avatar.Set(notes.RaidLocation);
			}
			else if (notes.IsMorgana)
			{
				Avatar.SetMorgana();
			}

			var details = AdvisersReportHelper.GetMilitaryDetails(user, value.Message);
			// The loss caption is shown only when the state is not Reinforcement; LeftValue and
			// RightValue come from the same details.
			Description.Set(details.State != States.Reinforcement ? Localizer.Instance.Localize("mailForm-militaryReportItem-losses") : string.Empty);
			LeftValue.Set(details.LeftValue);
			RightValue.Set(details.RightValue);
			State.Set((int)details.State);

			// Without battle data, BattleCaBeShow keeps its earlier value.
			if (value.Message.Body.BattleResult == null)
				return;
			BattleCaBeShow.Set(BattleResultHelper.BattleCanBeShown(value.Message.Body.BattleResult));
		}

		private void SetReportType(TroopsOrderId order)
		{			
			// Orders other than these four leave ReportType unchanged.
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					ReportType.Set((int)ActionType.Reinforcement);
					break;
				case TroopsOrderId.Occupation:
					ReportType.Set((int)ActionType.Occupation);
					break;
				case TroopsOrderId.Robbery:
					ReportType.Set((int)ActionType.Robbery);
					break;
				case TroopsOrderId.Intelligence:
					ReportType.Set((int)ActionType.Intelligence);
					break;
			}		
		}

		public virtual void SetNavigation(UserReadGuard user)
		{
			// Hides the result details and turns edit mode on, regardless of the shared mail-form
			// flag.
			ShowResultDetails.Set(false);
			IsInEditMode.Set(true);

			_isBattleResultForm = true;

			_nearestReports.Clear();

			var reports = MailHelper.GetMilitaryReports(user, MilitaryMailContext.MilitaryType, null);
			var idList = reports.Select(report => report.Message.Header.Id).ToList();
			// Example with ids [10, 20, 30] and current id 20: the index is 1, slot 0 gets 30 and
			// slot 1 gets 10, so both buttons and the label show. For id 30 the index 2 equals
			// Count-1, so slot 0 gets -1 and only ShowNextReport is true. If the id is absent,
			// IndexOf gives -1, so slot 1 gets -1 and slot 0 gets the first id.
			int currentIndex = idList.IndexOf(MessageId.Value);

			_nearestReports.Add(currentIndex >= idList.Count - 1 ? -1 : idList[currentIndex + 1]);
			_nearestReports.Add(currentIndex <= 0 ? -1 : idList[currentIndex - 1]);

			ShowPreviousReport.Set(_nearestReports[0] != -1);
			ShowNextReport.Set(_nearestReports[1] != -1);
			ShowLabel.Set(ShowPreviousReport.Value || ShowNextReport.Value);
		}

		/// <summary>
		/// Raised with a report id to move to that report without the battle animation.
		/// </summary>
		public event Action<long> NavigationButtonClick;

		public override void ShowDetails()
		{
			// TryOpenBattle plays only unread reports, so it has to run before base.ShowDetails
			// marks this one read. When it returns false, the static battle result form opens
			// instead.
			if (!TryOpenBattle(MessageId, false))
				AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = this.MessageId });

			base.ShowDetails();
		}

		private bool TryOpenBattle(long messageId, bool showAlert = false)
		{
			// Outside this test group the method returns false and opens nothing.
			if (AppModel.AbTest.IsUserInGroup(AbTestGroupId.ShowAnimatedBattleAlways))
			{
				Message message;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var hideReportLevel = AppModel.Settings.Features.AutoPlayBattleReportLevel;
					// Players above the configured level get no automatic animation; with no level
					// set, this check is skipped.
					if (hideReportLevel.HasValue && user.Experience.Level > hideReportLevel.Value)
					{
						return false;
					}
					// The id is cast to int for the repository lookup.
					message = user.Messages.Repository.GetMessage((int)messageId);
				}
				if (message != null
					&& message.HasBattleResultData
					&& BattleResultHelper.BattleCanBeShown(message.Body.BattleResult)
					&& !message.Header.IsRead)
				{
					// Returns true right after opening the dialog, before the player answers. Yes
					// retargets this row to the chosen id and plays the battle; No raises
					// NavigationButtonClick with that id.
					if (showAlert)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("alert-battle-openBatlte"),
															DialogResult.Yes | DialogResult.No,
															true,
															result =>
																{
																	switch (result)
																	{
																		case DialogResult.Yes:
																			MessageId.Set(messageId);
																			AppViewModel<MainSceneManager>.Impl.OpenBattle(messageId, OnCloseAnimation);
																			break;
																		case DialogResult.No:
																			NavigationButtonClick(messageId);
																			break;
																	}
																});
					}
					else
					{
						AppViewModel<MainSceneManager>.Impl.OpenBattle(messageId, OnCloseAnimation);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike ShowDetails, this plays the battle whatever the read state or test group. On
		/// close it queues the military mail tab rather than the result form.
		/// </summary>
		public void OnShowBattle()
		{
			MarkAsRead();
			AppViewModel<MainSceneManager>.Impl.OpenBattle(MessageId.Value, OnCloseButtleAnimation);
		}

		private void OnCloseAnimation()
		{
			// Queued with the current MessageId, which the dialog's Yes branch may have changed to
			// the navigated report.
			AutoFirstOpenContext.QueryQueue.Enqueue(new AutoOpenFormQuery(FormType.BattleResultForm,
																		  0,
																		  new BattleResultContext.State { MessageId = MessageId }));
		}
		private void OnCloseButtleAnimation()
		{
			AutoFirstOpenContext.QueryQueue.Enqueue(new AutoOpenFormQuery(FormType.MailForm,
																		  0,
																		  new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports)));
		}

		public override void Delete()
		{
			base.Delete();
			// Runs only in the battle result form: a mail form directly behind is dropped, the
			// military tab is opened fresh, and RemovePrevious is called once more after opening
			// it.
			if (_isBattleResultForm)
			{
				if (AppViewModel.Forms.PreviousForm != null && AppViewModel.Forms.PreviousForm.Type == FormType.MailForm)
				{
					AppViewModel.Forms.RemovePrevious();
				}
				AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
				AppViewModel.Forms.RemovePrevious();
			}
		}

		public void ShowNextReportClick()
		{
			// Does nothing when there is no neighbour or no subscriber. Otherwise the animation is
			// offered for that report through a confirmation dialog, and plain navigation is used
			// when it is not offered.
			if (_nearestReports[1] == -1 || NavigationButtonClick == null)
				return;
			if (!TryOpenBattle(_nearestReports[1], true))
			{
				NavigationButtonClick(_nearestReports[1]);
			}
		}

		public void ShowPreviousReportClick()
		{
			if (_nearestReports[0] == -1 || NavigationButtonClick == null)
				return;
			if (!TryOpenBattle(_nearestReports[0], true))
			{
				NavigationButtonClick(_nearestReports[0]);
			}
		}
	}
}
