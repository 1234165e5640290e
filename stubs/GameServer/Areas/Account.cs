// Stand-in of the game's server: the account and settings area. It keeps what the client sends of
// its settings (notification settings, locale, sector name) in the user's game data, so that a
// later read shows it; says whether a name is taken (account-names.json); gives the user's own
// note; refuses gift codes. It computes no game rules.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Account : IArea
    {
        public JsonNode Answer(string method, JsonNode request, State state)
        {
            var gameData = state.GameData;
            switch (method)
            {
                case "UnityNotificationManager.SaveSettings":
                    // The command sends "s" (settings) and "g" (internal settings); the game data
                    // keeps them under "m" and "g".
                    var notifications = gameData["u"] as JsonObject ?? new JsonObject();
                    gameData["u"] = notifications;
                    if (request["s"] != null)
                        notifications["m"] = request["s"].DeepClone();
                    if (request["g"] != null)
                        notifications["g"] = request["g"].DeepClone();
                    return new JsonObject();
                case "SetUserLocale":
                    gameData["s"]["c"] = request.DeepClone();
                    return new JsonObject();
                case "CheckUserNameNotTaken":
                    // Names that other players hold (account-names.json) are taken; their
                    // alternatives come along.
                    var names = state.Data("account-names");
                    var taken = ((JsonArray)names["taken"]).Any(n => (string)n == (string)request);
                    return new JsonObject
                    {
                        ["i"] = false,
                        ["t"] = taken,
                        ["a"] = taken ? names["alternatives"].DeepClone() : new JsonArray()
                    };
                case "GetUserNotes":
                    // The user's own note, which the server list shows on the user's cluster;
                    // other players' notes are other areas' answers.
                    var socialIds = request["s"] as JsonArray;
                    if (socialIds == null || !socialIds.Any(id => (string)id == state.SocialId))
                        return null;
                    return new JsonObject
                    {
                        ["z"] = new JsonArray(new JsonObject
                        {
                            ["i"] = state.UserId,
                            ["v"] = state.Revision,
                            ["s"] = state.SocialId,
                            ["r"] = gameData["cd"]["r"].DeepClone(),
                            ["l"] = gameData["a"]["l"].DeepClone(),
                            ["a"] = gameData["sd"]["i"].DeepClone(),
                            ["u"] = gameData["sd"]["a"].DeepClone()
                        })
                    };
                default:
                    return null;
            }
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            var gameData = state.GameData;
            switch (method)
            {
                case "Gift.ApplyCode":
                    // A wrong code blocks codes for a minute; the shop area's answer to a code of
                    // its gifts comes after and leaves codes open.
                    return new JsonObject { ["b"] = Reply.Time(System.DateTime.UtcNow.AddMinutes(1)) };
                case "SetSectorNameForItem":
                    // The client shows a placeholder until the renamed sector comes back in the
                    // whole game data, as on a full refresh.
                    gameData["sd"]["i"] = request["o"]["n"].DeepClone();
                    request["j"] = true;
                    return null;
                default:
                    return null;
            }
        }
    }
}
