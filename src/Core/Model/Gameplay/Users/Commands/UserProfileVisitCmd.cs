/*
 * Requests a user's profile from the game server by user id, tagged with the given segment. On
 * success it merges the returned user and alliance notes into the app-wide note stores. The
 * remaining Output fields (experience, achievements, rating points per category and days played)
 * are only deserialized here and stay in the result for its reader.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using JsonAttribute = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Users.Commands
{
    public class UserProfileVisitCmd : GameCmd<long, UserProfileVisitCmd.Output>
    {
        public UserProfileVisitCmd(long userId, int segmentId)
        {
            Init("VisitUserProfile", userId).SetSegment(segmentId);
        }

        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNote);
            AppModel.AllianceNotes.Update(result.AllianceNote);
        }

        public class Output
        {
            /// <summary>
            /// These short JSON keys are the wire names of the fields. Renaming a member keeps
            /// working, but changing a key stops that field from being filled.
            /// </summary>
            [JsonAttribute("t")]
            public UserNote UserNote;
            [JsonAttribute("e")]
            public AllianceNote AllianceNote;
            [JsonAttribute("x")]
            public long Experience;
            [JsonAttribute("a")]
            public List<Achievement> Achievements;
            [JsonAttribute("ra")]
            public long RatingAttackerPoints;
            [JsonAttribute("rd")]
            public long RatingDefenderPoints;
            [JsonAttribute("rr")]
            public long RatingRobberPoints;
            [JsonAttribute("ro")]
            public long RatingOccupantPoints;
            [JsonAttribute("rb")]
            public long RatingRaidsPoints;
            [JsonAttribute("d")]
            public long PlayedDays;
        }
    }
}
