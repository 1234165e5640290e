// Stand-in of the game's server: the shop area (black market, VIP, gifts, bluelight, session chest,
// promotions). The black market's items and their prices come with the static data
// (static.shop.json). A bought item is answered with its listed price, which leaves the user's
// gold, and the purchase is counted in the user's black market data, as the client counts it.
// Bought experience takes the user to the level the client asks for, at that level's first points.
// A gift code of shop-gifts.json gives its gift quest, which joins the user's quests; another code
// is the account area's answer. A bluelight bonus the client takes leaves the bluelight's obtained bonuses; an item
// the client activates leaves the user's items. A promotion the client has shown is marked read.
// The session chest's rewards are the prizes of shop-chests.json in turn, one a chest, and a
// claimed chest starts the next one after that file's minutes. It computes no game rules.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Shop : IArea
    {
        private const int IsRead = 5;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            if (method != "MarkOfferRead")
                return null;
            var offers = state.GameData["po"]?["e"] as JsonArray;
            var offer = offers?.FirstOrDefault(o => (long)o["i"] == (long)request);
            if (offer != null)
                offer["s"] = IsRead;
            return new JsonObject();
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            var input = request["o"];
            switch (method)
            {
                case "BlackMarket.BuyItem":
                    return BuyItem(input, state);
                case "BlackMarket.ActivateItem":
                    return ActivateItem(input, state);
                case "BlackMarket.BuyExperience":
                    return BuyExperience((int)input, state);
                case "Gift.ApplyCode":
                    return ApplyGiftCode((string)input, state);
                case "CalculateReward":
                case "ClaimReward":
                    return SessionChest(method, state);
                case "bluelight.removebonus":
                    var bonuses = state.GameData["bl"]["d"][((long)input["i"]).ToString()]["ob"].AsArray();
                    bonuses.Remove(bonuses.FirstOrDefault(b => (int)b == (int)input["bi"]));
                    return null;
                default:
                    return null;
            }
        }

        private static JsonNode BuyItem(JsonNode input, State state)
        {
            var typeId = (int)input["i"];
            var count = (int)input["c"];
            var item = JsonNode.Parse(state.StaticDataJson)["bm"]["i"].AsArray().First(i => (int)i["i"] == typeId);
            var price = new JsonObject();
            var resources = state.GameData["a"]["r"].AsObject();
            foreach (var pair in item["p"].AsObject())
            {
                price[pair.Key] = (double)pair.Value * count;
                resources[pair.Key] = (double)resources[pair.Key] - (double)price[pair.Key];
            }

            var blackMarket = state.GameData["bm"].AsObject();
            var counts = blackMarket["c"] as JsonObject ?? (JsonObject)(blackMarket["c"] = new JsonObject());
            counts[typeId.ToString()] = ((int?)counts[typeId.ToString()] ?? 0) + count;
            return new JsonObject { ["p"] = price };
        }

        private static JsonNode ActivateItem(JsonNode input, State state)
        {
            var count = (int?)input["c"] ?? 1;
            var box = state.GameData["bm"]["bmi"]?[((int)input["i"]).ToString()];
            if (box != null)
                box["c"] = (int)box["c"] - count;
            return new JsonObject { ["a"] = count };
        }

        private static JsonNode ApplyGiftCode(string code, State state)
        {
            var gift = state.Data("shop-gifts")[code ?? string.Empty];
            if (gift == null)
                return null;
            state.GameData["qd"]["q"].AsArray().Add(gift["s"].DeepClone());
            return new JsonObject { ["q"] = gift["q"].DeepClone(), ["s"] = gift["s"].DeepClone(), ["b"] = null };
        }

        private static JsonNode SessionChest(string method, State state)
        {
            var chests = state.Data("shop-chests");
            var chest = state.GameData["ch"] as JsonObject ?? (JsonObject)(state.GameData["ch"] = new JsonObject());
            var count = (int?)chest["c"] ?? 0;
            if (method == "CalculateReward")
            {
                chest["p"] = chests["prizes"][count % chests["prizes"].AsArray().Count].DeepClone();
                return new JsonObject { ["p"] = chest["p"].DeepClone() };
            }
            chest["c"] = count + 1;
            chest["p"] = null;
            chest["t"] = Reply.Time(DateTime.UtcNow.AddMinutes((double)chests["minutes"]));
            return new JsonObject { ["n"] = chest["t"].DeepClone(), ["p"] = null };
        }

        private static JsonNode BuyExperience(int level, State state)
        {
            var experience = state.GameData["a"];
            experience["l"] = level;
            experience["x"] = (long)JsonNode.Parse(state.StaticDataJson)["ul"]["p"][level - 1];
            return new JsonObject { ["Item1"] = (double)experience["r"]["g"], ["Item2"] = (long)experience["x"] };
        }
    }
}
