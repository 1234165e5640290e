/*
 * Drives one row of the daily quest list: title, difficulty, duration, rewards, progress bar and a
 * StateIndex the view switches on. Set copies a State bundle in, keeping the quest state reference
 * and the caller's callbacks. Subscribe listens for changes to that quest state, and Refresh maps
 * its StateId to a CurrentStateEnum index, enabling per-tick RefreshOnNormalized updates while the
 * quest runs. After the deadline passes the row shows a waiting state until the quest reports
 * Completed. Start, reward and boost actions go through commands, the shared CloseQuestContext and
 * those callbacks.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.DailyQuests
{
	public class DailyQuestItemContext : RefreshableContext, ISettableContext<DailyQuestItemContext.State>
	{
		/// <summary>
		/// Input bundle for Set, holding everything needed to bind a row, including the callbacks
		/// the owning list uses to react to start, completion and reward collection.
		/// </summary>
		public class State
		{
			public DailyQuestDescription Description;
			public UserRef<QuestState> StateRef;
			public Quest Quest;
			public CloseQuestContext CloseQuestContext;
			public Action<DailyQuestKind> OnQuestStarted;
			public Action<DailyQuestKind> OnQuestCompleted;
			public Action<DailyQuestKind> OnRewardCollected;
			public bool StartButtonEnabled { get; set; }
		}

		/// <summary>
		/// Values are cast to int into StateIndex, so their order is what the view receives: New 0,
		/// InProgress 1, BeforeComplete 2, Completed 3.
		/// </summary>
		public enum CurrentStateEnum
		{
			New,
			InProgress,
			BeforeComplete,
			Completed
		}

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty Difficulty = new StringProperty();
		public readonly StringProperty ProgressFormatedTime = new StringProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
		public readonly StringProperty WaitingText = new StringProperty();
		public readonly IntProperty QuestType = new IntProperty();
		public readonly IntProperty DifficultyIndex = new IntProperty();
		public readonly ContextList<TrophyItemMiniContext> Rewards = new ContextList<TrophyItemMiniContext>();
		public readonly BoolProperty StartButtonEnabled = new BoolProperty();

		public readonly IntProperty StateIndex = new IntProperty();
		public Action<DailyQuestKind> OnQuestStarted;
		public Action<DailyQuestKind> OnQuestCompleted;
		public Action<DailyQuestKind> OnRewardCollected;

		UserRef<QuestState> _currentQuestStateRef;
		Quest _curreQuest;
		DailyQuestKind _kind;
		Resources _boostCost;
		CloseQuestContext _closeQuestContext;
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly BoolProperty HasBoostItems = new BoolProperty();

		public DailyQuestItemContext()
		{
		}

		public void Set(State state)
		{
			SetParams(state.Description, state.StateRef, state.Quest, state.CloseQuestContext);
			SetStartButtonEnabled(state.StartButtonEnabled);

			OnQuestStarted = state.OnQuestStarted;
			OnQuestCompleted = state.OnQuestCompleted;
			OnRewardCollected = state.OnRewardCollected;
		}

		void SetParams(DailyQuestDescription description, UserRef<QuestState> stateRef, Quest quest, CloseQuestContext closeQuestContext)
		{
			_currentQuestStateRef = stateRef;
			_curreQuest = quest;
			_kind = description.Kind;
			_closeQuestContext = closeQuestContext;

			Title.Set(description.Name);
			// Both indices are the raw value minus one, so a value of 1 yields index 0.
			DifficultyIndex.Set(((int)description.Rareness) - 1);
			QuestType.Set(description.DailyQuestTypeId - 1);

			// A rareness outside these five cases leaves Difficulty unchanged.
			switch (description.Rareness)
			{
				case DailyQuestRareness.Basic:
					Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyBasic"));
					break;
				case DailyQuestRareness.Common:
					Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyCommon"));
					break;
				case DailyQuestRareness.Rare:
					Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyRare"));
					break;
				case DailyQuestRareness.Epic:
					Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyEpic"));
					break;
				case DailyQuestRareness.Uncommon:
					Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyUncommon"));
					break;
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Quests.QuestStateChanged, _currentQuestStateRef.Get(user));
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			var currentQuestState = _currentQuestStateRef.Get(user);
			// Without a deadline there is no countdown to show.
			if (!currentQuestState.TimeDeadline.HasValue)
				return;

			var progressTimeSpan = currentQuestState.TimeDeadline.Value - user.Normalization.Time;
			var progressTimeTotalSeconds = progressTimeSpan.TotalSeconds;

			if (progressTimeTotalSeconds > 0f)
			{
				ProgressFormatedTime.Set(FormatHelper.GetDateTimeString(progressTimeSpan, DateFormatModes.Full));
			}
			else
			{
				// Deadline reached: per-tick updates stop and the waiting text is shown until the
				// quest state becomes Completed, which Refresh handles.
				Subscriber.DisableOnNormalized();
				StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
			}
		}

		protected override void Refresh(UserReadGuard user)
		{
			var currentQuestState = _currentQuestStateRef.Get(user);

			switch (currentQuestState.StateId)
			{
				case QuestStateId.New:
					StateIndex.Set((int) CurrentStateEnum.New);
					break;
				case QuestStateId.InProgress:
					StateIndex.Set((int) CurrentStateEnum.InProgress);
					// An in-progress quest whose deadline has already passed goes straight to
					// BeforeComplete, overwriting the InProgress index and skipping ticks and
					// boost info.
					if (CheckProgressTimeExpired(user))
					{
						StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
					}
					else
					{
						Subscriber.EnableOnNormalized(user);
						RefreshProgress(user);
						UpdateBoostInfo(user, currentQuestState);
					}
					break;
				case QuestStateId.Completed:
					StateIndex.Set((int) CurrentStateEnum.Completed);
					// OnQuestCompleted fires on every Refresh that sees a completed quest, not
					// only on the change into that state.
					if (OnQuestCompleted != null)
						OnQuestCompleted(_kind);
					StopWaitingState();
					break;
			}

			// Requires Completions to have at least one entry; its Daily.DurationMinutes, e.g. 90,
			// is shown as a full time string.
			Time.Set(FormatHelper.GetDateTimeString(TimeSpan.FromMinutes(currentQuestState.Completions[0].Daily.DurationMinutes), DateFormatModes.Full));

			var result = TrophiesHelper.GetTrophyItemContexts(user, currentQuestState.Bonuses, new TrophiesHelper.MakerParams());
			Rewards.Set(user, result);
		}

		void RefreshProgress(UserReadGuard user)
		{
			var currentQuestState = _currentQuestStateRef.Get(user);
			if (currentQuestState.StateId != QuestStateId.InProgress || 
				!currentQuestState.TimeDeadline.HasValue || !currentQuestState.TimeStarted.HasValue)
				return;

			var progressTimeSpan = currentQuestState.TimeDeadline.Value - user.Normalization.Time;
			var progressTimeTotalSeconds = progressTimeSpan.TotalSeconds;
			var questTimeTotalSeconds = (currentQuestState.TimeDeadline.Value - currentQuestState.TimeStarted.Value).TotalSeconds;
			// Fraction elapsed: with 3600 s total and 900 s left, 1 - 900/3600 gives 0.75.
			var progressTimeScaled = 1.0 - progressTimeTotalSeconds/questTimeTotalSeconds;

			ProgressValue.Set((float)progressTimeScaled);
			ProgressTimeLeft.Set((float)progressTimeTotalSeconds);
		}

		bool CheckProgressTimeExpired(UserReadGuard user)
		{
			var currentQuestState = _currentQuestStateRef.Get(user);
			// True only when a deadline exists and is at or before the normalized current time; a
			// missing deadline counts as not expired.
			return currentQuestState.TimeDeadline.HasValue && (currentQuestState.TimeDeadline.Value - user.Normalization.Time).TotalSeconds <= 0f;
		}

		public void SetStartButtonEnabled(bool enabled)
		{
			StartButtonEnabled.Set(enabled);
		}

		void StartWaitingState(string textLocalizationKey)
		{
			StateIndex.Set((int) CurrentStateEnum.BeforeComplete);
			WaitingText.SetLocalizedValue(textLocalizationKey);
		}

		void StopWaitingState()
		{
			StateIndex.Set((int)CurrentStateEnum.Completed);
		}

		void UpdateBoostInfo(UserReadGuard user, QuestState currentQuestState)
		{
			// With boost items the player picks one in the boost form; otherwise the gold price of
			// an instant boost is cached in _boostCost for OnBoostQuestProgress.
			var hasBoostItems = BoostsHelper.HasTimeBoostItems(user);
			if (hasBoostItems)
			{
				HasBoostItems.Set(true);
			}
			else
			{
				_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, currentQuestState.QuestId);
				BoostCost.Set((int) _boostCost.GoldMoney);
				HasBoostItems.Set(false);
			}
		}

		public void OnGetReward()
		{
			// Hands this quest to the shared CloseQuestContext, whose Flush is called by
			// OnStartQuest before any quest is started.
			_closeQuestContext.AddQuest(_currentQuestStateRef);

			if (OnRewardCollected != null)
                OnRewardCollected(_kind);
		}


		public void OnStartQuest()
		{
			_closeQuestContext.Flush();

			var cmd = new StartQuestCmd(_curreQuest.Id);
			// The UI is blocked while the command runs; the started callback and MarkAsDirty run
			// when the command starts, not after it succeeds.
			cmd.BlockUi()
				.IfStarting(_ =>
					{
						if (OnQuestStarted != null)
							OnQuestStarted(_kind);

						MarkAsDirty();
					})
                .Execute();
		}

		public void OnBoostQuestProgress()
		{
			if (HasBoostItems.Value)
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentQuestStateRef));
				return;
			}

			// The cached _boostCost goes to the mini bank purchase check, which runs
			// BuyDailyBoostCmd as its OK callback; _boostCost is set only by UpdateBoostInfo
			// during Refresh.
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				Price = _boostCost,
				OnOkCallback = new BuyDailyBoostCmd(_currentQuestStateRef).Execute
			});
		}
	}
}
