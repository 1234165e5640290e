// Stand-in of the game's server: the world map area (the map's blocks and size, other players'
// sector notes, locations and towers, the radar's locations) answered from map-world.json; the
// battle reports the client reads are kept read, a teleport keeps the place the client chose; the
// resources and antigen the client sends an alliance tower are answered as taken (the towers are
// the alliance area's data, which a later read gives as they were). It computes no game rules.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Map : IArea
    {
        private JsonObject _world;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            var world = World(state);
            switch (method)
            {
                case "GetMap":
                    return new JsonObject
                    {
                        ["n"] = world["users"].DeepClone(),
                        ["l"] = world["locations"].DeepClone(),
                        ["a"] = world["alliances"].DeepClone()
                    };
                case "GetTowersMap":
                    return new JsonObject
                    {
                        ["l"] = new JsonArray(world["locations"].AsArray().Where(l => l["t"] != null || l["l"] != null).Select(l => l.DeepClone()).ToArray()),
                        ["a"] = world["alliances"].DeepClone()
                    };
                case "GetRadarLocations":
                    return new JsonObject
                    {
                        ["l"] = new JsonArray(world["locations"].AsArray().Where(l => l["n"] != null).Select(l => l.DeepClone()).ToArray()),
                        ["n"] = world["users"].DeepClone()
                    };
                case "GetMapSize":
                case "GetTowersMapSize":
                    return new JsonObject { ["m"] = world["size"].DeepClone() };
                case "SendAntigen":
                    return new JsonObject
                    {
                        ["t"] = new JsonObject
                        {
                            ["u"] = state.UserId, ["d"] = Reply.Time(DateTime.UtcNow),
                            ["a"] = request["a"].DeepClone(), ["s"] = request["s"].DeepClone(), ["t"] = request["d"].DeepClone()
                        }
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A teleport's place is kept; the messages the client has read (a battle report opened)
        /// are kept read.
        /// </summary>
        public JsonNode Edit(string method, JsonObject request, State state)
        {
            if (method == "TeleportV2")
                return Teleport(request["o"], state.GameData);
            // A tower or its fortification takes all the resources the client sends.
            if (method == "ContributeResources" || method == "ContributeFortificationResources")
                return request["o"]["r"].DeepClone();
            var read = request["m"] as JsonArray;
            var messages = state.GameData["md"]?["m"] as JsonArray;
            if (read != null && messages != null)
                foreach (var message in messages.Where(m => read.Any(id => (long)id == (long)m["h"]["i"])))
                    message["h"]["r"] = true;
            return null;
        }

        /// <summary>
        /// The sector moves to the place the client chose, as the client itself records it: moving
        /// there, its teleport item spent.
        /// </summary>
        private static JsonNode Teleport(JsonNode input, JsonObject gameData)
        {
            var item = gameData["bm"]?["bmi"]?[(bool?)input?["r"] == true ? "1701" : "1700"];
            if (item != null)
                item["c"] = (int)item["c"] - 1;
            var target = input?["p"];
            if (target == null)
                return new JsonObject();
            gameData["map2"] = target.DeepClone();
            gameData["ms"] = 1;
            return new JsonObject { ["p"] = target.DeepClone() };
        }

        private JsonObject World(State state)
        {
            return _world ?? (_world = state.Data("map-world").AsObject());
        }
    }
}
