/*
 * Wraps TryCompleteQuestCmd with per-quest throttling that is kept in the quest's own state.
 * Execute reports an error without sending anything for a null quest reference, for a retry within
 * five minutes of the last start, or for any attempt after the fifth. Otherwise it records the
 * start time and sends the inner command. The inner command's boolean result or fault is copied
 * onto this wrapper before it reports OK or error, and every path ends with OnFinished.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class TryCompleteQuestWithCounterCmd : WrapperCmd<bool>
    {
        private const int MaxAttempts = 5;
        private UserRef<QuestState> _questStateRef;
        private readonly QuestCompletionByClientCode _code;
        private readonly long _param;

        public TryCompleteQuestWithCounterCmd(UserRef<QuestState> questStateRef, QuestCompletionByClientCode code = QuestCompletionByClientCode.None, long param = 0) : base("TryCompleteQuestWithCounterCmd")
        {
            _questStateRef = questStateRef;
            _code = code;
            _param = param;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan TimeBetweenAttempts = TimeSpan.FromMinutes(5.0);

        public override void Execute()
        {
            Notifier.OnStarting();
            if (_questStateRef.IsNull)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                var state = _questStateRef.Get(user);
                // The cooldown is checked before the counter goes up, so a call rejected for
                // timing does not use up an attempt.
                if (state.LastStartedTime.HasValue && AppModel.ServerTime.UtcNow - state.LastStartedTime.Value < TimeBetweenAttempts)
                {
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }
                // Attempts grows on every call that passes the cooldown, whatever the server later
                // answers. With MaxAttempts 5, the sixth call takes it to 6, logs once and fails,
                // and a seventh takes it to 7 and fails without logging.
                state.Attempts++;
                if (state.Attempts > MaxAttempts)
                {
                    if (state.Attempts == MaxAttempts + 1)
                    {
                        Log.Error("Too many attempts for quest: " + state.PrototypeId);
                    }                    
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }
                state.LastStartedTime = AppModel.ServerTime.UtcNow;
            }

            // The user edit scope has already closed here, so the new Attempts and LastStartedTime
            // are set before the request goes out.
            var cmd = new TryCompleteQuestCmd(_code, _param);
            cmd
                .SwitchNotifierToSyncMode()
                .IfOk(c =>
                          {
                              var completeCmd = (TryCompleteQuestCmd)c;
                              ResultDto = completeCmd.Response.Value;
                              Notifier.OnOk();
                              Notifier.OnFinished();
                          })
                .IfError(c =>
                             {
                                 FaultDto = c.Response.FaultDto;
                                 Notifier.OnError();
                                 Notifier.OnFinished();
                             })
                .Execute();
        }
    }
}
