// Stand-in of the game's server: the hero's area (the hero's inventory, character, skills, gems,
// wisdom skills, the dragon and the owned black market items). It keeps in the user's game data
// what the client sends (an item's new slot, a chosen character, a new name...) and answers
// with the data files' values (user.hero.json, static.hero.json, signin.hero.json); it computes
// no game rules.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Hero : IArea
    {
        public JsonNode Answer(string method, JsonNode request, State state)
        {
            return null;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            var gameData = state.GameData;
            var input = request["o"];
            var inventory = gameData["vn"].AsObject();
            var gems = gameData["ed"].AsObject();
            var dragon = gameData["dr"].AsObject();
            switch (method)
            {
                case "Inventory.Reorder":
                    foreach (var pair in input["s"].AsObject())
                        SetSlot(inventory, long.Parse(pair.Key), (int)pair.Value);
                    return null;
                case "Inventory.MoveItemToActiveSlot":
                case "Inventory.MoveItemFromActiveSlot":
                case "Inventory.MoveItemToStorageSlot":
                    SetSlot(inventory, (long)input["i"], (int)input["s"]);
                    return null;
                case "Inventory.SwapItems":
                    var first = Item(inventory, (long)input["f"])["ri"].AsObject();
                    var second = Item(inventory, (long)input["s"])["ri"].AsObject();
                    var slot = first["s"]?.DeepClone();
                    first["s"] = second["s"]?.DeepClone();
                    second["s"] = slot;
                    return null;
                case "Inventory.UnsealItem":
                    var sealedItem = Item(inventory, (long)input);
                    sealedItem["ri"]["e"] = false;
                    return new JsonObject { ["i"] = sealedItem.DeepClone() };
                case "Inventory.RemoveItem":
                    inventory["it"].AsObject().Remove(((long)input).ToString());
                    return null;
                case "Inventory.UpgradeItem":
                case "Inventory.PowderItem":
                    StartItemWork(state, inventory, (long)input, method == "Inventory.PowderItem");
                    return null;
                case "Inventory.BuyStorageSlots":
                    return BuyStorageSlot(state, inventory);
                case "ActivateGem":
                    var gem = TakeGem(gems, "g", (long)input["g"]);
                    gem["ge"]["s"] = (int)input["s"];
                    gems["a"].AsArray().Add(gem);
                    return null;
                case "RemoveGem":
                    var removed = TakeGem(gems, "a", (long)input["g"]);
                    removed["ge"]["s"] = -1;
                    gems["g"].AsArray().Add(removed);
                    UseItem(gameData, (int)input["i"]);
                    return null;
                case "BreakGem":
                    // Extracted free, as the client offers it for low gems.
                    var broken = TakeGem(gems, "a", (long)input["i"]);
                    broken["ge"]["s"] = -1;
                    gems["g"].AsArray().Add(broken);
                    return null;
                case "UpgradeGem":
                    var merged = input["g"].AsArray().Select(id => TakeGem(gems, "g", (long)id)).ToList();
                    gems["g"].AsArray().Add(NewGem(gems, (int)merged[0]["t"], (int)merged[0]["c"]["l"] + 1));
                    return new JsonObject { ["g"] = gems["g"].DeepClone() };
                case "BlackMarket.ActivateItem":
                    return OpenGemChest(state, gems, (int)input["i"]);
                case "ImproveSkill":
                    return new JsonObject { ["s"] = ImproveSkill(state, (int)input["i"]) };
                case "DiscardPoints":
                    return DiscardPoints(state, input["i"].AsObject());
                case "RenameDragon":
                    dragon["n"] = input["n"]?.DeepClone();
                    dragon["l"] = (int)(dragon["l"] ?? 0) + 1;
                    return null;
                case "Dragon.SaveAbilities":
                    var selected = new JsonObject();
                    foreach (var id in input["i"].AsArray())
                        selected[((int)id).ToString()] = (int)dragon["a"].AsArray().First(a => (int)a["t"] == (int)id)["c"]["l"];
                    dragon["q"] = selected;
                    return null;
                case "Dragon.ActivateAbilities":
                    // Active for the hour the client's settings give by default; no effects come back.
                    dragon["t"] = Reply.Time(System.DateTime.UtcNow.AddHours(1));
                    dragon["c"] = (int)(dragon["c"] ?? 0) + 1;
                    return new JsonObject { ["s"] = new JsonArray(), ["t"] = new JsonObject(), ["r"] = new JsonObject() };
                case "Dragon.RefreshMonster":
                    // The next monster's hits come from its data file (hero-monster.json).
                    dragon["o"] = state.Data("hero-monster");
                    dragon["w"] = (int)dragon["w"] + 1;
                    return new JsonObject { ["s"] = dragon["o"].DeepClone(), ["m"] = (int)dragon["w"], ["j"] = null };
                case "Dragon.ImproveAbility":
                    return new JsonObject { ["s"] = ImproveAbility(state, dragon, (int)input["i"]) };
                case "Dragon.CancelImproveAbility":
                    return CancelImproveAbility(state, dragon, (int)input["a"]);
                case "SetRaceAndGender":
                case "SetRaceAndGenderEx":
                    gameData["ap"]["r"] = (int)(input is JsonObject ex ? ex["c"] : input);
                    UseItem(gameData, 902);
                    return null;
            }
            return null;
        }

        /// <summary>
        /// A point goes into the skill's research, for its level's listed time.
        /// </summary>
        private static JsonNode ImproveSkill(State state, int typeId)
        {
            var skills = state.GameData["sa"].AsObject();
            var skill = skills["s"].AsArray().FirstOrDefault(s => (int)s["t"] == typeId);
            if (skill == null)
                skills["s"].AsArray().Add(skill = new JsonObject { ["t"] = typeId, ["c"] = new JsonObject { ["l"] = 0 } });
            skills["p"] = (int)skills["p"] - 1;
            var level = (int)skill["c"]["l"] + 1;
            var type = StaticData(state)["sk"]["s"].AsArray().First(s => (int)s["i"] == typeId);
            var now = System.DateTime.UtcNow;
            skill["c"]["s"] = Reply.Time(now);
            skill["c"]["f"] = Reply.Time(now.AddSeconds((double)type["l"][level - 1]["t"]));
            return skill.DeepClone();
        }

        /// <summary>
        /// The points the client takes back return to the pool, at the price of this attempt.
        /// </summary>
        private static JsonObject DiscardPoints(State state, JsonObject pointsBySkill)
        {
            var skills = state.GameData["sa"].AsObject();
            foreach (var pair in pointsBySkill)
            {
                var skill = skills["s"].AsArray().First(s => (int)s["t"] == int.Parse(pair.Key));
                skill["c"]["l"] = (int)skill["c"]["l"] - (int)pair.Value;
                skills["p"] = (int)skills["p"] + (int)pair.Value;
            }
            var prices = StaticData(state)["sk"]["d"].AsArray();
            var attempt = (int)skills["d"];
            var price = prices[System.Math.Min(attempt, prices.Count - 1)];
            skills["d"] = attempt + 1;
            Pay(state.GameData["a"].AsObject(), price);
            return new JsonObject { ["p"] = price.DeepClone() };
        }

        /// <summary>
        /// The ability's next level goes into research, for its listed time and points.
        /// </summary>
        private static JsonNode ImproveAbility(State state, JsonObject dragon, int typeId)
        {
            var ability = dragon["a"].AsArray().FirstOrDefault(a => (int)a["t"] == typeId);
            if (ability == null)
                dragon["a"].AsArray().Add(ability = new JsonObject { ["t"] = typeId, ["c"] = new JsonObject { ["l"] = 0 } });
            var type = StaticData(state)["da"]["s"].AsArray().First(a => (int)a["i"] == typeId);
            var levelInfo = type["l"][(int)ability["c"]["l"]];
            dragon["p"] = Number(dragon["p"]) - Number(levelInfo["i"]["p"]);
            Subtract(dragon["d"].AsObject(), levelInfo["i"]["d"]);
            var now = System.DateTime.UtcNow;
            ability["c"]["s"] = Reply.Time(now);
            ability["c"]["f"] = Reply.Time(now.AddSeconds(Number(levelInfo["s"])));
            return ability.DeepClone();
        }

        /// <summary>
        /// The research stops (an ability researched for the first time leaves) and the price it
        /// took comes back as the compensation.
        /// </summary>
        private static JsonNode CancelImproveAbility(State state, JsonObject dragon, int typeId)
        {
            var ability = dragon["a"].AsArray().First(a => (int)a["t"] == typeId);
            var level = (int)ability["c"]["l"];
            var price = StaticData(state)["da"]["s"].AsArray().First(a => (int)a["i"] == typeId)["l"][level]["i"];
            if (level == 0)
                dragon["a"].AsArray().Remove(ability);
            ability["c"].AsObject().Remove("s");
            ability["c"].AsObject().Remove("f");
            dragon["p"] = Number(dragon["p"]) + Number(price["p"]);
            foreach (var pair in price["d"].AsObject())
                dragon["d"][pair.Key] = Number(dragon["d"][pair.Key]) + Number(pair.Value);
            return new JsonObject { ["c"] = 0, ["o"] = price.DeepClone() };
        }

        private static JsonObject TakeGem(JsonObject gems, string list, long id)
        {
            var gem = gems[list].AsArray().First(g => (long)g["i"] == id);
            gems[list].AsArray().Remove(gem);
            return gem.AsObject();
        }

        private static JsonObject NewGem(JsonObject gems, int typeId, int level)
        {
            var id = (long)gems["n"];
            gems["n"] = id + 1;
            return new JsonObject { ["i"] = id, ["t"] = typeId, ["c"] = new JsonObject { ["l"] = level }, ["ge"] = new JsonObject { ["s"] = -1 } };
        }

        /// <summary>
        /// A gem chest gives the gems of its data file (hero-chest.json); other items are not
        /// this area's.
        /// </summary>
        private static JsonObject OpenGemChest(State state, JsonObject gems, int chestId)
        {
            if (chestId < 400 || chestId > 411)
                return null;
            UseItem(state.GameData, chestId);
            var found = new JsonArray();
            foreach (var gem in state.Data("hero-chest").AsArray())
            {
                var added = NewGem(gems, (int)gem["t"], (int)gem["l"]);
                gems["g"].AsArray().Add(added);
                found.Add(added.DeepClone());
            }
            return new JsonObject { ["c"] = new JsonObject { ["g"] = found } };
        }

        /// <summary>
        /// One of the owned black market items is used up.
        /// </summary>
        private static void UseItem(JsonObject gameData, int typeId)
        {
            var box = gameData["bm"]["bmi"][typeId.ToString()];
            box["c"] = (int)box["c"] - 1;
        }

        private static JsonObject Item(JsonObject inventory, long id)
        {
            return inventory["it"][id.ToString()].AsObject();
        }

        private static void SetSlot(JsonObject inventory, long itemId, int slotId)
        {
            Item(inventory, itemId)["ri"]["s"] = slotId;
        }

        /// <summary>
        /// The item's next level's listed time starts (and its dust is paid for an upgrade).
        /// </summary>
        private static void StartItemWork(State state, JsonObject inventory, long itemId, bool powder)
        {
            var item = Item(inventory, itemId);
            var level = (int)item["c"]["l"];
            var type = StaticData(state)["t"].AsArray().First(t => (int)t["i"] == (int)item["t"]);
            var next = type["si"]["lc"][level];
            if (!powder)
                inventory["d"] = Number(inventory["d"]) - Number(next["u"]);
            var now = System.DateTime.UtcNow;
            item["c"]["s"] = Reply.Time(now);
            item["c"]["f"] = Reply.Time(now.AddSeconds(Number(next[powder ? "d" : "c"])));
            item["c"]["d"] = powder;
        }

        /// <summary>
        /// The first locked slot opens, at its listed price.
        /// </summary>
        private static JsonObject BuyStorageSlot(State state, JsonObject inventory)
        {
            var slot = inventory["sl"].AsObject().Select(p => p.Value.AsObject()).First(s => (bool?)s["l"] == true);
            var id = (int)slot["i"];
            slot["l"] = false;
            inventory["u"] = id;
            var price = StaticData(state)["in"]["is"].AsArray().First(s => (int)s["i"] == id)["p"];
            var account = state.GameData["a"].AsObject();
            Pay(account, price);
            return new JsonObject { ["a"] = account.DeepClone(), ["s"] = new JsonArray(id) };
        }

        private static void Pay(JsonObject account, JsonNode price)
        {
            Subtract(account["r"].AsObject(), price);
        }

        private static void Subtract(JsonObject resources, JsonNode price)
        {
            foreach (var pair in price.AsObject())
                resources[pair.Key] = Number(resources[pair.Key]) - Number(pair.Value);
        }

        private static double Number(JsonNode value)
        {
            return value == null ? 0 : double.Parse(value.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static JsonNode StaticData(State state)
        {
            return JsonNode.Parse(state.StaticDataJson);
        }
    }
}
