/*
 * Checks how JsonMain reads and writes the game server's message lists by their short [Json] keys.
 * A full battle report is parsed into Message objects, written back under the same keys, and
 * parsed and written again to the same text. Broken or mistyped input must throw
 * Json.Core.JsonException with a message that names the List target. An unknown key must be
 * dropped while the rest still loads, and a warning naming the key and the type must go to
 * UnityLogger.LogAdded.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Messages.Data;
using Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Json
{
    /// <summary>
    /// The messages the game server sends (GameResponse&lt;List&lt;Message&gt;&gt;), read and written
    /// through JsonMain by their [Json] names.
    /// </summary>
    public class JsonMainTests
    {
        /// <summary>
        /// One battle-result message. Dictionary keys such as troop type ids, user ids and
        /// fortification type ids are JSON strings and are read back as numeric keys.
        /// </summary>
        private const string BattleReport = @"[{
            ""h"": { ""i"": 77, ""u"": 1002, ""r"": false, ""v"": 12 },
            ""b"": {
                ""t"": 20, ""d"": ""2024-05-01T10:00:00.000Z"", ""f"": 1002, ""o"": 1001,
                ""rs"": { ""m"": 1500.5, ""u"": 300 },
                ""br"": {
                    ""t"": ""2024-05-01T10:00:00.000Z"", ""s"": 1001, ""a"": 1002, ""d"": 1001, ""w"": true, ""q"": 20,
                    ""i"": { ""t"": { ""1"": 20, ""5"": 5 } },
                    ""l"": { ""t"": { ""1"": 4 } },
                    ""j"": [ { ""i"": 1003, ""t"": { ""t"": { ""1"": 7 } }, ""r"": 50 } ],
                    ""af"": { ""1002"": [ { ""t"": 4, ""o"": 1002, ""d"": ""2024-05-02T00:00:00.000Z"", ""v"": 0.25 } ] },
                    ""tf"": { ""7"": 2 }
                }
            }
        }]";

        [Fact]
        public void ServerMessages_AreReadByTheirJsonNames_AndWrittenBackUnderThem()
        {
            var messages = BattleReport.FromJsonStr<List<Message>>();

            var message = Assert.Single(messages);
            Assert.Equal(77, message.Header.Id);
            Assert.Equal(1002, message.Header.RefUserId);
            Assert.Equal(MessageTypeId.BattleResult, message.Body.TypeId);
            // The assertion converts to UTC, so it holds whatever DateTimeKind the parser returns,
            // as long as the instant is right.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), message.Body.Time.ToUniversalTime());
            Assert.Equal(1500.5, message.Body.Resources.Money);
            var battle = message.Body.BattleResult;
            Assert.True(battle.AttackerWon);
            Assert.Equal(AllianceMemberRankId.Deputy, battle.AttackerUserAllianceRankId);
            // The key "5" under "i"."t" becomes int key 5 with a count of 5.
            Assert.Equal(5, battle.TroopsInitial.CountByType[5]);
            Assert.Equal(7, Assert.Single(battle.Supporters).TroopsInitial.CountByType[1]);
            Assert.Equal(AllianceMemberRankId.Attacker, battle.Supporters[0].AllianceRankId);
            Assert.Equal(EffectTypeId.SectorDefensePowerBonus, Assert.Single(battle.AttackerEffectsByUserId[1002]).TypeId);
            Assert.Equal(2, battle.DestroyedFortificationLevelByTypeId[7]);
            Assert.True(message.HasBattleResultData);

            // The written text is checked through JToken paths and not as a string, so key order
            // and spacing don't matter here.
            var written = messages.ToJsonStr();

            var json = (JObject) JArray.Parse(written)[0];
            Assert.Equal(77, (long) json["h"]["i"]);
            Assert.Equal(20, (int) json["b"]["t"]);
            Assert.Equal(20, (long) json["b"]["br"]["i"]["t"]["1"]);
            Assert.Equal(0.25, (double) json["b"]["br"]["af"]["1002"][0]["v"]);
            Assert.Null(json.Property("HasBattleResultData"));              // [Json] and [JsonSkip]
            Assert.Null(((JObject) json["b"]["br"]["i"]).Property("IsEmpty")); // unmarked
            // Reading the written text and writing it again must give the same string, which shows
            // the writer's output is stable.
            Assert.Equal(written, written.FromJsonStr<List<Message>>().ToJsonStr());
        }

        [Theory]
        [InlineData(@"[{ ""h"": { ""i"": 77 ")]                   // cut short
        [InlineData(@"[{ ""h"": { ""i"": ""seventy-seven"" } }]")] // a value of the wrong type
        [InlineData(@"{ ""h"": { ""i"": 77 } }")]                  // an object where a list is due
        public void MalformedJson_ThrowsTheJsonExceptionCallersCatch(string json)
        {
            // global:: is needed because inside namespace Game.Tests.Json a bare Json would
            // resolve to this namespace.
            var e = Assert.Throws<global::Json.Core.JsonException>(() => json.FromJsonStr<List<Message>>());

            Assert.Contains("List", e.Message);
        }

        [Fact]
        public void UnknownKey_IsDroppedAndLoggedAsAWarning()
        {
            var lines = new List<string>();
            Action<string> onLog = lines.Add;
            LogManager.GetLogger(typeof(JsonMain)); // LogManager points JsonMain's warnings at this logger
            // LogAdded is static, so the finally unsubscribes and later tests don't add to this
            // list.
            UnityLogger.LogAdded += onLog;
            try
            {
                // "zz" is not a MessageHeader key, but the known "i" must still be read.
                var messages = @"[{ ""h"": { ""i"": 5, ""zz"": 1 } }]".FromJsonStr<List<Message>>();

                Assert.Equal(5, messages[0].Header.Id);
            }
            finally
            {
                UnityLogger.LogAdded -= onLog;
            }
            // Checked after unsubscribing, so the warning must be raised during the parse call
            // itself.
            Assert.Contains(lines, l => l.Contains("[JsonMain]") && l.Contains("'zz'") && l.Contains(typeof(MessageHeader).FullName));
        }
    }
}
