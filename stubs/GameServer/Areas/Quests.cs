// Stand-in of the game's server: the quests area. The quests' definitions come with the sign-in
// (signin.quests.json), the user's quest states with the user (user.quests.json). What the client
// sends is kept in those states: a closed quest leaves them (one or several), a started one is in
// progress (a daily one until its duration's deadline), a quest the client completes (or skips) by
// its code is completed, an opened treasure box is closed; each such answer carries the whole user
// back. It computes no game rules: no prize is paid out here.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Quests : IArea
    {
        private const int InProgress = 5;
        private const int Completed = 9;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            return null;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            var states = state.GameData["qd"]["q"].AsArray();
            var input = request["o"];
            switch (method)
            {
                case "CloseQuest":
                    states.Remove(ById(states, (int)input["i"]));
                    break;
                case "CloseQuests":
                    foreach (var quest in input["q"].AsArray())
                        states.Remove(ById(states, (int)quest["i"]));
                    break;
                case "StartQuest":
                    var started = ById(states, (int)input["i"]);
                    started["s"] = InProgress;
                    started["t"] = Reply.Time(DateTime.UtcNow);
                    var daily = started["c"].AsArray().FirstOrDefault()?["l"];
                    if (daily != null)
                        started["d"] = Reply.Time(DateTime.UtcNow.AddMinutes((double)daily["d"]));
                    break;
                case "TryCompleteQuest":
                    var byClient = states.FirstOrDefault(s => (int)s["s"] == InProgress && s["c"].AsArray()
                        .Any(c => c["c"] != null && (int)c["c"]["c"] == (int)input["c"] && (long)c["c"]["p"] == (long)input["p"]));
                    if (byClient == null)
                        return false;
                    byClient["s"] = Completed;
                    foreach (var completion in byClient["c"].AsArray())
                        completion["s"] = Completed;
                    break;
                case "OpenTreasureBox":
                    states.Remove(states.FirstOrDefault(s => (int)s["i"] == (int)input["p"]));
                    break;
                default:
                    return null;
            }
            request["j"] = true;
            return method == "TryCompleteQuest" || method == "OpenTreasureBox" ? (JsonNode)true : null;
        }

        private static JsonNode ById(JsonArray states, int questId)
        {
            return states.First(s => (int)s["l"] == questId);
        }
    }
}
