// Stand-in of the game's server: the social area, other players as the user sees them. A player's
// ratings (Rating.GetUserRatingsWithPosition) come from social-ratings.json and their game data
// (GetUserGameData) from social-players.json, keyed by user id; a player it doesn't hold is left to
// the other areas. It computes no game rules.
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Social : IArea
    {
        public JsonNode Answer(string method, JsonNode request, State state)
        {
            if (method == "Rating.GetUserRatingsWithPosition")
                return state.Data("social-ratings")[request.ToJsonString()]?.DeepClone();
            if (method == "GetUserGameData")
                return state.Data("social-players")[request.ToJsonString()]?.DeepClone();
            return null;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            return null;
        }
    }
}
