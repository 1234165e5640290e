// Stand-in of the game's auth server: answers the client's auth methods (server-method header,
// AuthRequestDto body) with an AuthResponseDto whose device auth actions ("a") give the device
// this stand-in's one user on cluster 1, whose segment address is this stand-in; the command's own
// result goes under "o". The global account (e-mail and password) that the device logs in with or
// links the user to is kept until it logs off, and the user comes as its non-guest while it is.
// Methods it does not know get an empty reply (no actions, no result).
using System.Text.Json.Nodes;

namespace GameServer
{
    public class AuthHandler
    {
        // DeviceAuthActionType values the actions use.
        private const int ReplaceClusterBlock = 1;
        private const int ReplaceClusterConnectionData = 2;
        private const int SetCurrentCluster = 10;

        private readonly State _state;
        private JsonNode _globalCredentials;

        public AuthHandler(State state)
        {
            _state = state;
        }

        public string Handle(string method, string body)
        {
            switch (method)
            {
                case "AuthenticateExtended":
                    var login = Input(body)?["ld"]?["g"];
                    if (login != null)
                        _globalCredentials = login.DeepClone();
                    return Authenticate().ToJsonString();
                case "ConnectToGlobalId":
                    // The account is made or linked unconfirmed; the device's block now has it.
                    _globalCredentials = Input(body)["c"].DeepClone();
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
                    return new JsonObject
                    {
                        ["a"] = new JsonArray(new JsonObject
                        {
                            ["t"] = ReplaceClusterConnectionData,
                            ["n"] = new JsonObject { ["h"] = ClusterHash, ["d"] = Cluster() }
                        })
                    }.ToJsonString();
                case "GetBundlesManifest":
                    return Manifest().ToJsonString();
                case "ProcessAction":
                    // SequenceAction.Proceed: the device goes on with its actions.
                    return new JsonObject { ["o"] = new JsonObject { ["s"] = 0 } }.ToJsonString();
                default:
                    return "{}";
            }
        }

        private string ClusterHash
        {
            get { return "cluster-" + State.ClusterId + "-" + _state.SegmentAddress; }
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
                ["h"] = ClusterHash,
                ["c"] = Cluster()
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
                    new JsonObject { ["t"] = ReplaceClusterBlock, ["r"] = new JsonObject { ["c"] = State.ClusterId, ["u"] = block } },
                    new JsonObject { ["t"] = SetCurrentCluster, ["c"] = new JsonObject { ["c"] = State.ClusterId } }),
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

        private static JsonNode Input(string body)
        {
            return JsonNode.Parse(body)?["o"];
        }

        private JsonObject Cluster()
        {
            return new JsonObject
            {
                ["i"] = State.ClusterId,
                ["c"] = "en",
                ["s"] = new JsonArray(_state.SegmentAddress),
                ["d"] = new JsonObject { ["p"] = 0, ["l"] = "en", ["n"] = "Local" }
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
