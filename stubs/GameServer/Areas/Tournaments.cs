// Stand-in of the game's server: the ratings and tournaments area (rating tops, the alliances
// found by name, a user's own ratings, a tournament league's top) answered from
// tournaments-ratings.json; the tournaments themselves are the user's quests
// (user.tournaments.json) and the sign-in's quest definitions (signin.tournaments.json). It
// computes no game rules: the tops come as the file lists them.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Tournaments : IArea
    {
        /// <summary>
        /// The client's rating types: the alliances' run from AllianceLevel up to Tournament.
        /// </summary>
        private const int AllianceLevelRating = 10;
        private const int FirstTournamentRating = 25;

        private JsonObject _ratings;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            var ratings = _ratings ?? (_ratings = state.Data("tournaments-ratings").AsObject());
            switch (method)
            {
                case "Rating.GetTop":
                    // A page after the last item the client holds (its "u") is empty; the
                    // alliances' rating types get the alliances' top.
                    var after = (long?)request?["u"] ?? 0;
                    var top = (int)request["t"] >= AllianceLevelRating && (int)request["t"] < FirstTournamentRating ? "allianceTop" : "top";
                    return new JsonObject
                    {
                        ["t"] = after == 0 ? ratings[top].DeepClone() : new JsonArray(),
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
                case "Rating.FindAlliances":
                    // The alliances whose name holds the text the client searches for, as the
                    // alliances' level top, each with its place in the file's top.
                    var name = ((string)request["n"] ?? "").ToLowerInvariant();
                    var places = ratings["allianceTop"].AsArray()
                        .Select((item, place) => new { item, place })
                        .Where(i => ratings["alliances"].AsArray().Any(a => (long)a["i"] == (long)i.item["u"] && ((string)a["a"]).ToLowerInvariant().Contains(name)))
                        .ToList();
                    var found = new JsonObject
                    {
                        ["t"] = new JsonArray(places.Select(i => i.item.DeepClone()).ToArray()),
                        ["i"] = new JsonArray(places.Select(i => (JsonNode)i.place).ToArray())
                    };
                    return new JsonObject
                    {
                        ["t"] = new JsonObject { [AllianceLevelRating.ToString()] = found },
                        ["a"] = ratings["alliances"].DeepClone(),
                        ["o"] = ratings["users"].DeepClone()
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
