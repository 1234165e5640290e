// Stand-in of the game's server: the one user it serves and the static data, kept in memory. It
// starts from user.json (the client's User DTO: id, social data, game data) and static.json (the
// client's StaticData DTO), each with the area files beside it (user.<area>.json, static.<area>.json)
// merged in, stamps the times the files leave out with the start time, and then keeps what the
// client sends (settings) and the user's revision. It computes no game rules.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class State
    {
        public const int ClusterId = 1;
        public const long RefreshTimeoutMs = 30000;
        public const long RefreshUserNoteTimeoutMs = 60000;

        public readonly object Sync = new object();

        /// <summary>
        /// "127.0.0.1:port": the client turns it into http://127.0.0.1:port/segment.ashx.
        /// </summary>
        public readonly string SegmentAddress;

        /// <summary>
        /// The folder of the data files.
        /// </summary>
        public readonly string Directory;
        public readonly JsonObject User;
        public readonly string StaticDataJson;
        public readonly string StaticDataHash;

        public readonly string DeviceAuthKey = NewKey();
        public readonly string GameAuthKey = NewKey();
        public readonly string GameAuthSeed = NewKey();
        public string SessionId;

        private State(string directory, string segmentAddress, JsonObject user, string staticDataJson)
        {
            Directory = directory;
            SegmentAddress = segmentAddress;
            User = user;
            StaticDataJson = staticDataJson;
            StaticDataHash = Reply.Md5(staticDataJson);
        }

        public long UserId
        {
            get { return (long)User["i"]; }
        }

        /// <summary>
        /// The id the client sends in signin-userId: "um" and the device user's id.
        /// </summary>
        public string SocialId
        {
            get { return "um" + UserId; }
        }

        public JsonObject GameData
        {
            get { return User["g"].AsObject(); }
        }

        public long Revision
        {
            get { return (long)GameData["r"]; }
            set { GameData["r"] = value; }
        }

        public static State Load(string directory, string segmentAddress)
        {
            var user = Merged(directory, "user").AsObject();
            var staticData = Merged(directory, "static");

            var now = Reply.Time(DateTime.UtcNow);
            var gameData = user["g"].AsObject();
            gameData.TryAdd("t", now);
            var common = gameData["cd"].AsObject();
            common.TryAdd("r", now);
            common.TryAdd("v", now);
            common.TryAdd("e", now);

            return new State(directory, segmentAddress, user, staticData.ToJsonString());
        }

        /// <summary>
        /// A data file beside user.json (an area's own: name.json).
        /// </summary>
        public JsonNode Data(string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(Directory, name + ".json")));
        }

        /// <summary>
        /// name.json with each name.*.json merged in, in name order: objects member by member,
        /// lists one after the other, a value replaced.
        /// </summary>
        private static JsonNode Merged(string directory, string name)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(directory, name + ".json")));
            foreach (var file in System.IO.Directory.GetFiles(directory, name + ".*.json").OrderBy(f => f, StringComparer.Ordinal))
                Merge(data.AsObject(), JsonNode.Parse(File.ReadAllText(file)).AsObject());
            return data;
        }

        public static void Merge(JsonObject target, JsonObject part)
        {
            foreach (var member in part.ToList())
            {
                var value = member.Value;
                part.Remove(member.Key);
                if (target[member.Key] is JsonObject into && value is JsonObject more)
                    Merge(into, more);
                else if (target[member.Key] is JsonArray list && value is JsonArray items)
                    foreach (var item in items.ToList())
                    {
                        items.Remove(item);
                        list.Add(item);
                    }
                else
                    target[member.Key] = value;
            }
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
