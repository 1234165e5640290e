/*
 * Turns a game command into an analytics event. The command's Category names the event category
 * and its runtime class name names the action. The send goes through the main-thread dispatcher,
 * so LogEvent can be called from any thread.
 */
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.Analytics {
    public static class EventAnalytics {
        public static void LogEvent(this AnalyticsManager manager, IGameCmd cmd) {
            // Commands with category None produce no event at all.
            if (cmd.Category == EventCategory.None)
                return;
            var category = cmd.Category.ToString();
            var action = cmd.GetType().Name;
            var label = string.Empty;
            long value = 0;
            // Only CloseQuestCmd carries extra data: its quest id becomes the value, under a fixed
            // label. Every other command sends an empty label and value 0.
            if (cmd is CloseQuestCmd) {
                var closeQuestCmd = cmd as CloseQuestCmd;
                label = "<quest id>";
                value = closeQuestCmd.Request.Value.QuestId;
            }
            AppModel.MainThread.DispatchOrEnqueue("EventAnalytics.LogEvent", () => manager.LogEvent(category, action, label, value));
        }
    }
}
