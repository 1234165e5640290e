/*
 * Batches quest closes into one CloseQuestsCmd whose Input lists each closed quest id with its
 * selected bonus ids. CloseQuestContext creates and executes the command on the first AddQuest and
 * flushes it when a one-shot timer fires. Before execution the command queues state references and
 * replays them when it executes. After that, each added quest is applied to the user at once, and
 * its state and reward are kept for Undo. Flush sends the batch through base.ExecuteImpl, either
 * right away or once the command executes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Quests {
	public class CloseQuestContext {
		
		private CloseQuestsCmd _cmd;
		private System.Threading.Timer _timer;

		/// <summary>
		/// Ten seconds, counted from the latest AddQuest, because each later add pushes the timer
		/// back.
		/// </summary>
		private const int AutoFlushTimeoutMs = 10000;

		public void AddQuest(UserRef<QuestState> stateRef, List<int> selectableBonusIds = null) {
			using (var user = AppModel.EditUserOrUseCurrent()) {
				// An open batch only restarts the countdown, so a steady run of closes keeps
				// delaying the flush.
				if (_cmd != null) {
					_timer.Change(AutoFlushTimeoutMs, Timeout.Infinite);
				} else {
					var cmd = new CloseQuestsCmd();
					cmd.Execute();
					_cmd = cmd;
					// Timeout.Infinite as the period makes the timer fire once, calling Flush.
					_timer = new System.Threading.Timer(delegate { Flush(); }, null, AutoFlushTimeoutMs, Timeout.Infinite);
				}
				_cmd.AddState(user, stateRef, selectableBonusIds);
			}
		}

		public void Flush() {
			// When the app is inactive, the batch and timer are left in place, so a later AddQuest
			// can restart the timer and send it.
			if (!AppModel.IsActive) {
				return;
			}
			using (var user = AppModel.EditUserOrUseCurrent()) {
				if (_cmd == null) {
					return;
				}
				try {
					_timer.Dispose();
					_cmd.Flush(user);
				} finally {
					// Clearing both fields in finally makes the next AddQuest start a fresh
					// command even if flushing throws.
					_timer = null;
					_cmd = null;
				}
			}
		}
	}

	public class CloseQuestsCmd : UserEditCmd<CloseQuestsCmd.Input, Void> {
		public class QuestToClose {
			[JsonAttribute("i")] public int QuestId;
			[JsonAttribute("b")] public List<int> SelectableBonusesIds;
		}

		public class Input {
			[JsonAttribute("q")] public List<QuestToClose> Quests;
		}

		private readonly Input _input;
		private readonly Dictionary<int, QuestContainer> _closedQuests;
		private DelayState _commandDelayState;

		public CloseQuestsCmd() {
			Init("CloseQuests", _input = new Input {
				Quests = new List<QuestToClose>()
			});
			EventCategory = EventCategory.Quests;
			_closedQuests = new Dictionary<int, QuestContainer>();
			_notProcessedClosedQuests = new List<NotProcessedContainer>();
		}

		private readonly List<NotProcessedContainer> _notProcessedClosedQuests;

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected override void ExecuteImpl() {
			// FlushedNotExecuted means Flush came first, so execution sends the batch at once. An
			// Executed command returns below, so a second execution adds nothing.
			if (_commandDelayState == DelayState.FlushedNotExecuted) {
				base.ExecuteImpl();
				return;
			}

			if (_commandDelayState != DelayState.NotExecuted) {
				return;
			}

			var user = UserEditGuard.Current;
			// Set before the replay because AddState applies quests only in the Executed state.
			// Otherwise it would queue them again into the list being enumerated.
			_commandDelayState = DelayState.Executed;
			foreach (var notProcessedContainer in _notProcessedClosedQuests) {
				AddState(user, notProcessedContainer.State, notProcessedContainer.SelectableBonusesIds);
			}
		}

		public void Flush(UserEditGuard user) {
			if (!AppModel.IsActive) {
				return;
			}
			// Only an executed command is sent here; otherwise the flush is recorded and
			// ExecuteImpl sends it later.
			if (_commandDelayState == DelayState.Executed) {
				base.ExecuteImpl();
			} else {
				_commandDelayState = DelayState.FlushedNotExecuted;
			}
		}

		public void AddState(UserEditGuard user, UserRef<QuestState> stateRef, List<int> selectableBonusesIds = null) {
			var delayState = _commandDelayState;
			// Before execution only the reference is stored, so the state is read from the user at
			// replay time.
			if (DelayState.Executed != delayState) {
				_notProcessedClosedQuests.Add(new NotProcessedContainer {
					State = stateRef,
					SelectableBonusesIds = selectableBonusesIds
				});
				return;
			}
			var state = stateRef.Get(user);
			var quest = user.Quests[state.QuestId];

		    // A quest id already in the batch is logged and skipped, so Input and the undo records
		    // hold one entry per quest.
		    if (_closedQuests.ContainsKey(state.QuestId)) {
                Log.WarnFormat("Quest already added [QuestId = {0}]", state.QuestId);
                return;
		    }

            _input.Quests.Add(new QuestToClose {
				QuestId = state.QuestId,
				SelectableBonusesIds = selectableBonusesIds
			});

			RewardUndoState rewardState = null;
			// Only a completed quest gets its reward. The returned undo state is kept so Undo can
			// remove exactly that reward.
			if (user.Quests.IsCompleted(state)) {
				rewardState = user.Quests.AddReward(quest, state, selectableBonusesIds);
				user.Notifications.QuestAwardReceived(stateRef.Get(user), selectableBonusesIds);
			}

			// The state is removed whether or not a reward was given.
			user.Quests.RemoveState(state);
			_closedQuests.Add(state.QuestId, new QuestContainer {
				Quest = quest,
				State = state,
				RewardState = rewardState
			});
		}

		protected override bool Undo(UserEditGuard user, Input input) {
			// Walks the batch newest first, so quests closed as 5 then 7 come back as 7 then 5.
			// Each one gets its state back before its reward is removed.
			foreach (var closedQuest in Enumerable.Reverse(input.Quests)) {
				var container = _closedQuests[closedQuest.QuestId];
				var state = container.State;
				var quest = container.Quest;
				var rewardState = container.RewardState;
				user.Quests.AddState(state);
				if (rewardState != null) {
					user.Quests.RemoveReward(rewardState, quest, state, closedQuest.SelectableBonusesIds);
				}
			}
			return false;
		}
		
		private class QuestContainer {
			public QuestState State;
			public Quest Quest;
			public RewardUndoState RewardState;
		}

		private class NotProcessedContainer
		{
			public UserRef<QuestState> State;
			public List<int> SelectableBonusesIds;
		}

		private enum DelayState {
			NotExecuted,
			Executed,
			FlushedNotExecuted
		}
	}
}
