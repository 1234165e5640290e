/*
 * Sends StartQuest with the quest id. When the quest's first completion is daily, it also
 * schedules a local notification at the user's normalized time plus the daily duration.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class StartQuestCmd : UserEditCmd<StartQuestCmd.Input, Void>
    {
        public StartQuestCmd(int questId)
        {
            EventCategory = EventCategory.Quests;
            Init("StartQuest", new Input { QuestId = questId });
            
            using (UserReadGuard u = AppModel.ReadUserOrUseCurrent())
            {
                QuestState state = u.Quests.GetStateByQuestId(questId);
                // States with no completions, or whose first completion is not daily, get no
                // notification, but the command is still initialized.
                if (state == null ||
                    state.Completions == null ||
                    state.Completions.Count <= 0 ||
                    state.Completions[0].Daily == null)
                    return;

                TimeSpan startTime = TimeSpan.FromMinutes(state.Completions[0].Daily.DurationMinutes);
                AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, u.Normalization.Time + startTime);
            }
        }

        public class Input
        {
            /// <summary>
            /// Serialized under key "i".
            /// </summary>
            [Json("i")]
            public int QuestId;
        }
    }
}
