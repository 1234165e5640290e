// Stand-in of the game's server: the city and troops area (the sector's buildings, technologies
// and troops bought, boosted, cancelled, repaired; troops sent and healed; resources converted;
// external buildings upgraded; marches recalled or brought home at once). It keeps what the client
// sends in the user's game data and answers with the ids, prices and times the client reads: prices
// and durations are looked up in the static data (the level bought, the job type; an instant return
// priced by the hour as the client prices it), times are the ones the client sent where it sends them.
// It computes no game rules.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class City : IArea
    {
        public JsonNode Answer(string method, JsonNode request, State state)
        {
            return null;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            var input = request["o"] as JsonObject;
            switch (method)
            {
                case "Buy":
                    return Buy(input, state);
                case "BuyBoost":
                    return new JsonObject { ["r"] = input["p"]?.DeepClone() ?? new JsonObject() };
                case "CancelBuy":
                    return CancelBuy(input, state);
                case "RepairBuilding":
                    return Repair(input, state);
                case "SendUnit":
                    return SendUnit(input, state);
                case "CancelUnit":
                    CancelUnit(request, state);
                    return null;
                case "UnitReturnInstantly":
                    return ReturnInstantly(input, state);
                case "StartHealing":
                    return StartHealing(input, state);
                case "StartConversionJob":
                    return StartConversion(input, state);
                case "UpgradeExternalBuilding":
                    return UpgradeExternal(input, state);
                case "SceneManager.ResetBuildingCompleted":
                    // The building's completion mark, seen: kept cleared.
                    state.GameData["sd"]["s"]["o"].AsArray().First(o => (long)o["i"] == (long)input["i"])["gi"]["b"] = false;
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// BuyCmd.Output: the object's id (a new one for a new object), the price of the level
        /// bought, the start and finish the client set; the object is kept.
        /// </summary>
        private static JsonObject Buy(JsonObject input, State state)
        {
            var so = input["o"].DeepClone().AsObject();
            var type = Type(state, (int)so["t"]);
            var level = (int?)so["c"]?["l"] ?? 0;
            var count = (int?)so["ti"]?["c"] ?? 1;
            var levels = type?["si"]?["lc"] as JsonArray;
            var price = levels != null && level < levels.Count ? levels[level]["p"].DeepClone().AsObject() : new JsonObject();
            foreach (var resource in price.ToList())
                price[resource.Key] = (double)resource.Value * count;

            var start = so["c"]?["s"]?.DeepClone() ?? Reply.Time(DateTime.UtcNow);
            var finish = so["c"]?["f"]?.DeepClone();
            if (so["ti"] != null && levels != null)
                finish = Reply.Time(DateTime.UtcNow.AddSeconds((double)levels[0]["c"] * count));

            if ((long)so["i"] <= 0)
                so["i"] = NewId(state);
            if (so["bi"] != null)
                Keep(state.GameData["sd"]["s"]["o"].AsArray(), so);
            if (so["tci"] != null)
                Keep(state.GameData["hd"]["tl"].AsArray(), so);

            return new JsonObject
            {
                ["i"] = (long)so["i"],
                ["p"] = price,
                ["c"] = 0,
                ["t"] = start,
                ["f"] = finish,
                ["g"] = new JsonArray()
            };
        }

        /// <summary>
        /// CancelBuy.Output: what was paid for the level comes back; the object leaves the kept
        /// ones when it was a new one.
        /// </summary>
        private static JsonObject CancelBuy(JsonObject input, State state)
        {
            var objects = Type(state, (int)input["t"])?["ci"] != null ? state.GameData["hd"]["tl"].AsArray() : state.GameData["sd"]["s"]["o"].AsArray();
            var so = objects.FirstOrDefault(o => (long)o["i"] == (long)input["i"]);
            var level = (int?)so?["c"]?["l"] ?? 0;
            var levels = Type(state, (int)input["t"])?["si"]?["lc"] as JsonArray;
            if (so != null && level == 0)
                objects.Remove(so);
            return new JsonObject
            {
                ["c"] = levels != null && level < levels.Count ? levels[level]["p"].DeepClone() : new JsonObject(),
                ["b"] = 0
            };
        }

        /// <summary>
        /// RepairBuildingCmd.Output: the repair starts now and takes the static data's repair
        /// time of the building's level.
        /// </summary>
        private static JsonObject Repair(JsonObject input, State state)
        {
            var so = state.GameData["sd"]["s"]["o"].AsArray().First(o => (long)o["i"] == (long)input["i"]);
            var level = (int)so["c"]["l"];
            var now = DateTime.UtcNow;
            var seconds = (double?)Type(state, (int)so["t"])["bi"]["lc"][level - 1]["t"] ?? 0;
            so["bi"]["b"] = false;
            return new JsonObject { ["s"] = Reply.Time(now), ["f"] = Reply.Time(now.AddSeconds(seconds)) };
        }

        /// <summary>
        /// UnitSendCmd's Unit: the troops the client sent, leaving now and arriving after the
        /// static data's bunker unit time ("bu"), the one travel time the stand-in knows; kept
        /// with the user's units. A bunker order (7) whose troops the user's bunker unit holds
        /// takes them out of the bunker (which goes when empty): the unit moves back to the sector.
        /// </summary>
        private static JsonObject SendUnit(JsonObject input, State state)
        {
            var world = state.GameData["wd"].AsObject();
            var bunker = Bunker(world, state);
            var back = bunker != null && (int?)input["ti"]?["o"] == 7 &&
                       input["ti"]["t"]["t"].AsObject().All(t => ((long?)bunker["pt"]["t"]["t"][t.Key] ?? 0) >= (long)t.Value);
            if (back)
            {
                var troops = bunker["pt"]["t"]["t"].AsObject();
                foreach (var sent in input["ti"]["t"]["t"].AsObject())
                    troops[sent.Key] = (long)troops[sent.Key] - (long)sent.Value;
                if (troops.All(t => (long)t.Value == 0))
                    world["u"].AsArray().Remove(bunker);
            }
            var id = ((long?)world["i"] ?? 0) + 1;
            world["i"] = id;
            var now = DateTime.UtcNow;
            var travel = TimeSpan.Parse((string)JsonNode.Parse(state.StaticDataJson)["bu"] ?? "00:01:00");
            var unit = new JsonObject
            {
                ["i"] = id,
                ["o"] = input["o"]?.DeepClone(),
                ["t"] = input["t"]?.DeepClone(),
                ["u"] = input["u"]?.DeepClone(),
                [back ? "sb" : "sf"] = new JsonObject { ["d"] = Reply.Time(now), ["a"] = Reply.Time(now + travel), ["o"] = travel.ToString() },
                ["pt"] = input["ti"]?.DeepClone(),
                ["pd"] = input["di"]?.DeepClone()
            };
            world["u"].AsArray().Add(unit.DeepClone());
            return unit;
        }

        /// <summary>
        /// UnitCancelCmd: the march turns back now and comes back in as long as it had marched,
        /// the item given for the recall is spent; the client takes both from the whole user.
        /// </summary>
        private static void CancelUnit(JsonObject request, State state)
        {
            var input = request["o"];
            var unit = state.GameData["wd"]["u"].AsArray().First(u => (long)u["i"] == (long)input["i"]).AsObject();
            var now = DateTime.UtcNow;
            var marched = now - Reply.ReadTime(unit["sf"]["d"]);
            unit.Remove("sf");
            unit["sb"] = new JsonObject { ["d"] = Reply.Time(now), ["a"] = Reply.Time(now + marched), ["o"] = marched.ToString() };
            var item = state.GameData["bm"]["bmi"]?[((int?)input["b"])?.ToString() ?? string.Empty];
            if (item != null)
                item["c"] = (int)item["c"] - 1;
            request["j"] = true;
        }

        /// <summary>
        /// UnitReturnInstantlyCmd.Output: the price the client works out (the static data's price
        /// per hour, "ur", times the hours left, rounded up), taken from the user's resources, and
        /// the arrival now, when the unit coming back arrives.
        /// </summary>
        private static JsonObject ReturnInstantly(JsonObject input, State state)
        {
            var unit = state.GameData["wd"]["u"].AsArray().First(u => (long)u["i"] == (long)input["i"]);
            var now = DateTime.UtcNow;
            var hours = Math.Ceiling((Reply.ReadTime(unit["sb"]["a"]) - now).TotalHours);
            var price = new JsonObject();
            var resources = state.GameData["a"]["r"].AsObject();
            foreach (var pair in JsonNode.Parse(state.StaticDataJson)["ur"].AsObject())
            {
                price[pair.Key] = (double)pair.Value * hours;
                resources[pair.Key] = (double)resources[pair.Key] - (double)price[pair.Key];
            }
            unit["sb"]["a"] = Reply.Time(now);
            return new JsonObject { ["p"] = price, ["a"] = Reply.Time(now) };
        }

        /// <summary>
        /// The user's unit stationed in the bunker, once the user's bunker marches that have
        /// arrived are in it, as the client merges them (the first arrived stays as the bunker
        /// unit when there is none).
        /// </summary>
        private static JsonObject Bunker(JsonObject world, State state)
        {
            var units = world["u"].AsArray();
            Func<JsonNode, bool> own = u => (int?)u["pt"]?["o"] == 7 && (long)u["o"] == state.UserId && (long)u["t"] == state.UserId;
            var bunker = units.FirstOrDefault(u => u["ss"] != null && own(u)) as JsonObject;
            foreach (var march in units.Where(u => u["sf"] != null && own(u) && Reply.ReadTime(u["sf"]["a"]) <= DateTime.UtcNow).ToList())
            {
                if (bunker == null)
                {
                    bunker = march.AsObject();
                    bunker.Remove("sf");
                    bunker["ss"] = new JsonObject();
                    continue;
                }
                var troops = bunker["pt"]["t"]["t"].AsObject();
                foreach (var arrived in march["pt"]["t"]["t"].AsObject())
                    troops[arrived.Key] = ((long?)troops[arrived.Key] ?? 0) + (long)arrived.Value;
                units.Remove(march);
            }
            return bunker;
        }

        /// <summary>
        /// StartHealingCmd.Output: the healing started now, for the troops' training time in the
        /// static data, kept with the user's healings (unless it is instant).
        /// </summary>
        private static JsonObject StartHealing(JsonObject input, State state)
        {
            if ((bool?)input["i"] == true)
                return new JsonObject();
            var troops = state.GameData["td"].AsObject();
            var id = (long?)troops["i"] ?? 1;
            troops["i"] = id + 1;
            var seconds = input["t"]["t"].AsObject().Sum(t => (double)Type(state, int.Parse(t.Key))["si"]["lc"][0]["c"] * (long)t.Value);
            var now = DateTime.UtcNow;
            var healing = new JsonObject
            {
                ["i"] = id,
                ["t"] = input["t"].DeepClone(),
                ["c"] = new JsonObject { ["l"] = 0, ["s"] = Reply.Time(now), ["f"] = Reply.Time(now.AddSeconds(seconds)) }
            };
            (troops["h"] as JsonArray ?? (JsonArray)(troops["h"] = new JsonArray())).Add(healing.DeepClone());
            return new JsonObject { ["t"] = healing };
        }

        /// <summary>
        /// StartResourceConversionJobCmd.Output: the job type's price in the static data, times the
        /// scale the client asked; a job with a duration starts now and ends after it.
        /// </summary>
        private static JsonObject StartConversion(JsonObject input, State state)
        {
            var type = JsonNode.Parse(state.StaticDataJson)["rc"]["t"].AsArray().First(t => (int)t["i"] == (int)input["i"]);
            var scale = (int?)input["f"] ?? 1;
            var price = type["c"].DeepClone().AsObject();
            foreach (var resource in price.ToList())
                price[resource.Key] = (double)resource.Value * scale;
            var now = DateTime.UtcNow;
            var hours = (double?)type["d"] ?? 0;
            var job = new JsonObject
            {
                ["i"] = 1,
                ["t"] = type["i"].DeepClone(),
                ["s"] = Reply.Time(now),
                ["f"] = Reply.Time(now.AddHours(hours)),
                ["c"] = price.DeepClone(),
                ["o"] = type["o"].DeepClone(),
                ["r"] = type["t"].DeepClone()
            };
            return new JsonObject { ["j"] = hours > 0 ? job : null, ["p"] = price };
        }

        /// <summary>
        /// UpgradeExternalBuildingCmd.Output: the price of the building's next level in the static
        /// data; its construction starts now and takes that level's minutes. The building is kept.
        /// </summary>
        private static JsonObject UpgradeExternal(JsonObject input, State state)
        {
            var building = state.GameData["es"]["b"]["b"].AsArray().First(b => (int)b["i"] == (int)input["i"]);
            var level = (int?)building["c"]?["l"] ?? 0;
            var type = JsonNode.Parse(state.StaticDataJson)["es"]["b"].AsArray().First(t => (int)t["t"] == (int)building["t"]);
            var next = type["l"][level];
            var now = DateTime.UtcNow;
            building["c"] = new JsonObject { ["l"] = level, ["s"] = Reply.Time(now), ["f"] = Reply.Time(now.AddMinutes((double)next["c"])) };
            return new JsonObject { ["p"] = next["p"].DeepClone(), ["b"] = building.DeepClone() };
        }

        /// <summary>
        /// The static data's scene object type.
        /// </summary>
        private static JsonObject Type(State state, int id)
        {
            return JsonNode.Parse(state.StaticDataJson)["t"].AsArray().FirstOrDefault(t => (int)t["i"] == id) as JsonObject;
        }

        private static long NewId(State state)
        {
            var objects = state.GameData["sd"]["s"]["o"].AsArray().Concat(state.GameData["hd"]["tl"].AsArray());
            return objects.Select(o => (long)o["i"]).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Puts the object in the list in place of the one with its id, or adds it.
        /// </summary>
        private static void Keep(JsonArray objects, JsonObject so)
        {
            var old = objects.FirstOrDefault(o => (long)o["i"] == (long)so["i"]);
            if (old != null)
                objects[objects.IndexOf(old)] = so;
            else
                objects.Add(so);
        }
    }
}
