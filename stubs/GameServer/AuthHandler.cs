// Stand-in of the game's auth server: answers the client's auth methods (server-method header,
// AuthRequestDto body) with an AuthResponseDto whose device auth actions ("a") give the device
// this stand-in's one user on cluster 1, whose segment address is this stand-in; the command's own
// result goes under "o". It lists two clusters, both served by this stand-in; a login that names
// one (a move to another server) makes it the device's current one. The global account (e-mail
// and password) that the device logs in with or links the user to is kept until it logs off, and
// the user comes as its non-guest while it is; linking an existing account asks the user first.
// Methods it does not know get an empty reply (no actions, no result).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class AuthHandler
    {
        // DeviceAuthActionType values the actions use.
        private const int ReplaceClusterBlock = 1;
        private const int ReplaceClusterConnectionData = 2;
        private const int SetCurrentCluster = 10;
        private const int AskQuestion = 20;

        private const int LinkOption = 1;

        private readonly State _state;
        private JsonNode _globalCredentials;
        private int _clusterId = State.ClusterId;

        public AuthHandler(State state)
        {
            _state = state;
        }

        public string Handle(string method, string body)
        {
            switch (method)
            {
                case "AuthenticateExtended":
                    var login = Input(body)?["ld"];
                    if (login?["g"] != null)
                        _globalCredentials = login["g"].DeepClone();
                    if (login?["c"] != null)
                        _clusterId = (int)login["c"];
                    return Authenticate().ToJsonString();
                case "ConnectToGlobalId":
                    // An existing account is linked once the user has answered the question
                    // (sent back with the action results); "cancel" refuses. A new account is made
                    // at once. Either comes unconfirmed, the device's block now having it.
                    var request = JsonNode.Parse(body);
                    var answer = (request["r"] as JsonArray)?.Select(r => r?["q"]?["s"]).FirstOrDefault(a => a != null);
                    if ((bool?)request["o"]["n"] != true && answer == null)
                        return LinkQuestion((string)request["o"]["c"]["e"]).ToJsonString();
                    if (answer != null && (int)answer != LinkOption)
                        return new JsonObject { ["f"] = new JsonObject { ["c"] = 0, ["m"] = "Linking cancelled" } }.ToJsonString();
                    _globalCredentials = request["o"]["c"].DeepClone();
                    var linked = Authenticate();
                    linked["a"].AsArray().RemoveAt(1);
                    linked["o"] = new JsonObject { ["c"] = false };
                    return linked.ToJsonString();
                case "Logoff":
                    _globalCredentials = null;
                    return "{}";
                case "GetActionLinkExt":
                    return new JsonObject { ["o"] = "http://" + _state.SegmentAddress + "/account?action=" + (int)Input(body)["a"] }.ToJsonString();
                case "GetClustersInfo":
                    var clusters = new JsonArray();
                    foreach (var id in new[] { State.ClusterId, State.ClusterId + 1 })
                        clusters.Add(new JsonObject
                        {
                            ["t"] = ReplaceClusterConnectionData,
                            ["n"] = new JsonObject { ["h"] = ClusterHash(id), ["d"] = Cluster(id) }
                        });
                    return new JsonObject { ["a"] = clusters }.ToJsonString();
                case "GetBundlesManifest":
                    return Manifest().ToJsonString();
                case "ProcessAction":
                    // SequenceAction.Proceed: the device goes on with its actions.
                    return new JsonObject { ["o"] = new JsonObject { ["s"] = 0 } }.ToJsonString();
                default:
                    return "{}";
            }
        }

        private string ClusterHash(int id)
        {
            return "cluster-" + id + "-" + _state.SegmentAddress;
        }

        /// <summary>
        /// The cluster block with the user as the device's guest, the current cluster, and the
        /// game auth key and seed the game server then checks.
        /// </summary>
        private JsonObject Authenticate()
        {
            var block = new JsonObject
            {
                ["g"] = new JsonObject { ["c"] = new JsonObject { ["i"] = _state.UserId, ["a"] = _state.DeviceAuthKey } },
                ["h"] = ClusterHash(_clusterId),
                ["c"] = Cluster(_clusterId)
            };
            if (_globalCredentials != null)
                block["n"] = new JsonObject
                {
                    ["c"] = new JsonObject { ["i"] = _state.UserId, ["a"] = _state.DeviceAuthKey },
                    ["g"] = _globalCredentials.DeepClone()
                };
            JsonNode socialData;
            lock (_state.Sync)
                socialData = _state.User["s"].DeepClone();

            return new JsonObject
            {
                ["a"] = new JsonArray(
                    new JsonObject { ["t"] = ReplaceClusterBlock, ["r"] = new JsonObject { ["c"] = _clusterId, ["u"] = block } },
                    new JsonObject { ["t"] = SetCurrentCluster, ["c"] = new JsonObject { ["c"] = _clusterId } }),
                ["o"] = new JsonObject
                {
                    ["s"] = new JsonObject
                    {
                        ["sd"] = socialData,
                        ["a"] = _state.GameAuthKey,
                        ["s"] = _state.GameAuthSeed,
                        ["sc"] = false
                    }
                }
            };
        }

        /// <summary>
        /// The question whether to link the device's user to the account: link or cancel, the
        /// answer sent back.
        /// </summary>
        private static JsonObject LinkQuestion(string email)
        {
            Func<int, string, JsonObject> option = (id, text) => new JsonObject
            {
                ["i"] = id,
                ["r"] = true,
                ["t"] = new JsonObject { ["t"] = new JsonObject { ["c"] = text } }
            };
            return new JsonObject
            {
                ["a"] = new JsonArray(new JsonObject
                {
                    ["t"] = AskQuestion,
                    ["q"] = new JsonObject
                    {
                        ["i"] = 1,
                        ["t"] = new JsonObject { ["t"] = new JsonObject { ["c"] = "Link this game to " + email + "?" } },
                        ["o"] = new JsonArray(option(LinkOption, "Link"), option(LinkOption + 1, "Cancel"))
                    }
                })
            };
        }

        private static JsonNode Input(string body)
        {
            return JsonNode.Parse(body)?["o"];
        }

        private JsonObject Cluster(int id)
        {
            return new JsonObject
            {
                ["i"] = id,
                ["c"] = "en",
                ["s"] = new JsonArray(_state.SegmentAddress),
                ["d"] = new JsonObject { ["p"] = 0, ["l"] = "en", ["n"] = id == State.ClusterId ? "Local" : "Local " + id }
            };
        }

        /// <summary>
        /// ManifestDto with an empty bundles manifest: no bundle to load.
        /// </summary>
        private JsonObject Manifest()
        {
            var manifest = new JsonObject
            {
                ["v"] = "1",
                ["m"] = new JsonObject
                {
                    ["u"] = "http://" + _state.SegmentAddress + "/bundles",
                    ["s"] = string.Empty,
                    ["b"] = new JsonArray(),
                    ["r"] = new JsonArray(),
                    ["o"] = new JsonArray()
                }
            }.ToJsonString();

            return new JsonObject
            {
                ["d"] = new JsonObject { ["s"] = string.Empty },
                ["m"] = manifest,
                ["h"] = Reply.Md5(manifest)
            };
        }
    }
}
