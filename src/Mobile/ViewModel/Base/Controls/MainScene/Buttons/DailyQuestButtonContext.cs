/*
 * Drives the main-scene daily quest button. It is visible whenever the user's quest data has daily
 * quest data. Set counts new quests that the user can take and flags whether any quest is
 * completed. It also keeps the in-progress quest with the earliest deadline, whose countdown the
 * timer shows. Without such a quest, the timer counts down to the next batch of daily quests. A
 * tap opens the daily quests form on the Daily kind.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class DailyQuestButtonContext: MainUiButtonContext
	{
		/// <summary>
		/// The in-progress quest whose deadline the timer counts down; it is reset once that
		/// deadline is within a second.
		/// </summary>
		private UserRef<QuestState> _currentQuestState;

		public DailyQuestButtonContext()
		{
		}

		public override void Set(UserReadGuard user)
		{
			base.Set(user);

			if(!IsVisible)
				return;

			var quests = user.Quests.GetDailyQuests().ToList();

			var uncompletedDailyQuests = 0;
			var uncompletedAllianceQuests = 0;
			var uncompletedVipQuests = 0;
			var hasAlliance = user.Alliance.HasAlliance;
			var hasCompleted = false;

			foreach(var quest in quests)
			{
				// The quest's prototype id minus 180000 is matched against description QuestId,
				// and quests without a matching description are skipped entirely.
				var description = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == quest.PrototypeId - 180000);

				if(description == null)
					continue;

				// Completed quests only raise the completed flag, and only New quests reach the
				// counters; every other state is skipped.
				switch(quest.StateId)
				{
					case QuestStateId.Completed:
						if(!hasCompleted)
							hasCompleted = true;
						continue;
					case QuestStateId.New:
						break;
					default:
						continue;
				}

				// Daily quests always count. Alliance quests count only with an alliance, and VIP
				// quests only while a VIP state is active.
				if(description.Kind == DailyQuestKind.Daily)
					uncompletedDailyQuests++;
				if(description.Kind == DailyQuestKind.Alliance && hasAlliance)
					uncompletedAllianceQuests++;
				else if(description.Kind == DailyQuestKind.Vip && user.Vip.ActiveState != null)
					uncompletedVipQuests++;
			}

			Amount.Set(uncompletedDailyQuests + uncompletedAllianceQuests + uncompletedVipQuests);

			CompletedIconVisibility.Set(hasCompleted);
			var currentQuests = quests.Where(q => q.StateId == QuestStateId.InProgress).ToList();
			// With several quests in progress, the one with the earliest TimeDeadline wins. A
			// quest without a deadline is never chosen over another, except as the starting pick.
			if(currentQuests.Count > 1)
			{
				var quest = currentQuests[0];

				foreach(var q in currentQuests)
				{
					if(q.TimeDeadline != null && quest.TimeDeadline != null && q.TimeDeadline.Value < quest.TimeDeadline.Value)
						quest = q;
				}

				_currentQuestState = new UserRef<QuestState>(user, quest);
			}
			else
				_currentQuestState = new UserRef<QuestState>(user, currentQuests.FirstOrDefault());
		}

		protected override bool GetVisibility(UserReadGuard user)
		{
			return user.Quests.DailyQuestData != null;
		}

		protected override string GetTimerText(UserReadGuard user)
		{
			TimeSpan difference;
			var current = _currentQuestState.Get(user);

			if(current != null && current.TimeDeadline != null)
			{
				difference = current.TimeDeadline.Value - user.Normalization.Time;
				// Under about one second left, the reference is reset so the next call falls
				// through to the next daily quests time; this call returns empty.
				if(difference.TotalSeconds > 1)
					return GetTime(difference);

				_currentQuestState.Reset();
				return string.Empty;
			}
			var nextTime = user.Quests.GetNextDailyQuestsTime();

			if(nextTime == null)
				return string.Empty;

			difference = nextTime.Value - user.Normalization.Time;
			return GetTime(difference);
		}

		public override void OnClick()
		{
			AppViewModel.Forms.Open(Core.ViewModel.FormType.DailyQuestsForm, new DailyQuestsContext.State
			{
				Type = DailyQuestKind.Daily
			});
		}
	}
}
