// Stand-in of the game's server: the one user it serves and the static data, kept in memory. It
// starts from user.json (the client's User DTO: id, social data, game data) and static.json (the
// client's StaticData DTO), stamps the times the files leave out with the start time, and then
// keeps what the client sends (settings) and the user's revision. It computes no game rules.
using System;
using System.IO;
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
        public readonly JsonObject User;
        public readonly string StaticDataJson;
        public readonly string StaticDataHash;

        public readonly string DeviceAuthKey = NewKey();
        public readonly string GameAuthKey = NewKey();
        public readonly string GameAuthSeed = NewKey();
        public string SessionId;

        private State(string segmentAddress, JsonObject user, string staticDataJson)
        {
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
            var user = JsonNode.Parse(File.ReadAllText(Path.Combine(directory, "user.json"))).AsObject();
            var staticData = JsonNode.Parse(File.ReadAllText(Path.Combine(directory, "static.json")));

            var now = Reply.Time(DateTime.UtcNow);
            var gameData = user["g"].AsObject();
            gameData.TryAdd("t", now);
            var common = gameData["cd"].AsObject();
            common.TryAdd("r", now);
            common.TryAdd("v", now);
            common.TryAdd("e", now);

            return new State(segmentAddress, user, staticData.ToJsonString());
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
