// Stand-in of the game's server: the alliance area. The user's own alliance and the others it
// knows (alliance-alliances.json: each alliance's note, rating and game data, its city's location
// and note, and the notes of their members) are kept in memory; an alliance command keeps what the
// client sends in its alliance's game data and moves its revision on, so that the next refresh
// gives it back. The user's own membership is user.alliance.json (the game data's "aa"), the
// static alliance data static.alliance.json, the sign-in's alliance note and feature parameters
// signin.alliance.json. It computes no game rules: the client's own code decides.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Alliance : IArea
    {
        private const int Leader = 10;
        private const int Deputy = 20;
        private const int Recruit = 80;
        private const int Trainee = 90;
        private const int BonusActive = 2;
        private const int BonusApplied = 3;

        private JsonObject _data;
        private bool _userChanged;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            var data = _data ?? (_data = state.Data("alliance-alliances").AsObject());
            switch (method)
            {
                case "LeaveAlliance":
                    return Leave(Find((long)request), state);
                case "CancelDeleteAlliance":
                    var deleted = Find((long)request)["d"].AsObject();
                    deleted["d"] = false;
                    deleted.Remove("e");
                    Changed(Find((long)request));
                    return new JsonObject();
                case "Alliance.AddRequest":
                    var requested = Find((long)request["a"]);
                    var date = Reply.Time(DateTime.UtcNow);
                    requested["d"]["m"]["c"].AsArray().Add(new JsonObject { ["i"] = state.UserId, ["d"] = date });
                    var sent = new JsonObject { ["i"] = request["a"].DeepClone(), ["d"] = date };
                    state.GameData["aa"]["a"].AsArray().Add(sent.DeepClone());
                    Changed(requested);
                    return new JsonObject { ["r"] = sent };
                case "Alliance.JoinAcademy":
                    var academy = Find((long)request["i"]);
                    academy["d"]["m"]["m"].AsArray().Add(new JsonObject { ["u"] = state.UserId, ["r"] = Trainee, ["s"] = new JsonObject { ["d"] = Reply.Time(DateTime.UtcNow), ["s"] = 0 }, ["j"] = Reply.Time(DateTime.UtcNow) });
                    var membership = state.GameData["aa"].AsObject();
                    membership["i"] = academy["note"]["i"].DeepClone();
                    membership["r"] = Trainee;
                    membership["t"] = true;
                    Changed(academy);
                    // The user changed outside a user edit: its revision moves on, and its next
                    // request gets the whole game data, the one way the client learns it.
                    state.Revision++;
                    _userChanged = true;
                    return new JsonObject();
                case "AllianceMission.SetUserAllianceMissionState":
                    foreach (var mission in state.GameData["aa"]["ms"].AsArray().Where(m => (long)m["a"] == (long)request["a"] && (long)m["m"] == (long)request["m"]))
                        mission["s"] = request["s"].DeepClone();
                    return new JsonObject();
                case "Alliance.RespondJoinAcademy":
                    state.GameData["cd"]["ja"] = Reply.Time(DateTime.UtcNow);
                    return new JsonObject();
                case "GetAlliance":
                    return Found((long)request, (alliance, id) => new JsonObject
                    {
                        ["i"] = id,
                        ["n"] = alliance["note"]["a"].DeepClone(),
                        ["d"] = alliance["d"].DeepClone(),
                        ["u"] = UserNotes(alliance),
                        ["p"] = alliance["p"].DeepClone(),
                        ["v"] = alliance["v"].DeepClone()
                    });
                case "VisitAlliance":
                    return Found((long)request, (alliance, id) => new JsonObject
                    {
                        ["i"] = id,
                        ["n"] = alliance["note"]["a"].DeepClone(),
                        ["d"] = alliance["d"].DeepClone(),
                        ["p"] = alliance["p"].DeepClone(),
                        ["v"] = alliance["v"].DeepClone(),
                        ["w"] = new JsonArray()
                    });
                case "Alliance.FindAppropriateAlliances":
                    var ownId = (long?)state.GameData["aa"]["i"];
                    var found = data["alliances"].AsArray().Where(a => (long)a["note"]["i"] != ownId)
                        .Skip((int)request["f"]).Take((int)request["c"]).ToList();
                    return new JsonObject
                    {
                        ["a"] = new JsonArray(found.Select(a => (JsonNode)new JsonObject
                        {
                            ["i"] = a["note"]["i"].DeepClone(),
                            ["s"] = a["note"]["g"].DeepClone(),
                            ["f"] = (int)a["d"]["m"]["l"] - a["d"]["m"]["m"].AsArray().Count,
                            ["n"] = a["d"]["m"]["n"].DeepClone(),
                            ["e"] = a["d"]["n"]["e"].DeepClone(),
                            ["v"] = a["d"]["n"]["u"].DeepClone(),
                            ["a"] = a["d"]["m"]["a"].DeepClone(),
                            ["r"] = a["p"].DeepClone(),
                            ["g"] = a["d"]["m"]["r"].DeepClone()
                        }).ToArray()),
                        ["n"] = new JsonArray(found.Select(a => a["note"].DeepClone()).ToArray())
                    };
                case "GetAllianceNotes":
                    var notes = Notes(request as JsonArray);
                    return notes.Count == 0 ? null : notes;
                case "UserNoteManager.GetNotes":
                    var users = UserNotes(request["u"] as JsonArray);
                    var alliances = Notes(request["a"] as JsonArray);
                    var cities = CityNotes(request["l"] as JsonArray);
                    return users.Count + alliances.Count + cities.Count == 0 ? null : new JsonObject { ["u"] = users, ["a"] = alliances, ["l"] = cities };
                case "GetOwnLocations":
                    // The alliance's towers the client asks for; the other locations are not this area's.
                    var wanted = request["l"].AsArray().Select(i => (long)i).ToList();
                    var towers = data["alliances"].AsArray().SelectMany(a => a["towers"]?.AsArray() ?? new JsonArray())
                        .Where(t => wanted.Contains((long)t["i"])).Select(t => t.DeepClone()).ToArray();
                    return towers.Length == 0 ? null : new JsonObject { ["l"] = new JsonArray(towers), ["u"] = new JsonArray() };
                case "GetLocationNotes":
                    var known = CityNotes(request["i"] as JsonArray);
                    return known.Count == 0 ? null : known;
                case "AllianceTactics.GetNextPageAlliancesInTournamentRating":
                    // The tournament's one league of alliances, ordered by points; a later page is empty.
                    var page = (int)request["l"] == 1 && request["a"] == null ? data["tacticsRating"].AsArray().Select(r => r.DeepClone()).ToArray() : new JsonNode[0];
                    return new JsonObject
                    {
                        ["t"] = new JsonArray(page),
                        ["a"] = Notes(new JsonArray(page.Select(r => r["u"].DeepClone()).ToArray())),
                        ["o"] = new JsonArray()
                    };
                case "AllianceTactics.ApplyEffects":
                    // The effects go to the alliance's note for the tournament's bonus days, and
                    // to the own alliance's tactics data, which its members read.
                    var target = Find((long)request["a"]);
                    if (!(target["note"]["te"] is JsonArray effects))
                        target["note"]["te"] = effects = new JsonArray();
                    var ownEffects = (long)request["a"] == (long?)state.GameData["aa"]["i"] ? target["d"]["td"]["e"].AsArray() : null;
                    foreach (var effect in request["e"].AsArray())
                    {
                        var applied = new JsonObject
                        {
                            ["e"] = effect.DeepClone(), ["t"] = request["t"].DeepClone(), ["a"] = state.GameData["aa"]["i"].DeepClone(),
                            ["f"] = Reply.Time(DateTime.UtcNow), ["d"] = target["note"]["tb"][0]["e"].DeepClone()
                        };
                        effects.Add(applied);
                        ownEffects?.Add(applied.DeepClone());
                    }
                    Changed(target);
                    return new JsonObject();
                case "GetAllianceCity":
                    return Found((long)request["c"], (alliance, id) => alliance["city"]?.DeepClone());
            }
            var dto = request as JsonObject;
            if (dto == null || !dto.ContainsKey("i") || !dto.ContainsKey("r"))
                return null;
            var own = Find((long)dto["i"]);
            if (own == null)
                return null;
            // The game data comes along when the client's revision was behind before the command.
            var behind = (long)dto["r"] < (long)own["d"]["r"];
            var reply = Command(method, dto["o"], own, state);
            if (reply == null && method != "Alliance.Refresh")
                return null;
            var answer = new JsonObject { ["e"] = State.RefreshTimeoutMs, ["f"] = State.RefreshUserNoteTimeoutMs };
            if (behind)
            {
                answer["n"] = own["note"]["a"].DeepClone();
                answer["d"] = own["d"].DeepClone();
            }
            if (reply is JsonObject value && value.Count > 0)
                answer["o"] = value;
            return answer;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            if (_userChanged)
            {
                request["j"] = true;
                _userChanged = false;
            }
            var input = request["o"];
            _data = _data ?? state.Data("alliance-alliances").AsObject();
            switch (method)
            {
                case "CreateAlliance":
                    var id = _data["alliances"].AsArray().Max(a => (long)a["note"]["i"]) + 1;
                    var now = Reply.Time(DateTime.UtcNow);
                    var note = new JsonObject
                    {
                        ["i"] = id, ["g"] = 0, ["v"] = 1L, ["o"] = state.UserId, ["a"] = input["n"].DeepClone(), ["f"] = input["f"].DeepClone(),
                        ["m"] = 1, ["l"] = 20, ["n"] = 1, ["u"] = 1, ["s"] = input["s"].DeepClone(), ["y"] = new JsonObject { ["e"] = false, ["u"] = 0 }, ["b"] = now
                    };
                    _data["alliances"].AsArray().Add(new JsonObject
                    {
                        ["note"] = note.DeepClone(), ["p"] = 0, ["v"] = 0,
                        ["d"] = new JsonObject
                        {
                            ["r"] = 1L, ["d"] = false, ["c"] = false, ["b"] = now,
                            ["a"] = new JsonObject { ["s"] = input["s"].DeepClone(), ["d"] = "", ["e"] = "", ["f"] = input["f"].DeepClone() },
                            ["m"] = new JsonObject
                            {
                                ["m"] = new JsonArray(new JsonObject { ["u"] = state.UserId, ["r"] = Leader, ["c"] = true, ["d"] = true, ["s"] = new JsonObject { ["d"] = now, ["s"] = 0 }, ["j"] = now }),
                                ["l"] = 20, ["n"] = true, ["a"] = 1, ["c"] = new JsonArray(), ["i"] = new JsonArray(), ["d"] = new JsonObject()
                            },
                            ["x"] = new JsonObject { ["s"] = new JsonArray() }, ["w"] = new JsonObject { ["k"] = new JsonArray(), ["r"] = new JsonArray() },
                            ["t"] = new JsonObject { ["t"] = new JsonArray(), ["l"] = new JsonObject(), ["p"] = new JsonArray(), ["ts"] = new JsonArray() },
                            ["h"] = new JsonObject { ["l"] = true, ["a"] = new JsonArray() }, ["n"] = new JsonObject { ["e"] = false, ["u"] = 0 },
                            ["p"] = new JsonObject { ["p"] = StaticAlliance(state)["rp"].DeepClone() }
                        }
                    });
                    var created = state.GameData["aa"].AsObject();
                    created["i"] = id;
                    created["r"] = Leader;
                    return new JsonObject { ["i"] = id, ["n"] = note };
                case "Alliance.DeclineInvitation":
                    Remove(state.GameData["aa"]["n"].AsArray(), i => (long)i["i"] == (long)input);
                    Remove(Find((long)input)["d"]["m"]["i"].AsArray(), i => (long)i["u"] == state.UserId);
                    break;
                case "Alliance.AcceptInvitation":
                    // The user joins the inviting alliance as a recruit; its other invitations stay.
                    var inviting = Find((long)input);
                    Remove(state.GameData["aa"]["n"].AsArray(), i => (long)i["i"] == (long)input);
                    Remove(inviting["d"]["m"]["i"].AsArray(), i => (long)i["u"] == state.UserId);
                    inviting["d"]["m"]["m"].AsArray().Add(new JsonObject { ["u"] = state.UserId, ["r"] = Recruit, ["s"] = new JsonObject { ["d"] = Reply.Time(DateTime.UtcNow), ["s"] = 0 }, ["j"] = Reply.Time(DateTime.UtcNow) });
                    var joined = state.GameData["aa"].AsObject();
                    joined["i"] = inviting["note"]["i"].DeepClone();
                    joined["r"] = Recruit;
                    Changed(inviting);
                    break;
                case "Alliance.CancelRequest":
                    Remove(state.GameData["aa"]["a"].AsArray(), r => (long)r["i"] == (long)input);
                    Remove(Find((long)input)["d"]["m"]["c"].AsArray(), r => (long)r["i"] == state.UserId);
                    break;
                case "AllianceHelp.AddRequest":
                    // The request goes to the alliance's list; the user's own keeps its personal id.
                    // Requested resources are kept as requested, nothing sent or arrived yet.
                    var help = Find((long)state.GameData["aa"]["i"]);
                    var requestId = help["d"]["f"]["r"].AsArray().Select(r => (long)r["i"]).DefaultIfEmpty(0).Max() + 1;
                    var asked = input["r"] == null ? null : new JsonObject { ["r"] = input["r"].DeepClone(), ["u"] = new JsonObject(), ["c"] = new JsonObject() };
                    help["d"]["f"]["r"].AsArray().Add(new JsonObject
                    {
                        ["i"] = requestId, ["u"] = state.UserId, ["t"] = input["t"].DeepClone(), ["s"] = input["s"].DeepClone(),
                        ["c"] = Reply.Time(DateTime.UtcNow), ["n"] = 0, ["r"] = new JsonArray(), ["o"] = asked
                    });
                    var own = state.GameData["aa"]["ah"].AsObject();
                    own["r"].AsArray().Add(new JsonObject
                    {
                        ["i"] = requestId, ["p"] = input["p"].DeepClone(), ["t"] = input["t"].DeepClone(), ["st"] = 1, ["im"] = input["i"].DeepClone(),
                        ["s"] = input["s"].DeepClone(), ["c"] = Reply.Time(DateTime.UtcNow), ["r"] = new JsonArray(), ["o"] = asked?.DeepClone()
                    });
                    own["n"] = (long)input["p"] + 1;
                    Changed(help);
                    return new JsonObject { ["i"] = requestId };
                case "AllianceAchievement.ApplyBonus":
                    var achievement = state.GameData["pd"]["ex"].AsArray().First(a => (int)a["t"] == (int)input);
                    foreach (var level in achievement["i"].AsObject().Select(l => l.Value).Where(l => (int)l["b"] == BonusActive))
                    {
                        level["b"] = BonusApplied;
                        level["u"] = state.GameData["aa"]["i"].DeepClone();
                    }
                    break;
                case "RenameCity":
                    var named = Find((long)state.GameData["aa"]["i"]);
                    named["city"]["g"]["n"] = input["n"].DeepClone();
                    named["cityNote"]["a"] = input["n"].DeepClone();
                    City(named);
                    return new JsonObject { ["p"] = StaticCity(state)["p"].DeepClone() };
                case "BuyTechPoints":
                    // The city gets the points the technology's next level costs, paid in the user's gold.
                    var city = Find((long)state.GameData["aa"]["i"]);
                    var technology = StaticCity(state)["t"].AsArray().First(t => (int)t["i"] == (int)input["t"]);
                    var researched = city["city"]["g"]["cd"]["td"]["t"].AsArray().Where(t => (int)t["i"] == (int)input["t"]).Select(t => (int)t["c"]["l"]).FirstOrDefault();
                    var points = city["d"]["i"]["s"].AsObject();
                    var bought = (double)technology["c"][researched]["t"] - (double)points["p"];
                    points["p"] = (double)technology["c"][researched]["t"];
                    Changed(city);
                    return new JsonObject { ["g"] = bought * (double)StaticCity(state)["h"] };
                case "TeleportCity":
                    // The city moves; the teleport the user had is spent.
                    var moved = Find((long)state.GameData["aa"]["i"]);
                    moved["city"]["g"]["m"] = input["p"].DeepClone();
                    moved["cityNote"]["m"] = input["p"].DeepClone();
                    moved["city"]["g"]["cd"]["m"] = Reply.Time(DateTime.UtcNow);
                    City(moved);
                    state.GameData["bm"]["bmi"].AsObject().Remove("13000");
                    return new JsonObject { ["i"] = 13000 };
                case "Alliance.Rename":
                    var alliance = Find((long)input["i"]);
                    alliance["note"]["a"] = input["n"].DeepClone();
                    alliance["note"]["s"] = input["s"].DeepClone();
                    alliance["d"]["a"]["s"] = input["s"].DeepClone();
                    Changed(alliance);
                    break;
                case "Alliance.Extend":
                    var extension = StaticAlliance(state)["e"].AsArray().First(e => (int)e["i"] == (int)input["i"]);
                    Find((long)input["a"])["d"]["m"]["l"] = extension["l"].DeepClone();
                    Changed(Find((long)input["a"]));
                    break;
            }
            return null;
        }

        private static JsonObject StaticCity(State state)
        {
            return JsonNode.Parse(state.StaticDataJson)["ac"].AsObject();
        }

        /// <summary>
        /// The alliance's city changed: its location's revision moves on.
        /// </summary>
        private static void City(JsonObject alliance)
        {
            alliance["city"]["g"]["r"] = (long)alliance["city"]["g"]["r"] + 1;
            alliance["cityNote"]["v"] = (long)alliance["cityNote"]["v"] + 1;
        }

        private static JsonObject StaticAlliance(State state)
        {
            return JsonNode.Parse(state.StaticDataJson)["al"].AsObject();
        }

        /// <summary>
        /// An alliance command on the user's own alliance: keeps what it sends in the alliance's
        /// game data and gives its own result ("o"), an empty object when none; null when the
        /// method is not one of them.
        /// </summary>
        private JsonNode Command(string method, JsonNode input, JsonObject alliance, State state)
        {
            var gameData = alliance["d"].AsObject();
            var membership = gameData["m"].AsObject();
            var members = membership["m"].AsArray();
            switch (method)
            {
                case "Alliance.Refresh":
                    return null;
                case "Alliance.RemoveFromAlliance":
                    Remove(members, m => (long)m["u"] == (long)input);
                    break;
                case "Alliance.ChangeRank":
                    foreach (var member in members.Where(m => (long)m["u"] == (long)input["u"]))
                        member["r"] = input["r"].DeepClone();
                    if ((int)input["r"] == Leader)
                        foreach (var member in members.Where(m => (long)m["u"] == state.UserId))
                        {
                            member["r"] = Deputy;
                            state.GameData["aa"]["r"] = Deputy;
                        }
                    break;
                case "Alliance.SavePermissions":
                    gameData["p"] = new JsonObject { ["p"] = input["p"].DeepClone() };
                    break;
                case "Alliance.AcceptRequest":
                    var requested = new JsonObject { ["u"] = input.DeepClone(), ["r"] = Recruit, ["s"] = new JsonObject { ["d"] = Reply.Time(DateTime.UtcNow), ["s"] = 0 }, ["j"] = Reply.Time(DateTime.UtcNow) };
                    Remove(membership["c"].AsArray(), r => (long)r["i"] == (long)input);
                    members.Add(requested);
                    Changed(alliance);
                    return requested.DeepClone();
                case "Alliance.DeclineRequest":
                    Remove(membership["c"].AsArray(), r => (long)r["i"] == (long)input);
                    break;
                case "Alliance.DeclineAllRequests":
                    membership["c"] = new JsonArray();
                    break;
                case "Alliance.CancelInvitation":
                    Remove(membership["i"].AsArray(), i => (long)i["u"] == (long)input);
                    break;
                case "Alliance.InviteUser":
                    // The invitation is kept with the alliance's; the answer gives it back.
                    var invitation = new JsonObject { ["u"] = input.DeepClone(), ["i"] = state.UserId, ["d"] = Reply.Time(DateTime.UtcNow) };
                    membership["i"].AsArray().Add(invitation);
                    Changed(alliance);
                    return new JsonObject { ["i"] = invitation.DeepClone() };
                case "Alliance.UpdateSettings":
                    var appearance = gameData["a"].AsObject();
                    if (input["d"] != null)
                        appearance["d"] = input["d"].DeepClone();
                    if (input["e"] != null)
                        appearance["e"] = input["e"].DeepClone();
                    if (input["r"] != null)
                        membership["r"] = input["r"].DeepClone();
                    membership["n"] = input["n"].DeepClone();
                    if (input["l"] != null)
                        membership["a"] = input["l"].DeepClone();
                    if (input["a"] != null)
                        gameData["n"] = input["a"].DeepClone();
                    break;
                case "Alliance.SendMessage":
                    // The day's count of the sender's rank; the text and its ranks kept beside.
                    var leader = (int?)members.First(m => (long)m["u"] == state.UserId)["r"] == Leader;
                    var sent = gameData["y"] as JsonObject ?? new JsonObject { ["l"] = 0, ["d"] = 0 };
                    sent["t"] = Reply.Time(DateTime.UtcNow);
                    sent[leader ? "l" : "d"] = (int)sent[leader ? "l" : "d"] + 1;
                    gameData["y"] = sent;
                    Messages(alliance).Add(input.DeepClone());
                    Changed(alliance);
                    return new JsonObject { ["l"] = sent["l"].DeepClone(), ["d"] = sent["d"].DeepClone() };
                case "UpgradeCity":
                    // The upgrade runs from now for the next level's hours, paid from the city's cash.
                    var city = alliance["city"]["g"]["cd"].AsObject();
                    var next = StaticCity(state)["c"][(int)city["l"]];
                    var cash = gameData["i"]["s"].AsObject();
                    cash["c"] = (double)cash["c"] - (double)next["c"];
                    city["us"] = Reply.Time(DateTime.UtcNow);
                    city["uf"] = Reply.Time(DateTime.UtcNow.AddHours((double)next["t"]));
                    gameData["i"]["g"] = true;
                    City(alliance);
                    Changed(alliance);
                    return cash.DeepClone();
                case "AllianceManager.SetChatRoom":
                    ChatRooms(gameData)[input["r"].ToString()] = input["s"].DeepClone();
                    break;
                case "AllianceManager.RemoveChatRoom":
                    ChatRooms(gameData).Remove(input["r"].ToString());
                    break;
                case "SetMembersPermittedToReturnTowerTroops":
                    gameData["t"]["p"] = input.DeepClone();
                    break;
                case "SetMembersPermittedToReturnTowerTroopsFromSlots":
                    gameData["t"]["ts"] = input.DeepClone();
                    break;
                default:
                    return null;
            }
            Changed(alliance);
            return new JsonObject();
        }

        /// <summary>
        /// The leader leaving starts the alliance's deletion (a day on); any other member leaves it.
        /// </summary>
        private static JsonNode Leave(JsonObject alliance, State state)
        {
            var membership = state.GameData["aa"].AsObject();
            var time = DateTime.UtcNow;
            if ((int?)membership["r"] == Leader)
            {
                time = time.AddDays(1);
                alliance["d"]["d"] = true;
                alliance["d"]["e"] = Reply.Time(time);
            }
            else
            {
                Remove(alliance["d"]["m"]["m"].AsArray(), m => (long)m["u"] == state.UserId);
                membership["o"] = membership["i"].DeepClone();
                membership["i"] = null;
                membership["r"] = null;
            }
            Changed(alliance);
            return new JsonObject { ["t"] = Reply.Time(time) };
        }

        /// <summary>
        /// The alliance's broadcast messages as the client sent them (text and ranks).
        /// </summary>
        private static JsonArray Messages(JsonObject alliance)
        {
            if (!(alliance["messages"] is JsonArray messages))
                alliance["messages"] = messages = new JsonArray();
            return messages;
        }

        /// <summary>
        /// The alliance's chat rooms (its game data's "q"), by room id, as the client sent them.
        /// </summary>
        private static JsonObject ChatRooms(JsonObject gameData)
        {
            if (!(gameData["q"] is JsonObject chat))
                gameData["q"] = chat = new JsonObject();
            if (!(chat["r"] is JsonObject rooms))
                chat["r"] = rooms = new JsonObject();
            return rooms;
        }

        private static void Remove(JsonArray list, Func<JsonNode, bool> which)
        {
            foreach (var item in list.Where(which).ToList())
                list.Remove(item);
        }

        private static void Changed(JsonObject alliance)
        {
            alliance["d"]["r"] = (long)alliance["d"]["r"] + 1;
            alliance["note"]["v"] = (long)alliance["note"]["v"] + 1;
        }

        private JsonNode Found(long id, Func<JsonObject, long, JsonNode> answer)
        {
            var alliance = Find(id);
            return alliance == null ? null : answer(alliance, id);
        }

        private JsonObject Find(long id)
        {
            return _data["alliances"].AsArray().Select(a => a.AsObject()).FirstOrDefault(a => (long)a["note"]["i"] == id);
        }

        private JsonArray Notes(JsonArray ids)
        {
            var wanted = ids == null ? new long[0] : ids.Select(i => (long)i).ToArray();
            return new JsonArray(_data["alliances"].AsArray()
                .Where(a => wanted.Contains((long)a["note"]["i"])).Select(a => a["note"].DeepClone()).ToArray());
        }

        /// <summary>
        /// The notes of the alliances' cities and towers.
        /// </summary>
        private JsonArray CityNotes(JsonArray ids)
        {
            var wanted = ids == null ? new long[0] : ids.Select(i => (long)i).ToArray();
            return new JsonArray(_data["alliances"].AsArray()
                .SelectMany(a => new[] { a["cityNote"] }.Concat(a["towerNotes"]?.AsArray() ?? new JsonArray()))
                .Where(c => c != null && wanted.Contains((long)c["i"])).Select(c => c.DeepClone()).ToArray());
        }

        private JsonArray UserNotes(JsonArray ids)
        {
            var wanted = ids == null ? new long[0] : ids.Select(i => (long)i).ToArray();
            return new JsonArray(_data["users"].AsArray()
                .Where(u => wanted.Contains((long)u["i"])).Select(u => u.DeepClone()).ToArray());
        }

        private JsonArray UserNotes(JsonObject alliance)
        {
            var membership = alliance["d"]["m"];
            var ids = membership["m"].AsArray().Select(m => m["u"])
                .Concat(membership["c"].AsArray().Select(r => r["i"]))
                .Concat(membership["i"].AsArray().Select(i => i["u"]))
                .Select(i => JsonValue.Create((long)i)).ToArray();
            return UserNotes(new JsonArray(ids));
        }
    }
}
