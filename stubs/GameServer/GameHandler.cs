// Stand-in of the game's game server segment (/segment.ashx): checks the request's sign-code and
// sign-in headers as the client makes them, and answers signed. SignIn2 gives the SignInResultDto2
// (the user with its game data, and the static data unless the client keeps it); PostSignIn an empty
// result. Any other method is answered by the envelope its body shows: a RequestDto (user-edit
// commands, AutoRefresh) gets a ResponseDto with the revision and the server time, the whole game
// data too when the client asks for a full refresh; a MessagesDto gets no messages; an
// AllianceRequestDto the refresh timeouts; a plain command an empty result (an empty list where the
// client reads a list). Each area of the game (Areas/*.cs, an IArea each) first answers the
// commands that are its own, from its data files and what the client sent before. No game rules.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class GameHandler
    {
        /// <summary>
        /// Plain commands whose result the client reads as a list.
        /// </summary>
        private static readonly HashSet<string> ListResults = new HashSet<string>
        {
            "GetAllianceNotes", "GetLocationNotes", "Rating.GetPrizes2"
        };

        private readonly State _state;
        private readonly List<IArea> _areas;

        public GameHandler(State state)
        {
            _state = state;
            _areas = typeof(IArea).Assembly.GetTypes()
                .Where(t => typeof(IArea).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t => (IArea)Activator.CreateInstance(t))
                .ToList();
        }

        public string Handle(string method, NameValueCollection headers, string body)
        {
            var userId = headers["signin-userId"];
            var authKey = headers["signin-authKey"];
            var seed = method + userId + authKey;

            if (!string.Equals(headers["sign-code"], Reply.Md5(Reply.RequestSignaturePreSeed + body + seed), StringComparison.OrdinalIgnoreCase))
                return Reply.Fault("Invalid request signature");
            if (userId != _state.SocialId || authKey != _state.GameAuthKey)
                return Reply.Fault("Not authenticated");

            return Reply.Sign(Answer(method, headers, body), seed);
        }

        private string Answer(string method, NameValueCollection headers, string body)
        {
            if (method == "SignIn2")
                return SignIn(headers["locale-name"] ?? "en", body);
            if (method == "PostSignIn")
                return "{}";

            JsonNode request = null;
            try
            {
                request = JsonNode.Parse(body);
            }
            catch (JsonException)
            {
            }
            var dto = request as JsonObject;

            if (dto != null && dto.ContainsKey("r") && dto.ContainsKey("t") && dto.ContainsKey("j"))
                return UserEdit(method, dto);
            lock (_state.Sync)
                foreach (var area in _areas)
                {
                    var answer = area.Answer(method, request, _state);
                    if (answer != null)
                        return answer.ToJsonString();
                }
            if (dto != null && dto.ContainsKey("cr") && dto.ContainsKey("mr"))
                return "[]";
            if (dto != null && dto.ContainsKey("i") && dto.ContainsKey("r") && dto.Count == (dto.ContainsKey("o") ? 3 : 2))
                return new JsonObject { ["e"] = State.RefreshTimeoutMs, ["f"] = State.RefreshUserNoteTimeoutMs }.ToJsonString();
            return ListResults.Contains(method) ? "[]" : "{}";
        }

        /// <summary>
        /// The static data comes along unless the client names its hash among those it keeps.
        /// </summary>
        private string SignIn(string locale, string body)
        {
            var known = (JsonNode.Parse(body) as JsonObject)?["h"] as JsonArray;
            var staticKnown = known != null && known.Any(h => (string)h == _state.StaticDataHash);

            string user;
            string note;
            lock (_state.Sync)
            {
                _state.SessionId = Guid.NewGuid().ToString("N");
                user = _state.User.ToJsonString();
                note = OwnNote().ToJsonString();
            }

            var result = new JsonObject
            {
                ["a"] = new JsonArray(_state.SegmentAddress),
                ["w"] = _state.SegmentAddress + "/content",
                ["k"] = _state.SessionId,
                ["c"] = locale,
                ["s"] = _state.StaticDataHash,
                ["i"] = 0,
                ["t"] = Reply.Time(DateTime.UtcNow),
                ["e"] = State.RefreshTimeoutMs,
                ["auto"] = true,
                ["u"] = JsonNode.Parse(user),
                ["f"] = new JsonArray(),
                ["o"] = new JsonArray(JsonNode.Parse(note)),
                ["lv"] = 0,
                ["gi"] = 1,
                ["gc"] = "local"
            };
            // The lists the client reads without a null check (SignInParameters...) come empty.
            foreach (var list in new[] { "z", "lm", "l", "y", "q", "asd", "usd", "up", "j", "ctl", "trp", "uge" })
                result[list] = new JsonArray();
            result["rp"] = new JsonObject();
            // The areas' own sign-in lists (signin.<area>.json: the quests' definitions...) are merged in.
            foreach (var file in Directory.GetFiles(_state.Directory, "signin.*.json").OrderBy(f => f, StringComparer.Ordinal))
                State.Merge(result, JsonNode.Parse(File.ReadAllText(file)).AsObject());
            return new JsonObject { ["l"] = result, ["s"] = staticKnown ? null : JsonNode.Parse(_state.StaticDataJson) }.ToJsonString();
        }

        /// <summary>
        /// The user's own note, as other players' notes come (UserNote).
        /// </summary>
        private JsonObject OwnNote()
        {
            var gameData = _state.GameData;
            return new JsonObject
            {
                ["i"] = _state.UserId,
                ["v"] = _state.Revision,
                ["s"] = _state.SocialId,
                ["r"] = gameData["cd"]["r"].DeepClone(),
                ["l"] = gameData["a"]["l"].DeepClone(),
                ["a"] = gameData["sd"]["i"].DeepClone(),
                ["u"] = gameData["sd"]["a"].DeepClone()
            };
        }

        /// <summary>
        /// Keeps the settings the client sends with the request; each command but AutoRefresh moves
        /// the revision on.
        /// </summary>
        private string UserEdit(string method, JsonObject request)
        {
            lock (_state.Sync)
            {
                var gameData = _state.GameData;
                if (request["s"] != null)
                    gameData["s"] = request["s"].DeepClone();
                if (request["w"] != null)
                    gameData["z"] = request["w"].DeepClone();
                if (method != "AutoRefresh")
                    _state.Revision++;
                JsonNode result = null;
                foreach (var area in _areas)
                    result = result ?? area.Edit(method, request, _state);

                var reply = new JsonObject
                {
                    ["e"] = State.RefreshTimeoutMs,
                    ["f"] = State.RefreshUserNoteTimeoutMs,
                    ["t"] = Reply.Time(DateTime.UtcNow),
                    ["v"] = _state.Revision
                };
                if (result != null)
                    reply["o"] = result;
                if ((bool?)request["j"] == true)
                    reply["g"] = gameData.DeepClone();
                return reply.ToJsonString();
            }
        }
    }
}
