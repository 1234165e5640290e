// Stand-in of the game's server: the world map area (the map's blocks and size, other players'
// sector notes, locations and towers) answered from map-world.json, and what the client sent
// before (a teleport moves the user's own position). It computes no game rules.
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
                default:
                    return null;
            }
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            return null;
        }

        private JsonObject World(State state)
        {
            return _world ?? (_world = state.Data("map-world").AsObject());
        }
    }
}
