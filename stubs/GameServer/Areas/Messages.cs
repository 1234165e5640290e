// Stand-in of the game's server: the messages area (mail, contacts, chat, news). The user's mail,
// black list, contacts and unread news are in its game data (user.messages.json); the news, the
// chat's room sizes and the notes of the players the user knows (which come with the sign-in too)
// in signin.messages.json, and the chat rooms' first lines in messages-chat.json. It keeps
// what the client sends: the mail it read or removed, the news it read, its notes on contacts and
// the chat lines it posts. It computes no game rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Areas
{
    public class Messages : IArea
    {
        private const long ChatSessionId = 1;

        private JsonObject _chatRooms;

        public JsonNode Answer(string method, JsonNode request, State state)
        {
            switch (method)
            {
                case "Messages.GetConversations":
                case "Messages.GetConversation":
                    Keep(request.AsObject(), state);
                    var withUser = (long?)request["o"]?["u"];
                    return new JsonArray(state.GameData["md"]["m"].AsArray()
                        .Where(m => (int)m["b"]["t"] == 10 && (withUser == null || (long?)m["b"]["f"] == withUser || (long?)m["b"]["o"] == withUser))
                        .Select(m => m.DeepClone()).ToArray());
                // Only the notes of the players it holds; other players are left to the other areas.
                case "UserNoteManager.GetNotes":
                    var notes = Notes(request["u"], state);
                    return notes.Count == 0 ? null : new JsonObject { ["u"] = notes, ["a"] = new JsonArray(), ["l"] = new JsonArray() };
                case "GetUserNotes":
                    var userNotes = Notes(request["u"], state);
                    return userNotes.Count == 0 ? null : new JsonObject { ["z"] = userNotes };
                case "GetBanInfo":
                    return new JsonObject { ["r"] = new JsonObject() };
                case "ChatSendMessage":
                    var room = Rooms(state)[(string)request["r"]] as JsonArray;
                    if (room == null)
                        Rooms(state)[(string)request["r"]] = room = new JsonArray();
                    room.Add(new JsonObject
                    {
                        ["i"] = Rooms(state).SelectMany(r => r.Value.AsArray()).Select(m => (long)m["i"]).DefaultIfEmpty(0).Max() + 1,
                        ["t"] = Reply.Time(DateTime.UtcNow),
                        ["u"] = state.UserId,
                        ["s"] = State.ClusterId,
                        ["n"] = (string)state.GameData["sd"]["i"],
                        ["m"] = (string)request["m"]
                    });
                    return new JsonObject { ["s"] = true };
            }
            return null;
        }

        public JsonNode Edit(string method, JsonObject request, State state)
        {
            Keep(request, state);
            var gameData = state.GameData;
            if (request["y"] is JsonArray readNews)
                foreach (var id in readNews.Select(i => (int)i))
                    Remove(gameData["gm"].AsObject(), "u", m => (int)m == id);
            if (request["k"] is JsonArray favorites)
                foreach (var favorite in favorites)
                {
                    var userId = (long)favorite["u"];
                    Remove(gameData["ku"].AsObject(), "k", f => (long)f["u"] == userId);
                    // Removed (-1) takes the note off.
                    if ((int)favorite["t"] != -1)
                        gameData["ku"]["k"].AsArray().Add(favorite.DeepClone());
                }
            if (method == "AutoRefresh" && request["o"]?["c"] is JsonObject chat)
                return new JsonObject { ["c"] = ChatRefresh(chat, state) };
            return null;
        }

        /// <summary>
        /// The mail the client read ("m", "mr") or removed ("z", "cr": conversations by user).
        /// </summary>
        private static void Keep(JsonObject request, State state)
        {
            var mail = state.GameData["md"].AsObject();
            foreach (var id in Ids(request["m"]))
                foreach (var message in mail["m"].AsArray().Where(m => (long)m["h"]["i"] == id))
                    message["h"]["r"] = true;
            foreach (var id in Ids(request["mr"]))
                foreach (var message in mail["m"].AsArray().Where(m => (long?)m["b"]["f"] == id))
                    message["h"]["r"] = true;
            foreach (var id in Ids(request["z"]))
                Remove(mail, "m", m => (long)m["h"]["i"] == id);
            foreach (var id in Ids(request["cr"]))
                Remove(mail, "m", m => (long?)m["b"]["f"] == id || (long?)m["b"]["o"] == id);
        }

        private static IEnumerable<long> Ids(JsonNode list)
        {
            return list is JsonArray ids ? ids.Select(i => (long)i).ToList() : Enumerable.Empty<long>();
        }

        private static void Remove(JsonObject owner, string list, Func<JsonNode, bool> which)
        {
            if (owner[list] == null)
                owner[list] = new JsonArray();
            foreach (var item in owner[list].AsArray().Where(which).ToList())
                owner[list].AsArray().Remove(item);
        }

        private static JsonArray Notes(JsonNode userIds, State state)
        {
            var ids = Ids(userIds).ToList();
            return new JsonArray(state.Data("signin.messages")["o"].AsArray().Where(n => ids.Contains((long)n["i"])).Select(n => n.DeepClone()).ToArray());
        }

        private JsonObject Rooms(State state)
        {
            return _chatRooms ?? (_chatRooms = state.Data("messages-chat").AsObject());
        }

        /// <summary>
        /// The lines of the asked rooms past the one the client knows (all of them in a new session).
        /// </summary>
        private JsonObject ChatRefresh(JsonObject chat, State state)
        {
            var known = (long?)chat["s"] == ChatSessionId ? (long?)chat["i"] ?? 0 : 0;
            var updates = new JsonArray();
            long last = known;
            foreach (var roomId in (chat["r"] as JsonArray ?? new JsonArray()).Select(r => (string)r))
            {
                var lines = (Rooms(state)[roomId] as JsonArray ?? new JsonArray()).Where(m => (long)m["i"] > known).ToList();
                if (lines.Count == 0)
                    continue;
                last = Math.Max(last, lines.Max(m => (long)m["i"]));
                updates.Add(new JsonObject { ["r"] = roomId, ["m"] = new JsonArray(lines.Select(m => m.DeepClone()).ToArray()) });
            }
            return new JsonObject { ["s"] = ChatSessionId, ["i"] = last, ["r"] = updates };
        }
    }
}
