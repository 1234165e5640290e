// Stand-in of the game's server: the account and settings area. It keeps what the client sends of
// its settings (notification settings, locale...) in the user's game data, so that a later read
// shows it. It computes no game rules.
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
                default:
                    return null;
            }
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            return null;
        }
    }
}
