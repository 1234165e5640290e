// Stand-in of the game's server: the ratings and tournaments area (rating tops, a user's own
// ratings, a tournament league's top) answered from tournaments-ratings.json; the tournaments
// themselves are the user's quests (user.tournaments.json) and the sign-in's quest definitions
// (signin.tournaments.json). It computes no game rules: the tops come as the file lists them.
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Tournaments : IArea
    {
        private JsonObject _ratings;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            var ratings = _ratings ?? (_ratings = state.Data("tournaments-ratings").AsObject());
            switch (method)
            {
                case "Rating.GetTop":
                    // A page after the last item the client holds (its "u") is empty.
                    var after = (long?)request?["u"] ?? 0;
                    return new JsonObject
                    {
                        ["t"] = after == 0 ? ratings["top"].DeepClone() : new JsonArray(),
                        ["u"] = ratings["users"].DeepClone(),
                        ["a"] = ratings["alliances"].DeepClone()
                    };
                case "Rating.GetUsersTournamentRating":
                    // A tournament league's top, under the league's rating id (the tournament's
                    // prototype id and the league).
                    var league = (long)request["i"] * 100 + (long)request["l"];
                    return new JsonObject
                    {
                        ["t"] = new JsonObject { [league.ToString()] = new JsonObject { ["t"] = ratings["top"].DeepClone() } },
                        ["u"] = ratings["users"].DeepClone(),
                        ["a"] = ratings["alliances"].DeepClone()
                    };
                case "Rating.GetUserRatingsWithPosition":
                    return ratings["own"].DeepClone();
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
